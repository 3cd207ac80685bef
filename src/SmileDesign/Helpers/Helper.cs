/*
 * Provides a base for an on-screen smile-design guide that is placed by a center, an orientation
 * and a scale, and edited through draggable markers: a sphere at the center and up to two
 * rotational markers. The marker callbacks (CenterMoved, RotationMoved, Rotation2Moved) recompute
 * _center, _orientation and _scale. They then move the other markers and planes to match and call
 * the Scale, Rotate and Translate hooks that subclasses implement. All offsets are measured in the
 * frame _viewOrientation, which AdaptViewOrientation, Missaligned and ViewRotated compare with the
 * scene's current view. Rotation changes can be passed to other helpers through the sync delegate,
 * and TransformationChanged fires after each applied drag. Markers, planes and callbacks are not
 * serialized; Initialize rebuilds the subscriptions and plane list after deserialization.
 */
using System;

using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DentalConfig;
using DentalBaseDotNet;

namespace EvreNor.SmileDesign.Helpers
{
    [Serializable]
    public abstract class Helper : ToothPart, IAllMyHelperViewerObjects
    {
        public delegate void Rotation(Matrix4 rotation);
        public delegate void Scaling(Vec3 scaling);
        public delegate void Translation(Vec3 translation);
        public delegate void TransformationChangedHandler(Helper helper);
        /// <summary>
        /// Raised through InvokeTransformationChanged after a center or rotation drag has been
        /// applied; marked non-serialized so subscribers are not written out with the helper.
        /// </summary>
        [field: NonSerialized]
        public event TransformationChangedHandler TransformationChanged;
        public delegate void HelperDeleted(Helper helper);
        /// <summary>
        /// Receives the helper that was dragged and the relative rotation backupOri.Inverse() *
        /// _orientation; SyncOrientation composes that relative rotation onto another helper.
        /// </summary>
        public delegate void SyncOrientationMethod(Helper helper, Matrix4 _orientation);

        /// <summary>
        /// Created by Initialize; several methods iterate it without a null check, so Initialize
        /// must have run before them.
        /// </summary>
        [NonSerialized] protected List<Plane> _planes;

        [NonSerialized] protected Marker _centerControl;
        protected TextObject _labelAngle;
        [NonSerialized] protected RotationalMarker _rotationControl;
        [NonSerialized] protected RotationalMarker _rotationControl2;
        /// <summary>
        /// Rest offset of the first rotational marker from the center, in the helper's own frame
        /// before _orientation, _viewOrientation and _scale are applied; its angle is the zero
        /// angle for rotation and its x component drives scale.x.
        /// </summary>
        protected Vec3 _rotationControlDirection;
        protected Vec3 _rotationControl2Direction;
        /// <summary>
        /// When set, dragging the second marker only scales and its position is snapped back
        /// instead of rotating the helper.
        /// </summary>
        protected bool _rotationControl2ScaleOnly;
        protected bool _rotationControlRotationOnly;
        /// <summary>
        /// Subtracted from both the current and the rest distance before dividing, so the scale
        /// ratio is measured from this offset rather than from the center.
        /// </summary>
        protected double _rotationControlDifference;
        protected double _rotationControl2Difference;
        [NonSerialized] protected ViewerObject _highlight;
        [NonSerialized] protected SyncOrientationMethod _sync;


        protected Vec3 _center;

        protected Matrix4 _orientation;
        protected Matrix4 _viewOrientation;
        [NonSerialized] protected bool _editable;
        /// <summary>
        /// Blocks SyncOrientation and the rotation step of RotationMoved; dragged markers are then
        /// snapped back to their computed spots.
        /// </summary>
        protected bool _orientationLocked;

        [NonSerialized] protected HelperDeleted _helperDeleted;

        private bool _disposed;

        /// <summary>
        /// Uniform factor applied to the marker offset in OrientationControlLocation.
        /// </summary>
        protected double _scale = 1d;
        protected bool _visible = true;

