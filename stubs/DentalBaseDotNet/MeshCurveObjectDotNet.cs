// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshCurveObjectDotNet.
namespace DentalBaseDotNet;

public partial class MeshCurveObjectDotNet
{
}
