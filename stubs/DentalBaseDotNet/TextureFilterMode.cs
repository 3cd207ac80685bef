// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.TextureFilterMode: texture sampling filter (not in the generated type list; ToothPart.ConstructorsAndColors.cs uses it).
namespace DentalBaseDotNet;

public enum TextureFilterMode
{
    Nearest = 0,
    Linear = 1,
    NearestMipmapNearest = 2,
    LinearMipmapNearest = 3,
    NearestMipmapLinear = 4,
    LinearMipmapLinear = 5,
}
