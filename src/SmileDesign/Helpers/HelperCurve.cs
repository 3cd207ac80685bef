/*
 * Draws a smile curve as a parabola spline through x = r·width/2, y = height·(1 − r²) for r from
 * −widthMax/width to +widthMax/width. The apex sits at y = height and the curve crosses y = 0 at x
 * = ±width/2. Besides the inherited rotation and height markers it adds a third marker for width.
 * Dragging the width or height marker rescales the curve, puts the markers back on it and raises
 * TransformationChanged. Rotations reported by other helpers are ignored.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using ProportionGuideLibrary;

namespace EvreNor.SmileDesign.Helpers;

[Serializable]
public class HelperCurve : HelperSpline
{

    /// <summary>
    /// Width marker, created in InitializeEditControls and therefore null until then.
    /// </summary>
    [NonSerialized]
    protected RotationalMarker _rotationControl3;


    /// <summary>
    /// Bounds the sampled x range; a value below width gives a shorter arc than the full parabola.
    /// </summary>
    private double _widthMax;
    private double _width;
    private double _height;


    [NonSerialized]
    private bool _disposed = false;

    /// <summary>
    /// Base markers sit 3 units beyond the curve: rotation at (width/2 + 3, 0, 0), height at (0,
    /// height − 3, 0). For width 20 and height -10 that is (13,0,0) and (0,-13,0). The recorded ±3
    /// differences let the drag handlers recover width and height. A NaN or infinite scaling falls
    /// back to identity.
    /// </summary>
    public HelperCurve(Scene scene, Vec3 center, Matrix4 orientation, double width, double height, double widthMax, Matrix4 viewOrientation, Matrix4 scaling, SyncOrientationMethod sync, HelperDeleted helperDeleted)
        : base(scene, center, orientation, new Vec3((width / 2) + 3, 0, 0), new Vec3(0, height - 3, 0), viewOrientation, sync, helperDeleted)
    {
        _rotationControlDifference = 3;
        _rotationControl2Difference = -3;

        _width = width;
        _height = height;
        _widthMax = widthMax;

        _rotationControl2ScaleOnly = true;

        _splineScaling = scaling.isNaN_Or_Infinity ? Matrix4.Identity : scaling;

        SetScale(_splineScaling * new Vec3(1, 1, 1));


        GenerateSpline();
    }

    protected override ColorHSL Color
    {
        get
        {
            return new ColorHSL(Config.ColorParams.GetColor("SmileDesign.SmileCurve.Line"));
        }
    }

    /// <summary>
    /// The width marker is shifted by the same delta as the center so it keeps its place relative
    /// to the curve.
    /// </summary>
    public override Vec3 Center
    {
        set
        {
            if (_rotationControl3 != null)
            {
                var diff = value - _center;

                _rotationControl3.RotationCenter += diff;
                _rotationControl3.Location += diff;
            }
            base.Center = value;
        }
    }

    public override double MouseColliderDepthOffset
    {
        set
        {
            if (_rotationControl3 != null)
            {
                _rotationControl3.MouseColliderDepthOffset = value;
            }
            base.MouseColliderDepthOffset = value;
        }
    }

    /// <summary>
    /// Ignores controlPoints and always rebuilds the parabola from the stored dimensions, resetting
    /// the previous transformation.
    /// </summary>
    protected override void GenerateSpline(List<Vec3> controlPoints = null)
    {
        _previousTransformation = Matrix4.Identity;

        SetSpline(Parabola(this.Scene, _width, _height, _widthMax, this.Color));
    }

    public double GetWidth()
    {
        return _width;
    }
    public double GetHeight()
    {
        return _height;
    }
    public double GetWidthMax()
    {
        return _widthMax;
    }

    /// <summary>
    /// Example: width 20, widthMax 20 gives max 1 and r = -1, -0.75 … 1, so the first point is
    /// (-10,0,0) and r = 0 gives the apex (0,height,0).
    /// </summary>
    private static SplineCurveDrawingInterface Parabola(Scene scene, double width, double height, double widthMax, ColorHSL color)
    {
        var splineCurve = SplineManager.InitializeSplineCurve(scene, null, false, color);
        double max = widthMax / width;

        double stepSize = 0.25;
        double r;
        for (r = -max; r <= max; r += stepSize)
        {
            splineCurve.AddControlPoint(new Vec3(r * width / 2, height * (1 - r * r), 0.0), scene.ViewAxisZ);
        }
        if (r - stepSize > 0)
        {
            //make sure max is included. it could be skipped due to imprecise double number calculations
            r = max;
            splineCurve.AddControlPoint(new Vec3(r * width / 2, height * (1 - r * r), 0.0), scene.ViewAxisZ);
        }
        splineCurve.HideControlPoints = true;

        return splineCurve;
    }

    public override string DisplayName
    {
        get
        {
            return DentalConfig.ConfigBase.Translation["SmileDesign.HelperCurve"];
        }
    }

    /// <summary>
    /// Left empty so curves keep their own orientation when planes or guides rotate.
    /// </summary>
    public override void SyncOrientation(Helper origin, Matrix4 orientation)
    {
    }

    /// <summary>
    /// Mirror of the rotation marker's offset, scaled by the current scale and mapped back from
    /// view orientation, so it sits on the opposite end.
    /// </summary>
    public virtual Vec3 OrientationControl3Location()
    {
        var offset = (_orientation * (Matrix4.Scaling(_scaleVec) * -_rotationControlDirection));
        return _center + GetViewOrientation().Inverse() * offset;
    }

    /// <summary>
    /// A read-only curve just lets the marker follow the drag. Otherwise the x scale is the
    /// marker's local x over the unscaled end offset, at least 0.1. Drags closer than 0.1 to the
    /// center are ignored. Width is rederived from the marker offset (13 − 3 = 10, doubled to 20),
    /// and the scale carries the change.
    /// </summary>
    public virtual void Rotation3Moved(Marker marker, Matrix4 relativeMovement)
    {
        if (!_editable)
        {
            marker.MatrixFromWorld *= relativeMovement;
            return;
        }

        var diff = marker.Location - _center;

        var scaleHeight = new Vec3(1, this._scaleVec.y, 1);
        if (_rotationControlDirection.x != 0)
        {
            scaleHeight.x = Math.Max(((_orientation.Inverse() * (GetViewOrientation() * (_rotationControl3.Location - _center))).x / -_rotationControlDirection.x), 0.1);
        }

        var length = diff.Length;
        if (length < 0.1)
        {
            return;
        }
        this._width = 2 * (_rotationControlDirection.x - _rotationControlDifference);
        SetScale(length / _rotationControlDirection.Length);
        SetScale(scaleHeight);
        Scale(scaleHeight);

        _rotationControl2.Location = OrientationControl2Location();
        _rotationControl.Location = OrientationControlLocation();

        InvokeTransformationChanged();
        Update();
        return;
    }

    /// <summary>
    /// Y scale is (local y + 3)/(offset y + 3): with offset -13, dragging to local y -23 gives
    /// -20/-10 = 2, doubling the height. Below 0.1 of useful length the marker snaps back to its
    /// place instead.
    /// </summary>
    public override void Rotation2Moved(Marker marker, Matrix4 relativeMovement)
    {
        if (!_editable)
        {
            marker.MatrixFromWorld *= relativeMovement;
            return;
        }

        var diff = marker.Location - _center;


        double difference = _rotationControl2Difference;

        var scaleWidth = new Vec3(this._scaleVec.x, 1, 1);
        if (_rotationControl2 != null && _rotationControl2Direction.y != 0)
        {
            scaleWidth.y = Math.Max(((_orientation.Inverse() * (GetViewOrientation() * (_rotationControl2.Location - _center))).y - _rotationControl2Difference) / (_rotationControl2Direction.y - _rotationControl2Difference), 0.1);
        }

        double length = diff.Length - Math.Abs(difference);

        if (length < 0.1)
        {
            marker.MatrixFromWorld *= relativeMovement;
            _rotationControl2.Location = OrientationControl2Location();
            _rotationControl.Location = OrientationControlLocation();
            return;
        }

        this._height = _rotationControl2Direction.y - difference;

        SetScale(length / (_rotationControl2Direction.Length - Math.Abs(difference)));
        SetScale(scaleWidth);
        Scale(scaleWidth);

        _rotationControl2.Location = OrientationControl2Location();
        _rotationControl.Location = OrientationControlLocation();

        InvokeTransformationChanged();

        Update();
    }

    /// <summary>
    /// The width marker is re-centred and repositioned before the base update.
    /// </summary>
    protected override void Update()
    {
        if (_rotationControl3 != null)
        {
            _rotationControl3.RotationCenter = _center;
            _rotationControl3.Location = OrientationControl3Location();
        }

        base.Update();
    }

    /// <summary>
    /// Disposes the width marker only on the first disposing call; the flag is set either way so
    /// later calls skip it.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && !_disposed)
        {
            if (_rotationControl3 != null)
            {
                _rotationControl3.Dispose();
            }
        }

        _disposed = true;
        base.Dispose(disposing);
    }

    /// <summary>
    /// The width marker follows the same move as the center.
    /// </summary>
    public override void CenterMoved(Marker marker, Matrix4 relativeMovement)
    {
        _rotationControl3.MatrixToWorld *= relativeMovement;

        base.CenterMoved(marker, relativeMovement);
    }

    /// <summary>
    /// A marker delete handler is passed only when a delete callback exists. An existing width
    /// marker is re-enabled instead of rebuilt. Two markers show scale meshes and one a rotation
    /// mesh, and the rotation marker only rotates.
    /// </summary>
    public override void InitializeEditControls(Marker.MarkerDeleted markerDelete = null)
    {
        Marker.MarkerDeleted useMarkerDelete = null;
        if (_helperDeleted != null)
        {
            useMarkerDelete = MarkerDelete;
        }

        base.InitializeEditControls(null);

        if (_rotationControl3 == null)
        {
            _rotationControl3 = new RotationalScaleMarker(this.Scene, OrientationControl3Location(), _center, this.Color, Rotation3Moved, useMarkerDelete, Hover);
        }
        else
        {
            _rotationControl3.ReEnableFreeforming();
        }
        _rotationControl3.MeshFile = MeshMarker.LibraryMeshes.Scale;
        _rotationControl2.MeshFile = MeshMarker.LibraryMeshes.Scale;
        _rotationControl.MeshFile = MeshMarker.LibraryMeshes.Rotation;

        _rotationControlRotationOnly = true;
    }

    /// <summary>
    /// Places the center control 5 units from the height marker toward the center: a marker 13
    /// units below puts it 8 below. It falls back to the center when the marker is closer than 5.
    /// </summary>
    public override Vec3 CenterControlLocation()
    {
        var scaleVec = OrientationControl2Location() - _center;
        if (scaleVec.Length < 5)
        {
            return _center;
        }

        scaleVec.Normalize();
        return OrientationControl2Location() - (scaleVec * 5);
    }

    /// <summary>
    /// The width marker is visible only while the curve is visible, editable and not
    /// orientation-locked.
    /// </summary>
    protected override void UpdateVisibility()
    {
        if (_rotationControl3 != null)
        {
            _rotationControl3.Visible = _visible && _editable && !_orientationLocked;
        }
        base.UpdateVisibility();
    }




}