        /// <summary>
        /// Builds a new list on each call; used by InvisibleAutoHideObstructionStatus to reach
        /// every child object.
        /// </summary>
        public virtual List<ViewerObject> AllMyHelperViewerObjects
        {
            get
            {
                var helperObjs = new List<ViewerObject>();
                if (_rotationControl != null)
                {
                    helperObjs.AddRange(_rotationControl.AllMyHelperViewerObjects);
                }
                if (_rotationControl2 != null)
                {
                    helperObjs.AddRange(_rotationControl2.AllMyHelperViewerObjects);
                }
                if (_centerControl != null)
                {
                    helperObjs.AddRange(_centerControl.AllMyHelperViewerObjects);
                }
                if (_labelAngle != null)
                {
                    helperObjs.Add(_labelAngle);
                }
                if (_planes != null && _planes.Count > 0)
                {
                    foreach (Plane plane in _planes)
                    {
                        helperObjs.AddRange(plane.AllMyHelperViewerObjects);
                    }
                }
                return helperObjs;
            }
        }

        public virtual Vec3 Center
        {
            get => _center;
            set
            {
                // Markers are shifted by the difference rather than placed, so their offsets from
                // the center are kept; e.g. moving the center from (0,0,0) to (1,2,0) moves every
                // marker by (1,2,0).
                Vec3 centerMovement = value - _center;
                _center = value;
                if (_centerControl != null)
                {
                    _centerControl.Location += centerMovement;
                }
                if (_rotationControl != null)
                {
                    _rotationControl.RotationCenter += centerMovement;
                    _rotationControl.Location += centerMovement;
                }
                if (_rotationControl2 != null)
                {
                    _rotationControl2.RotationCenter += centerMovement;
                    _rotationControl2.Location += centerMovement;
                }
                // Planes take the absolute new center as origin, and Translate below also receives
                // the absolute center, not the movement.
                _planes.ForEach(plane => plane.SetOrigin(_center));
                Update();
                Translate(_center);
            }
        }

        public Vec3 RotationControl
        {
            get
            {
                if (_rotationControl == null)
                {
                    return Vec3.Zero;
                }
                return _rotationControl.Location;
            }
            // Routes the new location through RotationMoved as a translation, so setting it has
            // the same scale and rotation effect as dragging the first marker; nothing happens
            // when that marker does not exist.
            set
            {
                if (_rotationControl == null)
                {
                    return;
                }
                var move = value - _rotationControl.Location;
                _rotationControl.Location = value;
                RotationMoved(Matrix4.Translation(move));
                Update();
            }
        }

        public Vec3 RotationControlDirection
        {
            get => _rotationControlDirection;
            set => _rotationControlDirection = value;
        }

        public Vec3 RotationControl2Direction
        {
            get => _rotationControl2Direction;
            set => _rotationControl2Direction = value;
        }

        /// <summary>
        /// Only planes take the render offset; markers are covered by MouseColliderDepthOffset
        /// instead.
        /// </summary>
        public override double RenderDepthOffsetInWorldUnits
        {
            set
            {
                if (_planes != null)
                {
                    _planes.ForEach(x => { x.RenderDepthOffsetInWorldUnits = value; });
                }
                base.RenderDepthOffsetInWorldUnits = value;
            }
        }

        public override double MouseColliderDepthOffset
        {
            set
            {
                if (_centerControl != null)
                {
                    _centerControl.MouseColliderDepthOffset = value;
                }
                if (_rotationControl != null)
                {
                    _rotationControl.MouseColliderDepthOffset = value;
                }
                if (_rotationControl2 != null)
                {
                    _rotationControl2.MouseColliderDepthOffset = value;
                }
                if (_planes != null)
                {
                    _planes.ForEach(x => { x.MouseColliderDepthOffset = value; });
                }
                base.MouseColliderDepthOffset = value;
            }
        }

