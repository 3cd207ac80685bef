// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.MinMaxDoubleNullable.
namespace DentalConfig.GenericLibrary;

// A range whose ends may be open (null).
[Serializable]
public partial struct MinMaxDoubleNullable
{
    public MinMaxDoubleNullable(double? min, double? max)
    {
        Min = min;
        Max = max;
    }

    public double? Min { get; set; }
    public double? Max { get; set; }

    public override string ToString()
        => (Min?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "") + ".." + (Max?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "");
}
