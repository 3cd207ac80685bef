/*
 * Draws a smile curve as a parabola through nine spline points. Its width and height are set by
 * two scale handles on top of the rotation and center handles it inherits. The constructor places
 * handle 1 at half the width plus 3 along x and handle 2 at the height minus 3 along y. The two
 * move handlers reverse those offsets to recover width and height. A third handle, mirrored
 * opposite handle 1, scales the width from the other side. SyncOrientation is empty, so these
 * curves ignore rotations that other helpers send.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor.SmileDesign.Helpers
{
    [Serializable]
    public class HelperCurve : HelperSpline
    {
        #region Definition
        [NonSerialized]
        protected RotationalMarker _rotationControl3;

        private double _width;
        private double _height;

        [NonSerialized]
        private bool _disposed;
        #endregion Definition

        #region Constructor
        public HelperCurve(Scene scene, Vec3 center, Matrix4 orientation, double width, double height, Matrix4 viewOrientation, Matrix4 scaling, SyncOrientationMethod sync,
                           HelperDeleted helperDeleted)
            : base(scene, center, orientation, new Vec3(width * 0.5 + 3, 0, 0), new Vec3(0, height - 3, 0), viewOrientation, sync, helperDeleted)
        {
            _rotationControlDifference = 3.0;
            _rotationControl2Difference = -3.0;
            _width = width;
            _height = height;
            _rotationControl2ScaleOnly = true;
            // A scaling matrix with NaN or infinity entries is replaced by the identity, so the
            // spline is not distorted by invalid input.
            _splineScaling = (scaling.isNaN_Or_Infinity) ? Matrix4.Identity : scaling;
            GenerateSpline();
        }
        #endregion Constructor

        protected override ColorHSL Color
        {
            get { return new ColorHSL(Config.ColorParams.GetColor("SmileDesign.SmileCurve.Line")); }
        }

        /// <summary>
        /// Ignores the control points passed in and always rebuilds from _width and _height,
        /// resetting the stored transformation first.
        /// </summary>
        protected override void GenerateSpline(List<Vec3> controlPoints = null)
        {
            _previousTransformation = Matrix4.Identity;
            SetSpline(Parabola(Scene, _width, _height, Color));
        }

        public double GetWidth()
        {
            return _width;
        }
        public double GetHeight()
        {
            return _height;
        }
        #region Staticfunctions
        /// <summary>
        /// i runs from -1 to 1 in steps of 0.25, giving nine points with x = i·width/2 and y =
        /// height·(1−i²). For width 20 and height -10, the points run from (-10,0) through (5,-7.5)
        /// at i=0.5 to the apex (0,-10) and on to (10,0).
        /// </summary>
        private static SplineCurveDrawingInterface Parabola(Scene scene, double width, double height, ColorHSL color)
        {
            var spline = SplineManager.InitializeSplineCurve(scene, null, false, (System.Drawing.Color)color);
            for (double i = -1; i <= 1; i += 0.25)
            {
                spline.AddControlPoint(new Vec3(i * width * 0.5, height * (1 - i * i), 0), scene.ViewAxisZ);
            }
            spline.HideControlPoints = true;
            return spline;
        }
        #endregion Staticfunctions
        #region HelperInterface
        public override string DisplayName
        {
            get { return DentalConfig.ConfigBase.Translation["SmileDesign.HelperCurve"]; }
        }

        public override void SyncOrientation(Helper origin, Matrix4 orientation)
        {
        }

        #region Editing
        /// <summary>
        /// Negates handle 1's direction, so handle 3 sits on the opposite side of the curve. The
        /// local point is then scaled, oriented and mapped into world space.
        /// </summary>
        public virtual Vec3 OrientationControl3Location()
        {
            var localPoint = _orientation * (Matrix4.Scaling(_scaleVec) * -_rotationControlDirection);//relative to marker.
            return _center + GetViewOrientation().Inverse() * localPoint;
        }

        /// <summary>
        /// When the curve is not editable, only the marker's own matrix takes the movement and the
        /// curve stays unchanged. A drag ending within 0.1 of the center is ignored.
        /// </summary>
        public virtual void Rotation3Moved(Marker marker, Matrix4 relativeMovement)
        {
            if (!_editable)
            {
                marker.MatrixFromWorld = marker.MatrixFromWorld * relativeMovement;
                return;
            }
            Vec3 dirVec3 = marker.Location - _center;
            Vec3 usedScaleVector = new Vec3(1, _scaleVec.y, 1);//handle division by zero
            if (_rotationControlDirection.x != 0)
            {
                // The x scale is the handle's local x divided by the negated base direction,
                // floored at 0.1. Dividing is skipped when the direction's x is zero.
                usedScaleVector.x = Math.Max((_orientation.Inverse() * (GetViewOrientation() * (_rotationControl3.Location - _center))).x / (-_rotationControlDirection.x), 0.1);
            }

            double length3 = dirVec3.Length;

            if (length3 < 0.1)
            {
                return;
            }
            // Reverses the constructor's offset. A direction x of 13 with a difference of 3 gives
            // a width of 2·(13−3) = 20.
            _width = 2 * (_rotationControlDirection.x - _rotationControlDifference);
            SetScale(length3 / _rotationControlDirection.Length);
            SetScale(usedScaleVector);
            Scale(usedScaleVector);

            _rotationControl2.Location = OrientationControl2Location();
            _rotationControl.Location = OrientationControlLocation();

            Update();
        }

        public override void Rotation2Moved(Marker marker, Matrix4 relativeMovement)
        {
            if (!_editable)
            {
                marker.MatrixFromWorld = marker.MatrixFromWorld * relativeMovement;
                return;
            }
            Vec3 dirVec3 = marker.Location - _center;
            var rotationOffset = _rotationControl2Difference;
            Vec3 usedScaleVector = new Vec3(_scaleVec.x, 1, 1);//handle division by 0
            if (_rotationControl2 != null && _rotationControl2Direction.y != 0)
            {
                // The y scale measures from the -3 offset. A local y of -23 with a direction y of
                // -13 gives (-23+3)/(-13+3) = 2. It is floored at 0.1.
                usedScaleVector.y = Math.Max(((_orientation.Inverse() * (GetViewOrientation() * (_rotationControl2.Location - _center))).y - _rotationControl2Difference) / (_rotationControl2Direction.y - _rotationControl2Difference), 0.1);
            }
            // Subtracting the 3-unit offset means a drag ending within 3.1 units of the center
            // counts as too short.
            double length2 = dirVec3.Length - Math.Abs(rotationOffset);

            if (length2 < 0.1)
            {
                // For a too-short drag the marker still moves and the handles snap back to their
                // computed spots, but the curve is not scaled.
                marker.MatrixFromWorld = marker.MatrixFromWorld * relativeMovement;
                _rotationControl2.Location = OrientationControl2Location();
                _rotationControl.Location = OrientationControlLocation();
                return;
            }
            // Reverses height − 3 from the constructor. A direction y of -13 gives a height of
            // -10.
            _height = _rotationControl2Direction.y - rotationOffset;
            // Uses the second handle's direction length, so the overall scale is relative to the
            // height handle.
            SetScale(length2 / (_rotationControl2Direction.Length - Math.Abs(rotationOffset)));
            SetScale(usedScaleVector);
            Scale(usedScaleVector);

            _rotationControl2.Location = OrientationControl2Location();
            _rotationControl.Location = OrientationControlLocation();

            Update();
        }

        protected override void Update()
        {
            // Handle 3 is recentred and repositioned before the base update, so it follows every
            // scale or move.
            if (_rotationControl3 != null)
            {
                _rotationControl3.RotationCenter = _center;
                _rotationControl3.Location = OrientationControl3Location();
            }
            base.Update();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed && _rotationControl3 != null)
            {
                _rotationControl3.Dispose();
            }
            _disposed = true;
            base.Dispose(disposing);
        }

        public override void CenterMoved(Marker marker, Matrix4 relativeMovement)
        {
            // Assumes InitializeEditControls has already created handle 3. The marker is shifted
            // by the same relative movement as the center.
            _rotationControl3.MatrixToWorld *= relativeMovement;
            base.CenterMoved(marker, relativeMovement);
        }

        public override void InitializeEditControls(Marker.MarkerDeleted markerDelete = null)
        {
            // The delete callback is wired to the markers only when the helper has a delete
            // handler.
            Marker.MarkerDeleted md = null;
            if (_helperDeleted != null)
            {
                md = MarkerDelete;
            }
            base.InitializeEditControls();

            // Handle 3 is created once. Later calls re-enable the existing marker instead of
            // replacing it.
            if (_rotationControl3 == null)
            {
                _rotationControl3 = new RotationalScaleMarker(Scene, OrientationControl3Location(), _center, (System.Drawing.Color)Color, Rotation3Moved, md, Hover, null);
            }
            else
            {
                _rotationControl3.ReEnableFreeforming();
            }

            _rotationControl3.MeshFile = MeshMarker.LibraryMeshes.Scale;
            _rotationControl2.MeshFile = MeshMarker.LibraryMeshes.Scale;
            _rotationControl.MeshFile = MeshMarker.LibraryMeshes.Rotation;

            // Handle 1 only rotates, because width and height scaling are handled by the two scale
            // handles.
            _rotationControlRotationOnly = true;
        }

        /// <summary>
        /// The center handle sits 5 units back from handle 2 toward the center. Handle 2 at
        /// center+(0,-13,0) puts it at center+(0,-8,0). Closer than 5 units, it falls back to the
        /// center.
        /// </summary>
        public override Vec3 CenterControlLocation()
        {
            Vec3 dir = OrientationControl2Location() - _center;
            if (dir.Length < 5)
            {
                return _center;
            }
            dir.Normalize();
            return OrientationControl2Location() - dir * 5;
        }

        protected override void UpdateVisibility()
        {
            if (_rotationControl3 != null)
            {
                // Handle 3 shows only when the curve is visible, editable and not
                // orientation-locked.
                _rotationControl3.Visible = _visible && _editable && !_orientationLocked;
            }
            base.UpdateVisibility();
        }
        #endregion Editing
        #endregion HelperInterface
    }
}
