// Part C. Stand-in for the maker's DentalBase assembly, type DentalBase.extensions.BarProfileCustomizationDisabledFlags.
namespace DentalBase.extensions;

public enum BarProfileCustomizationDisabledFlags
{
}
