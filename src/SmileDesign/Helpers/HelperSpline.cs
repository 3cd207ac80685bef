/*
 * HelperScaleRotate is a helper that passes its scale, rotate and translate gestures to optional
 * delegates, and whose control markers move with a stored per-axis scale. HelperSpline builds on
 * it to carry a spline curve. Instead of calling delegates, it keeps separate scaling, rotation
 * and translation matrices and re-applies their composite to the curve whenever one changes,
 * undoing the previous composite first. The curve itself is not serialized: its control points are
 * copied out before serialization and handed to GenerateSpline after deserialization. Visibility,
 * opacity, hover thickness and depth offset are mirrored onto the curve.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using DentalBaseDotNet;

namespace EvreNor.SmileDesign.Helpers
{
    [System.Serializable]
    public class HelperScaleRotate : Helper
    {
        /// <summary>
        /// The delegates are not serialized, so after deserialization they are null and the
        /// matching Scale, Rotate and Translate calls do nothing.
        /// </summary>
        [System.NonSerialized()]
        protected Helper.Rotation _rotation;
        [System.NonSerialized()]
        protected Helper.Translation _translation;
        [System.NonSerialized()]
        protected Helper.Scaling _scaling;
        /// <summary>
        /// Per-axis scale used only to place the control markers; it starts at unit scale.
        /// </summary>
        protected Vec3 _scaleVec = new Vec3(1,1,1);
        public HelperScaleRotate(Scene scene, Vec3 center, Matrix4 orientation, Vec3 rotationScalingControl, Vec3 rotationScaling2Control, Matrix4 viewOrientation, HelperDeleted helperDeleted = null, SyncOrientationMethod sync = null, Scaling scaling = null, Rotation rotation = null, Translation translate = null) : base(scene, center, orientation, rotationScalingControl, rotationScaling2Control, viewOrientation, helperDeleted, sync)
        {
            _scaling = scaling;
            _rotation = rotation;
            _translation = translate;
        }
        protected override void SetEditable(bool editable)
        {
            base.SetEditable(editable);
            // Becoming editable refreshes visibility so the controls show.
            if (editable)
                UpdateVisibility();
        }
        protected override void Initialize()
        {
            base.Initialize();
        }
        protected override void SetScale(Vec3 scale)
        {
            _scaleVec = scale;
        }
        public Vec3 GetScale3()
        {
            return _scaleVec;
        }
        public override Vec3 OrientationControlLocation()
        {
            // Scales the control direction about the point (_rotationControlDifference, 0, 0)
            // rather than the origin, then maps it out of the view orientation and offsets it from
            // the center. Example: direction (30,0,0), difference 10 and x scale 2 give 2·20+10 =
            // 50 on x.
            Vec3 loc = _orientation * ((Matrix4.Scaling(_scaleVec) * (_rotationControlDirection - new Vec3(_rotationControlDifference, 0, 0)) + new Vec3(_rotationControlDifference, 0, 0)));
            return _center + GetViewOrientation().Inverse() * loc;
        }
        public override Vec3 OrientationControl2Location()
        {
            // Same as the first control, but the fixed point lies on y at
            // _rotationControl2Difference.
            Vec3 loc = _orientation * ((Matrix4.Scaling(_scaleVec) * (_rotationControl2Direction - new Vec3(0, _rotationControl2Difference, 0)) + new Vec3(0, _rotationControl2Difference, 0)));
            return _center + GetViewOrientation().Inverse() * loc;
        }
        protected override void Scale(Vec3 scale)
        {
            // Without a delegate the gesture is ignored.
            if (_scaling == null)
                return;
            _scaling(scale);
        }
        protected override void Rotate(Matrix4 rotate)
        {
            if (_rotation == null)
                return;
            _rotation(rotate);
        }
        protected override void Translate(Vec3 translate)
        {
            if (_translation == null)
                return;
            _translation(translate);
        }
        public override void InitializeEditControls(Marker.MarkerDeleted markerDelete = null)
        {
            base.InitializeEditControls();
            Marker.MarkerDeleted markerDeleted = null;
            if (_helperDeleted != null)
                markerDeleted = MarkerDelete;
            // Both markers here rotate and scale. They are created once and re-enabled on later
            // calls.
            if (_rotationControl == null)
                _rotationControl = new RotationalScaleMarker(this.Scene, this.OrientationControlLocation(), _center, this.Color, RotationMoved, markerDeleted, Hover);
            else _rotationControl.ReEnableFreeforming();

            // A zero second direction means no second marker is created, though an existing one is
            // still re-enabled.
            if (!_rotationControl2Direction.isZeroVector && _rotationControl2 == null)
                _rotationControl2 = new RotationalScaleMarker(this.Scene, this.OrientationControl2Location(), _center, this.Color, Rotation2Moved, markerDeleted, Hover);
            else _rotationControl2?.ReEnableFreeforming();
        }
    }

    [System.Serializable()]
    public class HelperSpline : HelperScaleRotate
    {
        [System.NonSerialized()]
        protected SplineCurveDrawingInterface _spline;
        /// <summary>
        /// Control points copied from the spline just before serialization and consumed on
        /// deserialization; null otherwise.
        /// </summary>
        protected List<Vec3> _serializingControlPoints;

        public override List<ViewerObject> AllMyHelperViewerObjects
        {
            get
            {
                var baseObj = base.AllMyHelperViewerObjects;
                // Adds the curve, so code handling the helper's viewer objects also reaches the
                // spline.
                if (_spline != null)
                    baseObj.Add(_spline);
                return baseObj;
            }
        }

        public override double RenderDepthOffsetInWorldUnits
        {
            get => base.RenderDepthOffsetInWorldUnits;
            set
            {
                // Keeps the curve at the same depth offset as the helper's own objects.
                if (_spline != null)
                    _spline.RenderDepthOffsetInWorldUnits = value;
                base.RenderDepthOffsetInWorldUnits = value;
            }
        }


        [System.NonSerialized]
        private bool _disposed = false;

        public override void ApplyTransformationToToothPartAxes(Matrix4 mat)
        {
            // NaN or infinite, zero and identity matrices are ignored. Otherwise the base moves
            // the helper and the spline is re-posed at the new orientation and center.
            if (mat.isNaN_Or_Infinity || mat.isZero || mat.isIdentity)
                return;
            base.ApplyTransformationToToothPartAxes(mat);
            SetSpline(_spline);
        }


        /// <summary>
        /// Components of the transform currently on the curve. _previousTransformation holds the
        /// inverse of the last applied composite and stays identity while nothing has been applied.
        /// </summary>
        protected Matrix4 _splineTranslation = Matrix4.Identity;
        protected Matrix4 _splineRotation = Matrix4.Identity;
        protected Matrix4 _splineScaling = Matrix4.Identity;
        protected Matrix4 _previousTransformation = Matrix4.Identity;

        public HelperSpline(Scene scene, Vec3 center, Matrix4 orientation, Vec3 rotationScalingControl, Vec3 rotationScaling2Control, Matrix4 viewOrientation, SyncOrientationMethod sync = null, HelperDeleted helperDeleted = null) : base(scene, center, orientation, rotationScalingControl, rotationScaling2Control, viewOrientation, helperDeleted, sync)
        {
            _serializingControlPoints = null;
        }
        public void SetSpline(SplineCurveDrawingInterface spline)
        {
            _spline = spline;
            // Because _previousTransformation is multiplied in, the curve passed here is treated
            // as already carrying the last composite. It is re-posed with the view rotation
            // derived from the orientation and a translation to the center.
            TransformSpline(_splineScaling, ViewRotationFromOrientation(), Matrix4.Translation(_center));
        }
        public virtual void Clear()
        {
            if (_spline == null)
                return;
            _spline.ClearControlPoints();
            _spline.ClosedSpline = false;
        }

        /// <summary>
        /// Hook for derived helpers to build the curve from control points; here it does nothing.
        /// Deserialization calls it with the saved points.
        /// </summary>
        protected virtual void GenerateSpline(List<Vec3> controlPoints = null)
        {
        }
        public void TransformSpline(Matrix4 transformation)
        {
            if (_spline == null)
                return;
            _spline.TransformCurve(transformation);
        }
        public SplineCurveDrawingInterface GetSpline()
        {
            return _spline;
        }
        public Matrix4 GetSplineScaling()
        {
            return _splineScaling;
        }
        public Matrix4 GetSplineRotation()
        {
            return _splineRotation;
        }

        private void TransformSpline(Matrix4 scaling, Matrix4 rotation, Matrix4 translation)
        {
            // The composite is scaling, then the rotation taken out of the view orientation, then
            // translation. Applying the previous inverse times the new composite leaves the curve
            // at the new absolute pose rather than stacking on the old one: translating to (5,0,0)
            // and then to (8,0,0) ends at 8, not 13.
            Matrix4 trans = scaling * (GetViewOrientation().Inverse() * rotation) * translation;
            TransformSpline(_previousTransformation * trans);
            _previousTransformation = trans.Inverse();
            _splineScaling = scaling;
            _splineRotation = rotation;
            _splineTranslation = translation;

            // The center marker is moved to follow the curve.
            if (_centerControl != null)
                _centerControl.Location = CenterControlLocation();
        }

        protected override void Scale(Vec3 scale)
        {
            // Replaces only the scaling component and calls no base delegate; rotation and
            // translation stay as they were.
            Matrix4 scaling = Matrix4.Scaling(scale);
            TransformSpline(scaling, _splineRotation, _splineTranslation);
        }

        protected override void Rotate(Matrix4 rotate)
        {
            // The given matrix replaces the previous rotation instead of composing with it.
            TransformSpline(_splineScaling, rotate, _splineTranslation);
        }
        protected override void Translate(Vec3 translate)
        {
            // Translation to an absolute position, not an offset added to the current one.
            TransformSpline(_splineScaling, _splineRotation, Matrix4.Translation(translate));
        }

        public override string DisplayName
        {
            get
            {
                return DentalConfig.ConfigBase.Translation["SmileDesign.HelperSpline"];
            }
        }

        protected override void Hover(Marker marker, bool onOff)
        {
            base.Hover(marker, onOff);
            if (_spline != null)
                _spline.LineThickness = onOff ? 4 : 3;
        }

        protected override void VisibilityChanged(ViewerObject obj)
        {
            base.VisibilityChanged(obj);
            if (_spline != null)
                _spline.Visible = _visible;
        }

        protected override void OpacityChanged(ViewerObject obj)
        {
            base.OpacityChanged(obj);
            // The curve takes the opacity of the object that reported the change.
            if (_spline != null)
                _spline.Opacity = obj.Opacity;
        }
        protected override void Dispose(bool disposing)
        {
            // The curve is disposed only once and only on explicit disposal; _disposed is set
            // either way, so later calls skip it.
            if (disposing && !_disposed)
            {
                // disopose my objects.
                if (_spline != null)
                    _spline.Dispose();
                _spline = null;
            }
            _disposed = true;
            base.Dispose(disposing);
        }
        [OnDeserialized()]
        void HelperSplineDeserialized(StreamingContext context)
        {
            // Without a scene, or when already disposed, the helper is left non-editable and
            // nothing is rebuilt.
            if (Scene == null || IsDisposedViewerObjectIgnoreingViewerReference)
            {
                _editable = false;
                return;
            }

            HelperDeserialized(context);
            // Rebuilds the curve from the saved points, syncs its visibility, then drops the
            // temporary list.
            GenerateSpline(_serializingControlPoints);

            if (_spline != null)
                _spline.Visible = Visible;
            _serializingControlPoints = null;
        }

        [OnSerializing()]
        void HelperSplineSerializing(StreamingContext context)
        {
            // The spline field is not serialized, so its points are copied into a serialized list;
            // with no spline the list is left as it is.
            if (_spline == null)
                return;
            _serializingControlPoints = new List<Vec3>();
            _serializingControlPoints.AddRange(_spline.ControlPoints);
        }
    }

}
