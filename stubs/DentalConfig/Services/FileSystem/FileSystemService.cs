// Stand-in for the maker's DentalConfig assembly: the IFileSystemService on the local file system.
using DentalBaseDotNet;

namespace DentalConfig.Services.FileSystem;

public class FileSystemService : IFileSystemService
{
    public sealed class FileInfoModel : MeshFactoryDotNet.IFileInfoModel
    {
        public FileInfoModel(string absolutePath)
        {
            AbsolutePath = absolutePath;
            FileName = Path.GetFileName(absolutePath);
        }

        public string FileName { get; }
        public string AbsolutePath { get; }

        public override string ToString() => AbsolutePath;
    }

    public string JoinPaths(string directory, string relativePath)
    {
        if (relativePath == null)
            throw new ArgumentNullException(nameof(relativePath));
        var combined = string.IsNullOrEmpty(directory) ? relativePath : Path.Combine(directory, relativePath.TrimStart('\\', '/'));
        return Path.GetFullPath(combined);
    }

    public MeshFactoryDotNet.IFileInfoModel ToFile(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
            throw new ArgumentException("Path is empty", nameof(path));
        return new FileInfoModel(Path.GetFullPath(path));
    }

    public MeshFactoryDotNet.IFileInfoModel ToFile(string directory, string relativePath) => new FileInfoModel(JoinPaths(directory, relativePath));
}
