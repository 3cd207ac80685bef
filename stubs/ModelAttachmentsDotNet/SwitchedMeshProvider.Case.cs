// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.SwitchedMeshProvider+Case.
namespace ModelAttachmentsDotNet;

public partial class SwitchedMeshProvider
{
    public partial class Case
    {
    }
}
