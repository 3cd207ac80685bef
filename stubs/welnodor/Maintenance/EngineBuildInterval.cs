// Part H. Stand-in for the maker's welnodor assembly, type welnodor.Maintenance.EngineBuildInterval.
namespace welnodor.Maintenance;

public partial struct EngineBuildInterval
{
}
