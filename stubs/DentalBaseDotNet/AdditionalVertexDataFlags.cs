// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.AdditionalVertexDataFlags.
namespace DentalBaseDotNet;

public enum AdditionalVertexDataFlags
{
}
