// Part E. Stand-in for the maker's welnodor assembly, type welnodor.PlacementErrorException.
namespace welnodor;

public partial class PlacementErrorException : Exception
{
}
