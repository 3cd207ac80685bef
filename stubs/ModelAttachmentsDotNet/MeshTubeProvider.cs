// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.MeshTubeProvider: a tube along control points.
namespace ModelAttachmentsDotNet;

public partial class MeshTubeProvider : MeshProvider
{
    public MeshTubeProvider(IParameterProvider parameters, IEnumerable<IAffineTransform> transforms) : base(parameters, transforms) { }

    public string Radius { get; set; }
    public string BallRadius { get; set; }
    public string BallColor { get; set; }
    public bool ShowCenterLine { get; set; } = true;
    public string DesiredEdgeLength { get; set; }
    public int GirthControlPointCount { get; set; } = 8;
    public List<ControlPointRef> ControlPointRefs { get; } = new();
}
