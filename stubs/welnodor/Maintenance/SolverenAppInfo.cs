// Part H. Stand-in for the maker's welnodor assembly, type welnodor.Maintenance.SolverenAppInfo.
namespace welnodor.Maintenance;

public partial class SolverenAppInfo
{
}
