/*
 * Helper that does not apply scaling, rotation and translation to itself but forwards them to
 * optional callbacks given at construction; when a callback is null the operation is ignored. The
 * callbacks are not serialized, so a deserialized instance forwards nothing. The last scale passed
 * to SetScale positions the two scale-rotate markers, which InitializeEditControls creates on the
 * first call and re-enables after that.
 */
using System;
using DentalConfig;
using DentalBaseDotNet;

namespace EvreNor.SmileDesign.Helpers
{
    [Serializable()]
    public class HelperScaleRotate : Helper
    {   
        [NonSerialized]
        protected Rotation _rotation;
        [NonSerialized]
        protected Translation _translation;
        [NonSerialized]
        protected Scaling _scaling;
        /// <summary>
        /// Starts at unit scale, so the markers sit at their unscaled offsets until SetScale is
        /// called.
        /// </summary>
        protected Vec3 _scaleVec = new Vec3(1.0, 1.0, 1.0);
        public HelperScaleRotate(Scene scene, Vec3 center, Matrix4 orientation, Vec3 rotationScalingControl, Vec3 rotationScaling2Control, Matrix4 viewOrientation,
                    HelperDeleted helperDeleted = null, SyncOrientationMethod sync = null, Scaling scaling = null, Rotation rotation = null, Translation translate = null) : base(scene, center, orientation, rotationScalingControl, rotationScaling2Control, viewOrientation, helperDeleted, sync)
        {
            _scaling = scaling;
            _rotation = rotation;
            _translation = translate;            
        }
        protected override  void SetEditable(bool editable)
        {
            base.SetEditable(editable);
            if (editable)
            {
                //all controls are available now
                UpdateVisibility();
            }
        }
        protected override void Initialize()
        {
            base.Initialize();
        }
        protected override void SetScale(Vec3 scale)
        {
            // Only stored; it takes effect the next time the marker locations are computed.
            _scaleVec = scale;
        }       
        public override DentalBaseDotNet.Vec3 OrientationControlLocation()
        {
            // The marker offset is scaled about a pivot lying _rotationControlDifference along X
            // rather than about the center: with direction (30,0,0), difference 10 and scale 2 the
            // marker ends at 10 + 20*2 = 50 along X.
            Vec3 vec = _orientation * (Matrix4.Scaling(_scaleVec) * (_rotationControlDirection - new Vec3(_rotationControlDifference,0,0)) + new Vec3(_rotationControlDifference, 0, 0));
            return _center + GetViewOrientation().Inverse() * vec;
        }
        public override DentalBaseDotNet.Vec3 OrientationControl2Location()
        {
            // Same scheme for the second marker, with the pivot along Y.
            Vec3 vec = _orientation * (Matrix4.Scaling(_scaleVec) * (_rotationControl2Direction - new Vec3(0, _rotationControl2Difference, 0)) + new Vec3(0, _rotationControl2Difference, 0));
            return _center + GetViewOrientation().Inverse() * vec;
        }
        protected override void Scale(Vec3 scale)
        {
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
            base.InitializeEditControls(null);
            Marker.MarkerDeleted markerDeleted = null;
            if (_helperDeleted != null)
                markerDeleted = MarkerDelete;
            if (_rotationControl == null)
                _rotationControl = new RotationalScaleMarker(Scene, OrientationControlLocation(), _center,
                    Color, RotationMoved, markerDeleted, Hover);
            else
                _rotationControl.ReEnableFreeforming();
            // No second marker is created when its direction is the zero vector; an existing one
            // is re-enabled instead.
            if (!_rotationControl2Direction.isZeroVector && _rotationControl2 == null)
                _rotationControl2 = new RotationalScaleMarker(Scene, OrientationControl2Location(), _center,
                Color, Rotation2Moved, markerDeleted, Hover);
            else
                _rotationControl2?.ReEnableFreeforming();
        }
    }
}
