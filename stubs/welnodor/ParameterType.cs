// Stand-in for the maker's welnodor assembly, type welnodor.ParameterType.
namespace welnodor;

// Type of an articulator parameter; Undefined marks a parameter whose type was not given.
public enum ParameterType
{
    Undefined = 0,
}