        /// <summary>
        /// The view orientation, center, orientation and control directions are stored before
        /// Initialize so that an overriding Initialize can build planes and markers from them.
        /// </summary>
        public Helper(Scene scene, Vec3 center, Matrix4 orientation, Vec3 rotationScalingControl, Vec3 rotationScaling2Control, Matrix4 viewOrientation, HelperDeleted helperDeleted = null, SyncOrientationMethod sync = null) : base(scene)
        {
            NameOverrideForDisplay = DisplayName;
            _viewOrientation = viewOrientation;
            _center = center;
            _orientation = orientation;
            _rotationControlDirection = rotationScalingControl;
            _rotationControl2Direction = rotationScaling2Control;
            Initialize();
            _helperDeleted = helperDeleted;
            SetSyncOrientationMethod(sync);
            FinishToothPartConstructor(ToothPartType.SmileDesignHelper, false);
        }

        /// <summary>
        /// Stores the callback and wires every existing marker's delete to MarkerDelete, which
        /// forwards to the stored callback only when it is non-null.
        /// </summary>
        public virtual HelperDeleted DeleteHelper
        {
            set
            {
                _helperDeleted = value;
                if (_centerControl != null)
                {
                    _centerControl.SetMarkerDeleted(MarkerDelete);
                }
                if (_rotationControl != null)
                {
                    _rotationControl.SetMarkerDeleted(MarkerDelete);
                }
                if (_rotationControl2 != null)
                {
                    _rotationControl2.SetMarkerDeleted(MarkerDelete);
                }
            }
        }

        public void SetSyncOrientationMethod(SyncOrientationMethod sync = null)
        {
            _sync = sync;
        }

        protected Matrix4 ViewOrientationFromScene()
        {
            return Scene.ViewMatrix.GetRotationMatrix3();
        }

        /// <summary>
        /// Takes the angle of the orientation's x row in its xy plane and turns it into a rotation
        /// about the view's z axis in world space; e.g. an x row of (0,1,0) gives atan2(1,0) = π/2,
        /// a 90° turn.
        /// </summary>
        public Matrix4 ViewRotationFromOrientation()
        {
            var relOrient = _orientation.GetRow3(0);//x vector
double ang = Math.Atan2(relOrient.y, relOrient.x);
return Matrix4.Rotation(_viewOrientation.Inverse().GetRow3(2), ang);
        }

        /// <summary>
        /// Right-multiplies the relative rotation onto _orientation, then repositions markers and
        /// planes to match; it returns early for the helper that started the sync, so that one is
        /// not rotated twice, and while the orientation is locked.
        /// </summary>
        public virtual void SyncOrientation(Helper origin, Matrix4 orientationRelative)
        {
            if (_orientationLocked)
            {
                return;
            }
            if (this == origin)
            {
                return;
            }
            _orientation *= orientationRelative;
            if (_rotationControl != null)
            {
                _rotationControl.Location = OrientationControlLocation();
            }
            if (_rotationControl2 != null)
            {
                _rotationControl2.Location = OrientationControl2Location();
            }
            foreach (Plane plane in _planes)
            {
                plane.ViewOrientation = _viewOrientation;
                plane.SetOrientation(_orientation);
            }
            Rotate(ViewRotationFromOrientation());
            Update();
        }

        public virtual void CenterMoved(Marker marker, Matrix4 relativeMovement)
        {
            // Move smartmarker back (undo change from SmartMarker class)
            _centerControl.MatrixToWorld *= relativeMovement.Inverse();

            if (!_editable)
            {
                return;
            }

            // The center is passed through the marker's relative movement to get the shift; e.g. a
            // pure translation by (2,0,0) gives move = (2,0,0). Going through the Center setter
            // moves the just-restored center marker forward again together with all others.
            var move = (relativeMovement * _center) - _center;

            //we also have to move the rotation control planes, markers
            Center = _center + move;

            InvokeTransformationChanged();
        }

        public virtual void RotationMoved(Matrix4 relativeMovement)
        {
            RotationMoved(_rotationControl, relativeMovement);
        }

        public virtual void Rotation2Moved(Marker marker, Matrix4 relativeMovement)
        {
            RotationMoved(_rotationControl2, relativeMovement);
        }

