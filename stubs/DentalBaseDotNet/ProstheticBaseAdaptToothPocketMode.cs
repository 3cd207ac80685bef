// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ProstheticBaseAdaptToothPocketMode: how tooth pockets of a denture base are adapted.
namespace DentalBaseDotNet;

public enum ProstheticBaseAdaptToothPocketMode
{
    Default = 0,
    UseOriginalAnchor = 1,
}
