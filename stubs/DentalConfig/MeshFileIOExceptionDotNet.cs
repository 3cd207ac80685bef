// Stand-in for the maker's DentalConfig assembly, type DentalConfig.MeshFileIOExceptionDotNet: a mesh file could not be read or written.
namespace DentalConfig;

public partial class MeshFileIOExceptionDotNet : IOException
{
    public MeshFileIOExceptionDotNet(string message, string fileName = null, Exception innerException = null) : base(message, innerException)
    {
        FileName = fileName;
    }

    private string FileName { get; }
}