        /// <summary>
        /// Main drag handler for both rotational markers: it derives per-axis scale from marker
        /// positions in the helper frame, a uniform scale and angle from the dragged marker, then
        /// updates planes, hooks, the other marker, synced helpers and listeners in that order.
        /// </summary>
        public virtual void RotationMoved(Marker marker, Matrix4 relativeMovement)
        {
            if (!_editable)
            {
                // Move smartmarker back (undo change from SmartMarker class)
                marker.MatrixFromWorld *= relativeMovement;
                return;
            }

            // Measured after the marker has already been moved by the drag, so this is its new
            // offset from the center.
            var originalLocation = marker.Location - _center;

            var originalVec = GetViewOrientation() * originalLocation;
            // Selects the rest direction and distance offset of whichever marker is being dragged.
            var controlLoc = marker == _rotationControl ? _rotationControlDirection : _rotationControl2Direction;
            double controlDiff = marker == _rotationControl ? _rotationControlDifference : _rotationControl2Difference;

            // Kept so the relative rotation sent to synced helpers can be computed after
            // _orientation is replaced.
            var backupOri = _orientation;
            var scale = new Vec3(1, 1, 1);
            if (_rotationControl != null && _rotationControlDirection.x != 0)
            {
                // Brings the marker back into the helper's own frame; e.g. direction.x 10, offset
                // 2 and newVec.x 18 give (18-2)/(10-2) = 2. The 0.1 floor keeps the axis from
                // collapsing or flipping, and the axis keeps scale 1 when the rest direction has
                // no x component.
                var newVec = _orientation.Inverse() * (GetViewOrientation() * (_rotationControl.Location - _center));
                scale.x = Math.Max((newVec.x - _rotationControlDifference) / (_rotationControlDirection.x - _rotationControlDifference), 0.1);
            }
            if (_rotationControl2 != null && _rotationControl2Direction.y != 0)
            {
                var newVec = _orientation.Inverse() * (GetViewOrientation() * (_rotationControl2.Location - _center));
                scale.y = Math.Max((newVec.y - _rotationControl2Difference) / (_rotationControl2Direction.y - _rotationControl2Difference), 0.1);
            }

            // If the marker sits within 0.1 of the offset distance the drag is dropped, returning
            // before any scale, rotation, sync or event is applied.
            var distance = originalLocation.Length - Math.Abs(controlDiff);
            if (distance < 0.1)
            {
                return;
            }

            // Angle of the marker relative to its rest direction; e.g. rest direction (1,0,0)
            // gives 0 and a marker at view position (0,1) gives π/2, so ang = π/2.
            var ang = Math.Atan2(originalVec.y, originalVec.x) - Math.Atan2(controlLoc.y, controlLoc.x);
            // Skipped only for the first marker when it is rotation-only; the uniform scale is
            // e.g. (18-2)/(10-2) = 2 for a marker 18 away with rest length 10 and offset 2.
            if (!((marker == _rotationControl) && _rotationControlRotationOnly))
            {
                SetScale(distance / (controlLoc.Length - Math.Abs(controlDiff)));
                SetScale(scale);
                Scale(scale);
            }
            // Locked or scale-only drags do not rotate; the dragged marker is put back at its
            // computed location so it cannot drift away from the helper.
            if (_orientationLocked || (_rotationControl2ScaleOnly && marker == _rotationControl2))
            {
                if (marker == _rotationControl2)
                {
                    _rotationControl2.Location = OrientationControl2Location();
                }
                if (marker == _rotationControl)
                {
                    _rotationControl.Location = OrientationControlLocation();
                }
            }
            else
            {
                // The orientation is replaced, not composed, by a rotation of ang about the local
                // z axis, so the rest direction always defines angle zero.
                _orientation = Matrix4.Rotation(new Vec3(0, 0, 1), ang);

                foreach (Plane plane in _planes)
                {
                    plane.ViewOrientation = _viewOrientation;
                    plane.SetOrientation(_orientation);
                }
                Rotate(Matrix4.Rotation(_viewOrientation.Inverse().GetRow3(2), ang));
            }

            // Keeps the other marker consistent with the new orientation and scale; the second
            // branch writes to _rotationControl without a null check.
            if (marker == _rotationControl)
            {
                if (_rotationControl2 != null)
                {
                    _rotationControl2.Location = OrientationControl2Location();
                }
            }
            else if (marker == _rotationControl2)
            {
                _rotationControl.Location = OrientationControlLocation();
            }

            if (_sync != null)
            {
                _sync(this, backupOri.Inverse() * _orientation);
            }

            // Listeners are told before Update repositions planes and the label.
            InvokeTransformationChanged();

            Update();
        }

