// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MinMaxDouble: a closed interval [Min, Max].
namespace DentalBaseDotNet;

[Serializable]
public partial class MinMaxDouble
{
    public double Min { get; set; } = double.PositiveInfinity;
    public double Max { get; set; } = double.NegativeInfinity;

    public MinMaxDouble() { }
    public MinMaxDouble(double min, double max) { Min = min; Max = max; }

    public void ExtendBy(double v) { if (double.IsNaN(v)) return; Min = Math.Min(Min, v); Max = Math.Max(Max, v); }
    public override string ToString() => $"[{Min}, {Max}]";
}
