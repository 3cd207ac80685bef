// Stand-in for the maker's native DentalBase type DentalBase.IMesh: an opaque native object, only handled through pointers.
namespace DentalBase;

public struct IMesh
{
}