        protected void InvokeTransformationChanged()
        {
            if (TransformationChanged != null)
            {
                TransformationChanged(this);
            }
        }

        public Matrix4 GetViewOrientation()
        {
            return _viewOrientation;
        }

        /// <summary>
        /// The offset is rotated by the orientation, scaled, then mapped from view to world; e.g.
        /// identity orientation and view, direction (10,0,0) and scale 2 give center + (20,0,0).
        /// </summary>
        public virtual Vec3 OrientationControlLocation()
        {
            var value = _orientation * _rotationControlDirection * _scale;
            return _center + GetViewOrientation().Inverse() * value;
        }

        /// <summary>
        /// Falls back to the x unit axis when there is no first marker.
        /// </summary>
        public virtual Vec3 CurrentOrientationControlLocation()
        {
            if (_rotationControl == null)
            {
                return Vec3.AxisX;
            }
            return _rotationControl.Location;
        }

        /// <summary>
        /// The base returns the origin; it is virtual and called whenever the second marker is
        /// repositioned.
        /// </summary>
        public virtual Vec3 OrientationControl2Location()
        {
            return Vec3.Zero;
        }

        public virtual Vec3 CenterControlLocation()
        {
            return _center;
        }

        /// <summary>
        /// Matches the marker delete callback; the marker argument is ignored and the whole helper
        /// is reported as deleted.
        /// </summary>
        public void MarkerDelete(Marker marker)
        {
            if (_helperDeleted == null)
            {
                return;
            }
            _helperDeleted(this);
        }

        /// <summary>
        /// Each handler is removed before it is added, so running Initialize again after
        /// deserialization leaves exactly one subscription; the plane list is replaced with an
        /// empty one.
        /// </summary>
        protected virtual void Initialize()
        {
            Scene.OnViewerDrawingScreenMatrixChanged -= ViewChanged;
            Scene.OnViewerDrawingScreenMatrixChanged += ViewChanged;
            OnVisibilityChanged -= VisibilityChanged;
            OnVisibilityChanged += VisibilityChanged;
            OnOpacityChanged -= OpacityChanged;
            OnOpacityChanged += OpacityChanged;
            _planes = new List<Plane>();
        }

        /// <summary>
        /// Empty hook for per-axis scale, called from RotationMoved; the double overload below only
        /// stores the uniform scale.
        /// </summary>
        protected virtual void SetScale(Vec3 scale)
        {
        }

        public virtual void SetScale(double scale)
        {
            _scale = scale;
        }

        public double GetScale()
        {
            return _scale;
        }

        /// <summary>
        /// Creates the label lazily when it is missing or already disposed, excluded from
        /// serialization and drawn in the overlay; assignments after Dispose are ignored.
        /// </summary>
        public string AngleDisplay
        {
            set
            {
                if (_disposed)
                {
                    return;
                }
                if (_labelAngle == null || _labelAngle.IsDisposedViewerObject)
                {

                    _labelAngle = new TextObject(Scene, "", 2);
                    _labelAngle.IsAddedToViewer = true;
                    _labelAngle.SerializationDisabled = true;
                    _labelAngle.ColorDiffuse = Config.ColorParams.GetColorDefinition("SmileDesign.HelperLine.Label").TypeColor;
                    _labelAngle.ColorSpecular = Config.ColorParams.GetColorDefinition("SmileDesign.HelperLine.Label").TypeColor;
                    _labelAngle.Visible = true;
                    _labelAngle.VerticalAlignment = 0.5;
                    _labelAngle.HorizontalAlignment = 0.5;
                    _labelAngle.DrawInOverlay = true;

                    _labelAngle.CastShadow = true;
                }
                _labelAngle.Text = value;
            }
        }

