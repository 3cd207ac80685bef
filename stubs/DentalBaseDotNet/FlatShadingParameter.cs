// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.FlatShadingParameter: shading mode when FlatShadingOnly is set.
namespace DentalBaseDotNet;

public enum FlatShadingParameter
{
    Smooth = 0, Flat = 1,
}
