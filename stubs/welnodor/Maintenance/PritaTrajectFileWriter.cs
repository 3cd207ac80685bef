// Part H. Stand-in for the maker's welnodor assembly, type welnodor.Maintenance.PritaTrajectFileWriter.
namespace welnodor.Maintenance;

public partial class PritaTrajectFileWriter
{
}