        public virtual string DisplayName => ConfigBase.Translation["SmileDesign.Helper"];

        protected virtual void Update()
        {
            if (_planes != null)
            {
                _planes.ForEach(plane => plane.Update());
            }
            if (_labelAngle != null)
            {
                // Places the label 15% of the way from the rotation marker toward the center; e.g.
                // a marker at (10,0,0) and center at the origin put it at (8.5,0,0).
                _labelAngle.Location = OrientationControlLocation() + (CenterControlLocation() - OrientationControlLocation()) * 0.15f;
            }
        }

        /// <summary>
        /// Children and subscriptions are released before the base; the finally block marks the
        /// helper disposed even if one child's Dispose throws, so a second call does nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            try
            {
                if (Scene != null)
                {
                    Scene.OnViewerDrawingScreenMatrixChanged -= ViewChanged;
                }
                if (_planes != null)
                {
                    foreach (Plane plane in _planes)
                    {
                        plane.Dispose();
                    }
                }
                if (_centerControl != null)
                {
                    _centerControl.Dispose();
                }
                if (_rotationControl != null)
                {
                    _rotationControl.Dispose();
                }
                if (_rotationControl2 != null)
                {
                    _rotationControl2.Dispose();
                }
                if (_labelAngle != null)
                {
                    _labelAngle.Dispose();
                }
                OnVisibilityChanged -= VisibilityChanged;
                OnOpacityChanged -= OpacityChanged;
                if (Viewer != null)
                {
                    Viewer.OnViewerFreeformMovement -= Viewer_OnViewerFreeformMovement;
                }
                base.Dispose(disposing);
            }
            finally
            {
                _disposed = true;
            }
        }

        public override bool FreeformingAllowed
        {
            get => base.FreeformingAllowed;
            // Removing before adding keeps at most one handler, which is attached only when
            // freeforming is turned on and a viewer exists.
            set
            {
                if (Viewer != null)
                {
                    Viewer.OnViewerFreeformMovement -= Viewer_OnViewerFreeformMovement;
                    if (value)
                    {
                        Viewer.OnViewerFreeformMovement += Viewer_OnViewerFreeformMovement;
                    }
                }

                base.FreeformingAllowed = value;
            }
        }
        /// <summary>
        /// Empty hooks for subclasses: Scale gets the per-axis factors, Rotate a world rotation and
        /// Translate the absolute new center.
        /// </summary>
        protected virtual void Scale(Vec3 scale)
        {
        }

        protected virtual void Rotate(Matrix4 rotate)
        {
        }

        protected virtual void Translate(Vec3 translate)
        {
        }

        [OnDeserialized()]
        protected void HelperDeserialized(StreamingContext context) //must add the planes again to the dental viewer when deserializing
        {

            // Non-serialized members such as markers, planes and callbacks come back null; when
            // the helper is live again, Initialize restores subscriptions and the plane list, and
            // it stays non-editable so no markers are built until Editable is set.
            if (Scene == null || IsDisposedViewerObjectIgnoreingViewerReference)
            {
                    _editable = false;
                
                
                return;
            }

            _editable = false;
            Initialize();
            SetEditable(false);
        }

        /// <summary>
        /// Refreshes only while editable, and only when the view direction or in-plane rotation
        /// differs from _viewOrientation or the camera is orthogonal.
        /// </summary>
        private void ViewChanged(Viewer viewer)
        {
            if (!Editable) return;
            if (ViewRotated || Missaligned || Scene.Camera.GetViewMode() == ViewerCamera.ViewMode.Orthogonal)
            {
                Update();
            }
        }

        /// <summary>
        /// Enabling builds the edit controls; disabling only hides them through UpdateVisibility
        /// and keeps them alive.
        /// </summary>
        protected virtual void SetEditable(bool editable)
        {
            _editable = editable;
            if (editable)
            {
                InitializeEditControls();
            }
            UpdateVisibility();
        }

        public bool Editable
        {
            get => _editable;
            set => SetEditable(value);
        }

