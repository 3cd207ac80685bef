// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshFactoryDotNet.
namespace DentalBaseDotNet;

public partial class MeshFactoryDotNet
{
}
