// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.MeshFileProvider.
namespace ModelAttachmentsDotNet;

public partial class MeshFileProvider
{
}
