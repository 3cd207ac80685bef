// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.PolygonSelectionMode.
namespace DentalBaseDotNet;

public enum PolygonSelectionMode
{
    None = 0,
    PositionQuad = 1,
}
