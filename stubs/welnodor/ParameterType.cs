// Part F. Stand-in for the maker's welnodor assembly, type welnodor.ParameterType.
namespace welnodor;

public enum ParameterType
{
}
