// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.MeshFileIOInvalidEncryptionExceptionDotNet.
namespace DentalConfig;

public partial class MeshFileIOInvalidEncryptionExceptionDotNet
{
}
