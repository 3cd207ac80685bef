// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewDefinition: a stored camera (view matrix, centre, visible extent, zoom).
namespace DentalBaseDotNet;

[Serializable]
public partial class ViewDefinition
{
    // World to camera (row-vector convention; columns 0..2 are the right, up and view-direction axes).
    public Matrix4 ViewMatrix { get; set; } = Matrix4.Identity;
    public Vec3 ViewCenter { get; set; }
    // Visible width and height in world units at the view centre.
    public double ViewWidth { get; set; }
    public double ViewHeight { get; set; }
    // Pixels per world unit; 0 means: fit ViewWidth and ViewHeight into the viewer.
    public double ZoomFactor { get; set; }
    public double PerspectiveViewFOV { get; set; }
}
