// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.MeshFileIOExceptionDotNet.
namespace DentalConfig;

public partial class MeshFileIOExceptionDotNet
{
}