        public bool OrientationLocked
        {
            get => _orientationLocked;
            set
            {
                _orientationLocked = value;
                UpdateVisibility();
            }
        }

        public Matrix4 Orientation
        {
            get => _orientation;
            // The assigned value goes through SyncOrientation, so it is composed onto the current
            // orientation as a relative rotation and is ignored while locked.
            set => SyncOrientation(null, value);
        }

        public Matrix4 ViewOrientation
        {
            get => _viewOrientation;
            // Planes get the new view frame, but markers and _orientation are not moved here.
            set
            {
                _viewOrientation = value;
                foreach (Plane plane in _planes)
                {
                    plane.ViewOrientation = value;
                }
            }
        }

        public ViewerObject Highlight
        {
            get => _highlight;
            set
            {
                _highlight = value;
                Update();
            }
        }

        /// <summary>
        /// Markers and label need both visibility and edit mode; rotational markers stay visible
        /// while locked only if CanScale allows it; planes follow visibility alone.
        /// </summary>
        protected virtual void UpdateVisibility()
        {
            if (_centerControl != null)
            {
                _centerControl.Visible = _visible && _editable;
            }
            if (_rotationControl != null)
            {
                _rotationControl.Visible = _visible && _editable && (!_orientationLocked || CanScale(_rotationControl));
            }
            if (_rotationControl2 != null)
            {
                _rotationControl2.Visible = _visible && _editable && (!_orientationLocked || CanScale(_rotationControl2));
            }
            if (_labelAngle != null)
            {
                _labelAngle.Visible = _visible && _editable;
            }
            _planes.ForEach(plane => plane.Visible = _visible);

        }

        protected virtual bool CanScale(Marker marker = null)
        {
            return true;
        }

        /// <summary>
        /// Mirrors the helper's own visibility into _visible before recomputing its children.
        /// </summary>
        protected virtual void VisibilityChanged(ViewerObject obj)
        {
            _visible = obj.Visible;
            UpdateVisibility();
        }

        /// <summary>
        /// Copies the helper's opacity to markers and planes; the angle label is not included.
        /// </summary>
        protected virtual void OpacityChanged(ViewerObject obj)
        {
            var opacity = obj.Opacity;
            if (_centerControl != null)
            {
                _centerControl.Opacity = opacity;
            }
            if (_rotationControl != null)
            {
                _rotationControl.Opacity = opacity;
            }
            if (_rotationControl2 != null)
            {
                _rotationControl2.Opacity = opacity;
            }
            _planes.ForEach(plane => plane.Opacity = opacity);
        }

        protected virtual ColorHSL Color => default(ColorHSL);

        /// <summary>
        /// The subclass Color with luminosity set to 0.8.
        /// </summary>
        protected ColorHSL ColorLight_
        {
            get
            {
                var color_ = Color;
                color_.Luminosity = 0.8;
                return color_;
            }
        }

        /// <summary>
        /// Hovering a marker highlights it together with every plane.
        /// </summary>
        protected virtual void Hover(Marker marker, bool onOff)
        {
            marker.Highlight = onOff;
            _planes.ForEach(plane => plane.Highlight = onOff);
        }

        public virtual void InitializeEditControls(Marker.MarkerDeleted markerDelete = null)
        {
            // The center marker gets a delete callback only when the helper itself has one; it is
            // created once and later just re-enabled for freeforming.
            Marker.MarkerDeleted markerDeleted = null;
            if (_helperDeleted != null)
            {
                markerDeleted = MarkerDelete;
            }
            if (_centerControl == null)
            {
                _centerControl = new SphereMarker(Scene, CenterControlLocation(), (System.Drawing.Color)Color, CenterMoved, markerDeleted, Hover, null);
            }
            else
            {
                _centerControl.ReEnableFreeforming();
            }

            // Assigning the property re-wires delete callbacks on all markers that now exist.
            DeleteHelper = _helperDeleted;

            Update();
        }

