// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshFactoryDotNet+IFileInfoModel.
namespace DentalBaseDotNet;

public partial class MeshFactoryDotNet
{
    public partial interface IFileInfoModel
    {
    }
}
