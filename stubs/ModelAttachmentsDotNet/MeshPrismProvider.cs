// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.MeshPrismProvider.
namespace ModelAttachmentsDotNet;

public partial class MeshPrismProvider
{
}
