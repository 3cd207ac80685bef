// Stand-in for the maker's DentalBase assembly, type DentalBase.extensions.BarProfileCustomizationDisabledFlags (bit flags, tested with &).
namespace DentalBase.extensions;

[Flags]
public enum BarProfileCustomizationDisabledFlags
{
    None = 0,
    Liftoff = 1,
    NoTransferOutside = 2,
    Not3d = 4,
}
