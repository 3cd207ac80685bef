// Stand-in for the maker's DentalConfig assembly, type DentalConfig.MeshFileIOInvalidEncryptionExceptionDotNet: a mesh file is encrypted and cannot be opened.
namespace DentalConfig;

public partial class MeshFileIOInvalidEncryptionExceptionDotNet : MeshFileIOExceptionDotNet
{
    public MeshFileIOInvalidEncryptionExceptionDotNet(string message, string fileName = null, Exception innerException = null) : base(message, fileName, innerException) { }
}
