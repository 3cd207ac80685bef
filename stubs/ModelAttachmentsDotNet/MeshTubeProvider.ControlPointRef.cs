// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.MeshTubeProvider+ControlPointRef: a control point the tube passes, with the transforms applied to it.
namespace ModelAttachmentsDotNet;

public partial class MeshTubeProvider
{
    public partial class ControlPointRef
    {
        public string Ref { get; set; }
        public List<IAffineTransform> Transformations { get; } = new();
    }
}
