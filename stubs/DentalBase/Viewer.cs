// Stand-in for the maker's native DentalBase type DentalBase.Viewer: an opaque native object, only handled through pointers.
namespace DentalBase;

public struct Viewer
{
}
