// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshFactoryDotNet+MeshErrorFlags.
namespace DentalBaseDotNet;

public partial class MeshFactoryDotNet
{
    public enum MeshErrorFlags
    {
    }
}
