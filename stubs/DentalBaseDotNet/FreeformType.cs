// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.FreeformType.
namespace DentalBaseDotNet;

public enum FreeformType
{
}
