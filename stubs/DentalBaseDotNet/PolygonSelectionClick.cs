// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.PolygonSelectionClick.
namespace DentalBaseDotNet;

public partial struct PolygonSelectionClick
{
}
