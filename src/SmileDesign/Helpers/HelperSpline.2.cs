/*
 * Spline helper that keeps a curve in step with the helper's scaling, rotation and translation.
 * Each change replaces one of three stored components and builds a new composite matrix from them.
 * The curve is then transformed by the stored inverse of the previous composite combined with the
 * new one, so it carries the current transform rather than stacked deltas. The curve itself is not
 * serialized: its control points are copied to a list before serializing, and after deserializing
 * a subclass's GenerateSpline rebuilds the curve from them before the list is dropped.
 */
using System;
using DentalConfig;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DentalBaseDotNet;

namespace EvreNor.SmileDesign.Helpers
{
    [Serializable()]
    public class HelperSpline : HelperScaleRotate
    {
        [NonSerialized]
        protected SplineCurveDrawingInterface _spline;   
        protected List<Vec3> _serializingControlPoints;
        [NonSerialized]
        private bool _disposed;
        public override List<ViewerObject> AllMyHelperViewerObjects
        {
            get
            {
                var visObjs = base.AllMyHelperViewerObjects;
                // Adds the curve to the base list so it is handled together with the helper's
                // other viewer objects.
                if (_spline != null)
                    visObjs.Add(_spline);
                return visObjs;
            }
        }
        public override double RenderDepthOffsetInWorldUnits
        {
            get => base.RenderDepthOffsetInWorldUnits;
            set 
            {
                // Also forwarded to the curve, so it renders at the same depth offset as the
                // helper.
                if (_spline != null)
                    _spline.RenderDepthOffsetInWorldUnits = value;
                base.RenderDepthOffsetInWorldUnits = value;
            }
        }
        public override void ApplyTransformationToToothPartAxes(Matrix4 mat)
        {
            // Invalid, zero or identity matrices are ignored; otherwise the base applies the
            // matrix and the curve is re-transformed from the updated orientation.
            if (mat.isNaN_Or_Infinity || mat.isZero || mat.isIdentity)
                return;
            base.ApplyTransformationToToothPartAxes(mat);
            SetSpline(_spline);
        }
        /// <summary>
        /// Current scaling, rotation and translation components; Scale, Rotate and Translate each
        /// replace only their own.
        /// </summary>
        protected Matrix4 _splineTranslation = Matrix4.Identity;
        protected Matrix4 _splineRotation = Matrix4.Identity;
        protected Matrix4 _splineScaling = Matrix4.Identity;

        /// <summary>
        /// Inverse of the last applied composite, starting at identity, used to undo it before the
        /// next one is applied.
        /// </summary>
        protected Matrix4 _previousTransformation = Matrix4.Identity;
        public HelperSpline(Scene scene, Vec3 center, Matrix4 orientation, Vec3 rotationScalingControl, Vec3 rotationScaling2Control, Matrix4 viewOrientation, SyncOrientationMethod sync = null, HelperDeleted helperDeleted = null) 
            : 
            base(scene, center, orientation, rotationScalingControl, rotationScaling2Control, viewOrientation, helperDeleted, sync)
        {
            _serializingControlPoints = null;
        }
        public void SetSpline(SplineCurveDrawingInterface spline)
        {
            // The new curve receives the stored scaling, the rotation derived from the orientation
            // and the center translation, combined with the stored inverse.
            _spline = spline;
            //append existing translation orientation and scale
            TransformSpline(_splineScaling, ViewRotationFromOrientation(), Matrix4.Translation(_center));
        }
        public virtual void Clear()
        {
            if (_spline == null)
                return;
            _spline.ClearControlPoints();
            // Clearing also makes the curve open again.
            _spline.ClosedSpline = false;
        }
        /// <summary>
        /// Does nothing here; subclasses build the curve from the given control points, which after
        /// deserialization are the saved ones.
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
        private void TransformSpline(Matrix4 scaling, Matrix4 rotation, Matrix4 translation)
        {
            // The rotation is taken out of view space by the inverse view orientation before it is
            // combined with scaling and translation.
            var m = scaling * (GetViewOrientation().Inverse() * rotation) * translation;
            // Undoes the previous composite and applies the new one in a single transform.
            TransformSpline(_previousTransformation * m);
            // Stored so the next call can undo this composite.
            _previousTransformation = m.Inverse();
            _splineScaling = scaling;
            _splineRotation = rotation;
            _splineTranslation = translation;
            // The center marker is moved to follow the transformed curve.
            if (_centerControl != null)
            _centerControl.Location = CenterControlLocation();
        }
        protected override void Scale(Vec3 scale)
        {            
            // Replaces the stored scaling; rotation and translation stay as they were.
            var matrix = Matrix4.Scaling(scale);
            TransformSpline(matrix, _splineRotation, _splineTranslation);            
        }
        protected override void Rotate(Matrix4 rotate)
        {
            TransformSpline(_splineScaling, rotate, _splineTranslation);
        }
        protected override void Translate(Vec3 translate)
        {
            // The given vector becomes the whole translation, not an offset added to the previous
            // one.
            TransformSpline(_splineScaling, _splineRotation, Matrix4.Translation(translate));
        }
        public override string DisplayName => ConfigBase.Translation["SmileDesign.HelperSpline"];
        protected override void Hover(Marker marker, bool onOff)
        {
            base.Hover(marker, onOff);
            // Thickens the curve from 3 to 4 while a marker is hovered.
            if (_spline != null)
                _spline.LineThickness = onOff ? 4 : 3;
        }
        protected override void VisibilityChanged(ViewerObject obj)
        {
            base.VisibilityChanged(obj);
            // Follows the helper's own visibility flag rather than the changed object's.
            if (_spline != null)
                _spline.Visible = _visible;
        }
        protected override void OpacityChanged(ViewerObject obj)
        {
            base.OpacityChanged(obj);
            // Copies the opacity of the object that changed.
            if (_spline != null)
                _spline.Opacity = obj.Opacity;
        }
        protected override void Dispose(bool disposing)
        {
            // The curve is disposed once, and only on explicit disposal.
            if (disposing && !_disposed)
            {
                _spline?.Dispose();
                _spline = null;
            }
            _disposed = true;
            base.Dispose(disposing);
        }
        [OnDeserialized()]
        private void HelperSplineDeserialized(StreamingContext context)
        {
            // Base helper state is restored before the curve is regenerated.
            HelperDeserialized(context);
            GenerateSpline(_serializingControlPoints);
            // The rebuilt curve takes the helper's restored visibility.
            if (_spline != null)
                _spline.Visible = Visible;          
            // The copied points are needed only during the serialization round trip.
            _serializingControlPoints = null;
        }
        [OnSerializing()]
        private void HelperSplineSerializing(StreamingContext context)
        {
            // With no curve no points are saved, and the list keeps what it held: null after
            // construction or deserialization.
            if (_spline == null)
                return;
            _serializingControlPoints = new List<Vec3>();
            // The points are copied because the curve field is excluded from serialization.
            _serializingControlPoints.AddRange(_spline.ControlPoints);
        }       
    }
}
