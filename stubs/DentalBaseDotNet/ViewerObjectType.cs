// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewerObjectType.
namespace DentalBaseDotNet;

public enum ViewerObjectType
{
}
