// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.MeshProvider.
namespace ModelAttachmentsDotNet;

public partial class MeshProvider
{
}
