// Part F. Stand-in for the maker's welnodor assembly, type welnodor.TypeUtils.
namespace welnodor;

public partial class TypeUtils
{
}
