using DentalBaseDotNet;

namespace EvreNor.SmileDesign.Helpers;

/// <summary>
/// Missing class of this assembly: a marker shown as the library sphere mesh.
/// </summary>
public class SphereMarker : MeshMarker
{
    public SphereMarker(Viewer viewer, Vec3 location, System.Drawing.Color color, MarkerMoved markerMoved = null, MarkerDeleted markerDeleted = null, MarkerHover markerHover = null, MarkerMouseUp mouseUp = null)
        : base(viewer, location, LibraryMeshes.Sphere, Matrix4.Identity, color, markerMoved, markerDeleted, markerHover, mouseUp) { }
}
