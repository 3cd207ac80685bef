// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ProstheticBaseAdaptToothPocketMode.
namespace DentalBaseDotNet;

public enum ProstheticBaseAdaptToothPocketMode
{
}
