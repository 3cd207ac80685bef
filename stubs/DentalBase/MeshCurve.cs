// Part C. Stand-in for the maker's DentalBase assembly, type DentalBase.MeshCurve.
namespace DentalBase;

public partial struct MeshCurve
{
}
