// Part C. Stand-in for the maker's DentalBase assembly, type DentalBase.Object3D.
namespace DentalBase;

public partial struct Object3D
{
}
