// Part E. Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.MeshTubeProvider+ControlPointRef.
namespace ModelAttachmentsDotNet;

public partial class MeshTubeProvider
{
    public partial class ControlPointRef
    {
    }
}
