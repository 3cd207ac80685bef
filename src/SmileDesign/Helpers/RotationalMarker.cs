/*
 * A mesh marker that turns to face away from a centre point: the base transform is combined with a
 * rotation that takes the X axis onto the direction from the centre to the marker. Setting
 * RotationCenter stores the new centre and calls Update, so the marker is turned again.
 */
using DentalBaseDotNet;

namespace EvreNor.SmileDesign.Helpers;

/// <summary>
/// Missing class of this assembly: a marker for rotating around RotationCenter; its mesh is turned so that its X axis points away from the centre.
/// </summary>
public class RotationalMarker : MeshMarker
{
    private Vec3 _rotationCenter;

    public RotationalMarker(Viewer viewer, Vec3 location, Vec3 rotationCenter, System.Drawing.Color color, MarkerMoved markerMoved = null, MarkerDeleted markerDeleted = null, MarkerHover markerHover = null)
        : this(viewer, location, rotationCenter, LibraryMeshes.Rotation, color, markerMoved, markerDeleted, markerHover) { }

    protected RotationalMarker(Viewer viewer, Vec3 location, Vec3 rotationCenter, string meshFile, System.Drawing.Color color, MarkerMoved markerMoved, MarkerDeleted markerDeleted, MarkerHover markerHover)
        : base(viewer, location, meshFile, Matrix4.Identity, color, markerMoved, markerDeleted, markerHover)
    {
        _rotationCenter = rotationCenter;
        // The centre is stored before Update so that the turn is computed from it.
        Update();
    }

    public Vec3 RotationCenter
    {
        get => _rotationCenter;
        set { _rotationCenter = value; Update(); }
    }

    protected override Matrix4 MarkerTransformation()
    {
        var scale = base.MarkerTransformation();
        if (_markerObject == null) return scale;
        var dir = _markerObject.Location - _rotationCenter;
        // When the marker sits on the centre, the direction has no length and cannot be
        // normalized, so only the base transform is used. For example, a marker at (2,0,0) with
        // its centre at the origin gives a direction along X, so the turn leaves the axis where it
        // is.
        if (dir.isNaN_Or_Infinity || dir.isAlmostZero()) return scale;
        return scale * Matrix4.Rotation(Vec3.AxisX, dir.GetNormalized());
    }
}
