// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshWay.
namespace DentalBaseDotNet;

public partial class MeshWay
{
}
