// Stand-in for the maker's native DentalBase type DentalBase.Object3D: an opaque native object, only handled through pointers.
namespace DentalBase;

public struct Object3D
{
}
