// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewerCamera: view mode and visible extent of a viewer's camera.
// (Not in the generated type list: Viewer.Camera returns it; src/SmileDesign/Helpers/Helper.cs and BeforeAfterSplitter.cs use it.)
namespace DentalBaseDotNet;

public partial class ViewerCamera
{
    public enum ViewMode { Orthogonal, Perspective, Image }

    public ViewerCamera(Viewer viewer) { Viewer = viewer; }

    private Viewer Viewer { get; }

    public ViewMode GetViewMode() => Viewer != null && Viewer.PerspectiveViewFOV > 0 ? ViewMode.Perspective : ViewMode.Orthogonal;

    // Visible width and height in world units at the given distance in front of the camera; null while the viewer has no size.
    public double? GetViewWidth(double distanceToCamera) => Viewer != null && Viewer.GetVisibleExtentAtDistance(distanceToCamera, out double w, out _) ? w : null;
    public double? GetViewHeight(double distanceToCamera) => Viewer != null && Viewer.GetVisibleExtentAtDistance(distanceToCamera, out _, out double h) ? h : null;
}
