// Stand-in for the maker's ModelAttachmentsDotNet assembly, type ModelAttachmentsDotNet.MeshPrismProvider: a prism over a 2D outline (shape 0 = the given points, 1 circle, 2 rectangle, 3 triangle).
using DentalBaseDotNet;

namespace ModelAttachmentsDotNet;

public partial class MeshPrismProvider : MeshProvider
{
    public MeshPrismProvider(IParameterProvider parameters, IEnumerable<IAffineTransform> transforms, Vec3[] points, bool mirror, int shape) : base(parameters, transforms)
    {
        Points = points ?? new Vec3[0];
        Mirror = mirror;
        Shape = shape;
    }

    private Vec3[] Points { get; }
    private bool Mirror { get; }
    private int Shape { get; }
    public string Length { get; set; }
    public string BallRadius { get; set; }
    public string BallColor { get; set; }
    public string ArrowColor { get; set; }
}
