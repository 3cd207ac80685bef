// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.MeshTubeProvider.
namespace ModelAttachmentsDotNet;

public partial class MeshTubeProvider
{
}
