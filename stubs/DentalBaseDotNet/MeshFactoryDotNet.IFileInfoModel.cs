// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshFactoryDotNet+IFileInfoModel: a file as seen by the file system service.
namespace DentalBaseDotNet;

public partial class MeshFactoryDotNet
{
    public partial interface IFileInfoModel
    {
        string FileName { get; }
        string AbsolutePath { get; }
    }
}