        public virtual void AdaptViewOrientation()
        {
            // moveM maps the stored view frame to the current one and is applied on the left of
            // _orientation, so the helper turns with the camera; an unchanged view gives identity
            // and nothing moves.
            var currentOri = ViewOrientationFromScene();

            var backupO = _viewOrientation.Inverse();

            var moveM = currentOri * backupO;

            _viewOrientation = currentOri;

            _orientation = moveM * _orientation;

            if (_rotationControl != null)
            {
                _rotationControl.Location = OrientationControlLocation();
            }
            if (_rotationControl2 != null)
            {
                _rotationControl2.Location = OrientationControl2Location();
            }
            foreach (Plane plane in _planes)
            {
                plane.ViewOrientation = _viewOrientation;
                plane.SetOrientation(_orientation);
            }
            Rotate(ViewRotationFromOrientation());
            Update();
        }

        /// <summary>
        /// Disposes and clears all three markers so the next InitializeEditControls builds fresh
        /// ones; planes and label are kept.
        /// </summary>
        public virtual void ResetEditControls()
        {
            if (_centerControl != null)
            {
                _centerControl.Dispose();
                _centerControl = null;
            }
            if (_rotationControl != null)
            {
                _rotationControl.Dispose();
                _rotationControl = null;
            }
            if (_rotationControl2 != null)
            {
                _rotationControl2.Dispose();
                _rotationControl2 = null;
            }
        }

        public override void ApplyTransformationToToothPartAxes(Matrix4 mat)
        {
            // NaN, infinite, zero and identity matrices are ignored.
            if (mat.isNaN_Or_Infinity || mat.isZero || mat.isIdentity)
            {
                return;
            }

            if (_planes != null)
            {
                foreach (Plane plane in _planes)
                {
                    plane.TransformWithWorld(mat);
                }

            }

            // The center is moved as a point and the view frame by the inverse of the direction
            // part, leaving _orientation, which is relative to that frame, unchanged; markers are
            // then rebuilt at the new positions only while editable.
            _center = mat * _center;
            _viewOrientation = mat.GetDirMatrix().Inverse() * _viewOrientation;

            ResetEditControls();

            if (Editable)
            {
                InitializeEditControls();
            }


        }

        private void Viewer_OnViewerFreeformMovement(ViewerObject vobj, Matrix4 relativeMatrix, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
        {
            // Acts only on freeform moves of this helper and only while freeforming is allowed.
            if (FreeformingAllowed && vobj == this)
            {
                ApplyTransformationToToothPartAxes(relativeMatrix);
            }
        }

        public bool Missaligned
        {
            get
            {
                // Compares the scene's view direction (third column) with the stored frame; a
                // difference vector longer than 0.001 counts as misaligned.
                Matrix4 currentOri = Scene.ViewMatrix;
                currentOri = currentOri.GetRotationMatrix3();
                var angle = currentOri.GetColumn3(2) - _viewOrientation.GetColumn3(2);
                return angle.Length > 0.001;
            }
        }

        public bool ViewRotated
        {
            get
            {
                // Same test on the first column, detecting a rotation of the view within the
                // screen plane.
                Matrix4 currentOri = Scene.ViewMatrix;
                currentOri = currentOri.GetRotationMatrix3();
                var angle = currentOri.GetColumn3(0) - _viewOrientation.GetColumn3(0);
                return angle.Length > 0.001;
            }
        }

        public Matrix4 GetViewMatrix()
        {
            // Inverse of the helper's placement: orientation, then the inverse view frame, then
            // translation to the center.
            return (_orientation * _viewOrientation.Inverse() * Matrix4.Translation(Center)).Inverse();
        }

        public override bool IgnoreWhenEstimatingScanOrReconstructionSceneSize => true;


        public override bool? InvisibleAutoHideObstructionStatus
        {
            get => base.InvisibleAutoHideObstructionStatus;
            // Passes the status on to every marker, plane and label returned by
            // AllMyHelperViewerObjects.
            set { base.InvisibleAutoHideObstructionStatus = value; foreach (ViewerObject o in AllMyHelperViewerObjects) { o.InvisibleAutoHideObstructionStatus = value; } }
        }

    }
}
