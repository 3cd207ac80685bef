// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshGeometryHashWithMatrix.
namespace DentalBaseDotNet;

public partial class MeshGeometryHashWithMatrix
{
}
