// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Services.FileSystem.IFileSystemService.
using DentalBaseDotNet;

namespace DentalConfig.Services.FileSystem;

public partial interface IFileSystemService
{
    string JoinPaths(string directory, string relativePath);
    MeshFactoryDotNet.IFileInfoModel ToFile(string path);
    MeshFactoryDotNet.IFileInfoModel ToFile(string directory, string relativePath);
}
