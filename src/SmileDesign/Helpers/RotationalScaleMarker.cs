using DentalBaseDotNet;

namespace EvreNor.SmileDesign.Helpers;

/// <summary>
/// Missing class of this assembly: a rotational marker that also scales (library rotation/scale mesh).
/// </summary>
public class RotationalScaleMarker : RotationalMarker
{
    public RotationalScaleMarker(Viewer viewer, Vec3 location, Vec3 rotationCenter, System.Drawing.Color color, MarkerMoved markerMoved = null, MarkerDeleted markerDeleted = null, MarkerHover markerHover = null)
        : base(viewer, location, rotationCenter, LibraryMeshes.RotationScale, color, markerMoved, markerDeleted, markerHover) { }
}
