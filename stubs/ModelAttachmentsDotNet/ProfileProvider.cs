// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.ProfileProvider: an extruded profile (caps: 0 none, 1 flat, 2 round).
using DentalBaseDotNet;

namespace ModelAttachmentsDotNet;

public partial class ProfileProvider : MeshProvider
{
    public ProfileProvider(IParameterProvider parameters, IEnumerable<IAffineTransform> transforms, Vec3[] points, bool mirror) : base(parameters, transforms)
    {
        Points = points ?? new Vec3[0];
        Mirror = mirror;
    }

    private Vec3[] Points { get; }
    private bool Mirror { get; }
    public float FrontExtrusion { get; set; }
    public string FrontExtendTo { get; set; }
    public int FrontCap { get; set; }
    public int FrontFailCap { get; set; }
    public float FrontFailExtrusion { get; set; }
    public float BackExtrusion { get; set; }
    public string BackExtendTo { get; set; }
    public int BackCap { get; set; }
    public int BackFailCap { get; set; }
    public float BackFailExtrusion { get; set; }
    public float ProjectionEpsilon { get; set; }
}
