// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.SwitchedMeshProvider.
namespace ModelAttachmentsDotNet;

public partial class SwitchedMeshProvider
{
}
