/*
 * A base class for smile-design helper overlays. It keeps a center, an in-view orientation, the
 * current view orientation and a scale, and draws them as planes, a center sphere marker, up to
 * two rotational markers and an angle label. Marker drags enter through CenterMoved and
 * RotationMoved. These update the stored state, reposition the other controls, call the Scale,
 * Rotate and Translate hooks that derived classes override, pass the orientation change to other
 * helpers through the sync delegate, and end in Update. Scene view changes, deserialization and
 * tooth-part transforms each rebuild or refresh the same state, and Initialize must run before any
 * method that touches _planes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DentalBaseDotNet;
using DentalConfig;
using Config;
using System.Runtime.Serialization;

namespace EvreNor.SmileDesign.Helpers
{
    /// <summary>
    /// Serializable, but marker, plane, delegate and editable state are marked NonSerialized, so
    /// HelperDeserialized rebuilds them after loading.
    /// </summary>
    [Serializable()]
    public abstract class Helper : ToothPart, IAllMyHelperViewerObjects
    {
        /// <summary>
        /// Created empty by Initialize, so it is not null once construction or deserialization has
        /// finished. Most members call ForEach on it without a null check.
        /// </summary>
        [NonSerialized()]
        protected List<Plane> _planes = null;
        [NonSerialized()]
        protected Marker _centerControl = null;
        /// <summary>
        /// Created lazily by the AngleDisplay setter and repositioned by Update.
        /// </summary>
        protected TextObject _labelAngle = null;
        [NonSerialized()]
        protected RotationalMarker _rotationControl = null;
        [NonSerialized()]
        protected RotationalMarker _rotationControl2 = null;
        /// <summary>
        /// Rest offset of the first rotational marker from the center, before it is rotated by
        /// _orientation, scaled by _scale and mapped out of view space; see
        /// OrientationControlLocation.
        /// </summary>
        protected Vec3 _rotationControlDirection;
        protected Vec3 _rotationControl2Direction;
        /// <summary>
        /// When set, dragging the second rotational marker rescales the helper but leaves
        /// _orientation unchanged and snaps the marker back to its derived location.
        /// </summary>
        protected bool _rotationControl2ScaleOnly = false;
        /// <summary>
        /// When set, dragging the first rotational marker rotates the helper without calling the
        /// scale hooks.
        /// </summary>
        protected bool _rotationControlRotationOnly = false;
        /// <summary>
        /// Subtracted from both the dragged distance and the rest length when a scale factor is
        /// computed, so scaling is measured from this offset rather than from the center.
        /// </summary>
        protected double _rotationControlDifference = 0;
        protected double _rotationControl2Difference = 0;
        [NonSerialized()]
        protected ViewerObject _highlight = null;
        [NonSerialized()]
        protected SyncOrientationMethod _sync;
        protected Vec3 _center;
        /// <summary>
        /// Rotation within the view plane. RotationMoved replaces it with a rotation about Z, while
        /// SyncOrientation and AdaptViewOrientation compose changes onto it.
        /// </summary>
        protected Matrix4 _orientation;
        /// <summary>
        /// Maps world offsets into view space. GetViewOrientation returns it, and its inverse maps
        /// view-space marker offsets back to world space.
        /// </summary>
        protected Matrix4 _viewOrientation;
        [NonSerialized()]
        protected bool _editable;
        /// <summary>
        /// When set, SyncOrientation ignores incoming changes and rotational drags snap the markers
        /// back instead of rotating.
        /// </summary>
        protected bool _orientationLocked;
        [NonSerialized()]
        protected HelperDeleted _helperDeleted = null;
        private bool _disposed = false;

        /// <summary>
        /// Gathers every viewer object owned by the helper, taking each marker's own sub-objects
        /// rather than the marker alone. The InvisibleAutoHideObstructionStatus setter relies on
        /// this to reach all parts.
        /// </summary>
        public virtual List<ViewerObject> AllMyHelperViewerObjects
        {
            get
            {
                List<ViewerObject> viewerObjects = new List<ViewerObject>();
                if (_rotationControl != null)
                {
                    viewerObjects.AddRange(_rotationControl.AllMyHelperViewerObjects);
                }
                if (_rotationControl2 != null)
                {
                    viewerObjects.AddRange(_rotationControl2.AllMyHelperViewerObjects);
                }
                if (_centerControl != null)
                {
                    viewerObjects.AddRange(_centerControl.AllMyHelperViewerObjects);
                }
                if (_labelAngle != null)
                {
                    viewerObjects.Add(_labelAngle);
                }
                if ((_planes != null) && (_planes.Count > 0))
                {
                    foreach (Plane plane in _planes)
                    {
                        viewerObjects.AddRange(plane.AllMyHelperViewerObjects);
                    }
                }
                return viewerObjects;
            }
        }

        public Vec3 Center
        {
            get
            {
                return _center;
            }
            // Moves both rotational markers' rotation centers and every plane origin to the new
            // center before Update, so the controls pivot around the same point the helper is
            // drawn at.
            set
            {
                _center = value;
                if (_rotationControl != null) _rotationControl.RotationCenter = _center;
                if (_rotationControl2 != null) _rotationControl2.RotationCenter = _center;
                _planes.ForEach(plane => plane.SetOrigin(_center));
                Update();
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
            // Does nothing without a first rotational marker. Otherwise it moves the marker and
            // replays the move as a drag, using the translation from the old to the new location,
            // so scale and angle are recomputed exactly as for a mouse drag.
            set
            {
                if (_rotationControl == null) return;
                Vec3 translation = value - _rotationControl.Location;
                _rotationControl.Location = value;
                RotationMoved(Matrix4.Translation(translation));
                Update();
            }
        }

        /// <summary>
        /// Pushes the depth offset to every plane as well as the helper itself, so the planes
        /// render at the same depth bias.
        /// </summary>
        public override double RenderDepthOffsetInWorldUnits
        {
            set
            {
                if (_planes != null) _planes.ForEach(x => x.RenderDepthOffsetInWorldUnits = value);
                base.RenderDepthOffsetInWorldUnits = value;
            }
        }

        /// <summary>
        /// The helper color with luminosity raised to 0.8.
        /// </summary>
        protected ColorHSL ColorLight_
        {
            get
            {
                ColorHSL color = Color;
                color.Luminosity = 0.8;
                return color;
            }
        }

        /// <summary>
        /// Hook for derived helpers. Returning true keeps a rotational marker visible even while
        /// the orientation is locked, since it can still be used to scale.
        /// </summary>
        protected virtual bool CanScale(Marker marker = null) => true;

        /// <summary>
        /// Recomputes visibility from _visible, _editable and _orientationLocked. Controls and the
        /// label need both visible and editable, while planes follow _visible alone, so a
        /// non-editable helper still shows its planes.
        /// </summary>
        protected virtual void UpdateVisibility()
        {
            if (_centerControl != null)
            {
                _centerControl.Visible = _visible && _editable;
            }
            if (_rotationControl != null)
            {
                // A locked orientation hides the marker only when CanScale reports false for it;
                // the base CanScale always returns true.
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
            _planes.ForEach(plane => {
                plane.Visible = _visible;
            });
        }

        /// <summary>
        /// Handler for this object's own visibility event. It copies the new state into _visible
        /// and cascades it to the children.
        /// </summary>
        protected virtual void VisibilityChanged(ViewerObject obj)
        {
            _visible = obj.Visible;
            UpdateVisibility();
        }

        /// <summary>
        /// Highlights the hovered marker together with all planes, so the whole helper lights up
        /// while any marker is hovered.
        /// </summary>
        protected virtual void Hover(Marker marker, bool onOff)
        {
            marker.Highlight = onOff;
            _planes.ForEach(plane => {
                plane.Highlight = onOff;
            });
        }

        /// <summary>
        /// Copies the helper's opacity onto each marker and plane. The angle label is left as it
        /// is.
        /// </summary>
        protected virtual void OpacityChanged(ViewerObject obj)
        {
            double opacity = obj.Opacity;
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
            _planes.ForEach(plane =>
            {
                plane.Opacity = opacity;
            });
        }

        /// <summary>
        /// Creates the center sphere marker at CenterControlLocation if it is missing; otherwise it
        /// re-enables free dragging on the existing marker. The base version creates no rotational
        /// markers. The markerDelete argument is not used here.
        /// </summary>
        public virtual void InitializeEditControls(Marker.MarkerDeleted markerDelete = null)
        {
            Marker.MarkerDeleted markerDeleted = null;
            if (_helperDeleted != null)
            {
                // The delete callback is wired only when a helper-deleted handler exists, so
                // markers of a helper without one are created without a delete callback.
                markerDeleted = new Marker.MarkerDeleted(MarkerDelete);
            }
            if (_centerControl == null)
            {
                _centerControl = new SphereMarker(Scene, CenterControlLocation(), (System.Drawing.Color)Color,
                    new Marker.MarkerMoved(CenterMoved),
                    markerDeleted,
                    new Marker.MarkerHover(Hover),
                    null);
            }
            else
            {
                _centerControl.ReEnableFreeforming();
            }
            // Re-applies the current delete handler through the DeleteHelper setter, which rebinds
            // MarkerDelete on every existing marker.
            DeleteHelper = _helperDeleted;
            Update();
        }

        /// <summary>
        /// Setting editable to true creates or re-enables the edit controls before visibility is
        /// recomputed, so the new markers get correct visibility at once. Setting it to false only
        /// hides them.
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
            get { return _editable; }
            set
            {
                SetEditable(value);
            }
        }

        public bool OrientationLocked
        {
            get
            {
                return _orientationLocked;
            }
            set
            {
                _orientationLocked = value;
                UpdateVisibility();
            }
        }

        public Matrix4 Orientation
        {
            get { return _orientation; }
            // Setting the orientation composes the value as a relative change through
            // SyncOrientation, with no origin. A locked helper therefore ignores the assignment.
            set { SyncOrientation(null, value); }
        }

        public Matrix4 ViewOrientation
        {
            get { return _viewOrientation; }
            set
            {
                _viewOrientation = value;
                // Stores the view orientation and forwards it to every plane, without moving any
                // marker.
                foreach (Plane plane in _planes)
                {
                    plane.ViewOrientation = value;
                }
            }
        }

        public ViewerObject Highlight
        {
            get { return _highlight; }
            set
            {
                _highlight = value;
                Update();
            }
        }

        protected virtual ColorHSL Color { get { return new ColorHSL(); } }
        public virtual string DisplayName { get { return DentalConfig.ConfigBase.Translation["SmileDesign.Helper"]; } }

        public Vec3 RotationControlDirection
        {
            get { return _rotationControlDirection; }
            set { _rotationControlDirection = value; }
        }

        public Vec3 RotationControl2Direction
        {
            get { return _rotationControl2Direction; }
            set { _rotationControl2Direction = value; }
        }

        /// <summary>
        /// Length factor applied to _rotationControlDirection when the first rotational marker is
        /// placed; set through SetScale(double) during drags.
        /// </summary>
        protected double _scale = 1;
        protected bool _visible = true;

        public double GetScale()
        {
            return _scale;
        }

        /// <summary>
        /// The rotation control arguments are offsets in view space that become the rest directions
        /// of the two rotational markers, not positions.
        /// </summary>
        public Helper(Scene scene, Vec3 center, Matrix4 orientation, Vec3 rotationScalingControl, Vec3 rotationScaling2Control,
            Matrix4 viewOrientation, HelperDeleted helperDeleted = null, SyncOrientationMethod sync = null) : base(scene)
        {
            // DisplayName is virtual, so an override in a derived helper supplies this name.
            NameOverrideForDisplay = DisplayName;

            // creation of the helper
            // Initialize parameters
            _viewOrientation = viewOrientation;

            _center = center;
            _orientation = orientation;
            _rotationControlDirection = rotationScalingControl;
            _rotationControl2Direction = rotationScaling2Control;
            // Initialize must run before the delete handler and sync method are stored, and before
            // FinishToothPartConstructor, so that the event subscriptions and the empty plane list
            // exist first.
            Initialize();
            _helperDeleted = helperDeleted;
            SetSyncOrientationMethod(sync);
            FinishToothPartConstructor(ToothPartType.SmileDesignHelper, false);
        }

        public virtual HelperDeleted DeleteHelper
        {
            set
            {
                _helperDeleted = value;
                if (_centerControl != null)
                {
                    _centerControl.SetMarkerDeleted(new Marker.MarkerDeleted(MarkerDelete));
                }
                if (_rotationControl != null)
                {
                    _rotationControl.SetMarkerDeleted(new Marker.MarkerDeleted(MarkerDelete));
                }
                if (_rotationControl2 != null)
                {
                    _rotationControl2.SetMarkerDeleted(new Marker.MarkerDeleted(MarkerDelete));
                }
            }
        }

        public void SetSyncOrientationMethod(SyncOrientationMethod sync = null)
        {
            _sync = sync;
        }

        /// <summary>
        /// Rotation-only part of the scene's current view matrix.
        /// </summary>
        protected Matrix4 ViewOrientationFromScene()
        {
            return Scene.ViewMatrix.GetRotationMatrix3();
        }

        /// <summary>
        /// Turns the in-view angle of the orientation's first row into a rotation about the axis
        /// given by the third row of the inverse view orientation. For example, a first row of
        /// (0,1,0) gives atan2(1,0) = 90 degrees about that axis.
        /// </summary>
        protected Matrix4 ViewRotationFromOrientation()
        {
            Vec3 orientationX = _orientation.GetRow3(0);
            double angle = Math.Atan2(orientationX.y, orientationX.x);
            Matrix4 rotation = Matrix4.Rotation(_viewOrientation.Inverse().GetRow3(2), angle);
            return rotation;
        }

        public virtual void SyncOrientation(Helper origin, Matrix4 orientationRelative)
        {
            // A locked helper ignores orientation changes from other helpers and from the
            // Orientation setter.
            if (_orientationLocked)
            {
                return;
            }

            // The helper that raised a sync has already applied its own rotation, so applying it
            // again would double it.
            if (this == origin)
            {
                return;
            }

            // Composes the relative change onto the current orientation, then re-derives the
            // marker locations, the planes and the Rotate hook from the result.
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

        public delegate void HelperDeleted(Helper helper);
        public delegate void Scaling(Vec3 scaling);
        public delegate void Translation(Vec3 translation);
        public delegate void Rotation(Matrix4 rotation);
        public delegate void SyncOrientationMethod(Helper helper, Matrix4 _orientation);

        /// <summary>
        /// Moves the rotational markers by the same relative matrix as the center marker so that
        /// their offsets from the center are kept. It then derives the center translation by
        /// applying the matrix to the old center.
        /// </summary>
        public virtual void CenterMoved(Marker marker, Matrix4 relativeMovement)
        {
            // In non-editable mode the marker's own move is applied to its inverse matrix, and
            // nothing else is updated.
            if (!_editable)
            {
                _centerControl.MatrixFromWorld *= relativeMovement;
                return;
            }
            _rotationControl.MatrixToWorld *= relativeMovement;
            if (_rotationControl2 != null)
            {
                _rotationControl2.MatrixToWorld *= relativeMovement;
            }
            // For example, a pure translation by (2,0,0) with the center at (1,1,0) gives (3,1,0)
            // - (1,1,0) = (2,0,0).
            Vec3 translation = relativeMovement * _center - _center;
            _planes.ForEach(plane => plane.SetOrigin(_center));
            Center = _center + translation;
            // Runs after the Center setter has stored the new center, so the hook receives the
            // absolute new center, not the translation.
            Translate(_center);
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
        /// Handles a drag of either rotational marker. The marker's offset from the center gives a
        /// uniform scale and an angle, and each marker's position projected onto the orientation
        /// axes gives per-axis scale factors. The orientation is then either replaced, or the
        /// marker is snapped back, the other marker is repositioned, and the change is sent to the
        /// sync delegate.
        /// </summary>
        public virtual void RotationMoved(Marker marker, Matrix4 relativeMovement)
        {
            if (!_editable)
            {
                marker.MatrixFromWorld *= relativeMovement;
                return;
            }
            // Offset in world space. It is mapped into view space on the next line so the angle
            // follows the pointer regardless of view direction.
            Vec3 infoRotationControlRelative = marker.Location - _center;

            // to orient the rotational ball directly to the mouse pointer (view direction independent)
            Vec3 rotationControlRelativeToView = GetViewOrientation() * infoRotationControlRelative;

            // Rest direction and offset belonging to the dragged marker, so the angle and scale
            // refer to that marker's own rest pose.
            Vec3 rotationControlDirection = (marker == _rotationControl) ? _rotationControlDirection : _rotationControl2Direction;
            double rotationControlDifference = (marker == _rotationControl) ? _rotationControlDifference : _rotationControl2Difference;

            Matrix4 orientation0 = _orientation;
            Vec3 nScale = new Vec3(1, 1, 1); // nScale indicates if we are using the rotational marker for scaling or just rotation

            // The per-axis factors use both markers' current locations, whichever marker is being
            // dragged: the first marker scales x and the second scales y. Axes whose rest
            // component is 0 keep a factor of 1.
            if (_rotationControl != null)
            {
                if (_rotationControlDirection.x != 0)
                {
                    // The marker offset is brought into the helper's unrotated frame before
                    // dividing. For example, with a rest x of 10, an offset of 2 and a marker at x
                    // = 6, the factor is (6-2)/(10-2) = 0.5; a marker at x = 1 gives a negative
                    // value, which is clamped to 0.1.
                    Vec3 controlLocation = _orientation.Inverse() * (GetViewOrientation() * (_rotationControl.Location - _center));
                    // calculate scaling in x
                    nScale.x = Math.Max((controlLocation.x - _rotationControlDifference) / (_rotationControlDirection.x - _rotationControlDifference), 0.1);
                }
            }

            if (_rotationControl2 != null)
            {
                if (_rotationControl2Direction.y != 0)
                {
                    Vec3 control2Location = _orientation.Inverse() * (GetViewOrientation() * (_rotationControl2.Location - _center));
                    // calculate scaling in y
                    nScale.y = Math.Max((control2Location.y - _rotationControl2Difference) / (_rotationControl2Direction.y - _rotationControl2Difference), 0.1);
                }
            }

            // Uniform scale numerator: the dragged distance minus the absolute offset.
            double scale = infoRotationControlRelative.Length - Math.Abs(rotationControlDifference);
            // Drags that bring the marker within 0.1 of the offset are dropped completely, with no
            // rotation or scaling, which keeps the scale from collapsing to zero or going
            // negative.
            if (scale < 0.1) { return; }

            // The angle is the marker's current view-space angle minus its rest angle. For
            // example, a rest direction of (1,0,0) and a marker at view offset (0,2,0) give 90
            // degrees - 0 = 90 degrees, and with an offset of 0 the uniform scale is 2/1 = 2.
            double angle = Math.Atan2(rotationControlRelativeToView.y, rotationControlRelativeToView.x) -
                Math.Atan2(rotationControlDirection.y, rotationControlDirection.x);

            // Scaling is skipped only when the first marker is dragged while
            // _rotationControlRotationOnly is set.
            if ((marker != _rotationControl) || (!_rotationControlRotationOnly))
            {
                // Stores the uniform factor in _scale before the per-axis hooks run, so the marker
                // locations derived afterwards already use the new scale.
                SetScale(scale / (rotationControlDirection.Length - Math.Abs(rotationControlDifference)));
                SetScale(nScale);
                Scale(nScale);
            }

            // When rotation is not allowed, the dragged marker is put back on its derived
            // location, so it can change the scale but not the angle.
            if (_orientationLocked || (_rotationControl2ScaleOnly && ((marker == _rotationControl2))))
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
                // The orientation is replaced by an absolute rotation about Z, not composed,
                // because the angle is already measured from the rest direction.
                _orientation = Matrix4.Rotation(new Vec3(0, 0, 1), angle);
                foreach (Plane plane in _planes)
                {
                    plane.ViewOrientation = _viewOrientation;
                    plane.SetOrientation(_orientation);
                }
                // Rotates derived geometry about the same axis as ViewRotationFromOrientation, so
                // the hook sees the same angle that SyncOrientation and AdaptViewOrientation would
                // produce.
                Rotate(Matrix4.Rotation(_viewOrientation.Inverse().GetRow3(2), angle));
            }

            // The marker that was not dragged is moved to the location derived from the new
            // orientation and scale, so both markers stay consistent.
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
                // Passes only the change since the drag began, orientation0 inverse times the new
                // orientation, which receivers compose onto their own orientation in
                // SyncOrientation.
                _sync(this, orientation0.Inverse() * _orientation);
            }

            Update();
        }

        public Matrix4 GetViewOrientation()
        {
            return _viewOrientation;
        }

        /// <summary>
        /// Rotates the rest direction by the orientation, multiplies it by the scale and maps it
        /// from view space to world space around the center.
        /// </summary>
        public virtual Vec3 OrientationControlLocation()
        {
            Vec3 relativeRoller = _orientation * _rotationControlDirection * _scale;
            return _center + GetViewOrientation().Inverse() * relativeRoller;
        }

        public virtual Vec3 CurrentOrientationControlLocation()
        {
            // Without a first rotational marker this falls back to the unit X axis rather than a
            // world position.
            return _rotationControl != null ? _rotationControl.Location : Vec3.AxisX;
        }

        /// <summary>
        /// The base helper has no second control, so it returns the origin; derived helpers with a
        /// second marker override this.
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
        /// Target of every marker's delete callback. The helper reports itself to the owner, and
        /// nothing happens if no handler is set.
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
        /// After loading, the event subscriptions and plane list are rebuilt and the helper is
        /// forced into non-editable mode, so no markers are created until Editable is set again.
        /// </summary>
        [OnDeserialized]
        protected void HelperDeserialized(StreamingContext context)
        {
            _editable = false;
            Initialize();
            SetEditable(false);
        }

        /// <summary>
        /// Each handler is removed before it is added. Removing a delegate equal to the registered
        /// one unsubscribes it, so calling this from both the constructor and deserialization
        /// leaves one subscription of each.
        /// </summary>
        protected virtual void Initialize()
        {
            Scene.OnViewerDrawingViewChanged -= new OnViewerDrawingViewChangedEvent(ViewChanged);
            Scene.OnViewerDrawingViewChanged += new OnViewerDrawingViewChangedEvent(ViewChanged);

            OnVisibilityChanged -= new OnVisibilityChangedEvent(VisibilityChanged);
            OnVisibilityChanged += new OnVisibilityChangedEvent(VisibilityChanged);
            OnOpacityChanged -= new OnOpacityChangedEventHandler(OpacityChanged);
            OnOpacityChanged += new OnOpacityChangedEventHandler(OpacityChanged);
            // Replaces the plane list with an empty one, discarding any planes the list held
            // before.
            _planes = new List<Plane>();
        }

        // Update view orientation when view changed
        private void ViewChanged(Viewer viewer)
        {
            // Non-editable helpers ignore view changes.
            if (!Editable)
            {
                return;
            }
            // Refreshes when the view's first or third rotation column has moved away from the
            // stored view orientation. The stored orientation is left unchanged here;
            // AdaptViewOrientation is what adopts the new view.
            if (ViewRotated)
            {
                Update();
            }
            else if (Missaligned)
            {
                Update();
            }
        }

        public bool Missaligned
        {
            get
            {
                Matrix4 viewMatrix = Scene.ViewMatrix;
                viewMatrix = viewMatrix.GetRotationMatrix3();
                // Compares the third columns of the current view rotation and the stored view
                // orientation, with a tolerance of 0.001 on the length of their difference.
                Vec3 dif = viewMatrix.GetColumn3(2) - _viewOrientation.GetColumn3(2);
                return dif.Length > 0.001;
            }
        }

        /// <summary>
        /// Same test as Missaligned, applied to the first column.
        /// </summary>
        public bool ViewRotated
        {
            get
            {
                Matrix4 viewMatrix = Scene.ViewMatrix;
                viewMatrix = viewMatrix.GetRotationMatrix3();
                Vec3 dif = viewMatrix.GetColumn3(0) - _viewOrientation.GetColumn3(0);
                return dif.Length > 0.001;
            }
        }

        public virtual void AdaptViewOrientation()
        {
            Matrix4 viewOrientation = ViewOrientationFromScene();
            Matrix4 viewOrientationInverse = _viewOrientation.Inverse();
            // Delta that maps the old view orientation to the new one. Pre-multiplying the
            // orientation by it carries the helper's in-view rotation into the new view before
            // markers, planes and the Rotate hook are re-derived.
            Matrix4 delta = viewOrientation * viewOrientationInverse;
            _viewOrientation = viewOrientation;
            _orientation = delta * _orientation;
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
        /// Disposes and clears the three markers. The angle label and the planes are kept.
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
            // Empty transforms and transforms that are NaN, infinite or the identity are ignored,
            // so the helper moves only for real rigid transforms.
            if (mat.isNaN_Or_Infinity || mat.isZero || mat.isIdentity)
            {
                // helper line movement only for non-identity
                // helper line movement only for rigid bodies, not for other stuff
                return;
            }

            if (_planes != null)
            {
                foreach (Plane plane in _planes)
                {
                    plane.TransformWithWorld(mat);
                }
            }
            _center = mat * _center;
            // The direction part of the transform is inverted and pre-multiplied, so the
            // world-to-view mapping follows the moved geometry. The orientation itself is left
            // unchanged.
            _viewOrientation = mat.GetDirMatrix().Inverse() * _viewOrientation;

            // The markers are rebuilt rather than moved, and they are rebuilt only while the
            // helper is editable.
            ResetEditControls();
            if (Editable)
            {
                InitializeEditControls();
            }
        }

        public override bool IgnoreWhenEstimatingScanOrReconstructionSceneSize { get { return true; } }

        /// <summary>
        /// Propagates the status to every viewer object the helper owns.
        /// </summary>
        public override bool? InvisibleAutoHideObstructionStatus
        {
            get { return base.InvisibleAutoHideObstructionStatus; }
            set
            {
                base.InvisibleAutoHideObstructionStatus = value;
                foreach (ViewerObject obj in AllMyHelperViewerObjects)
                {
                    obj.InvisibleAutoHideObstructionStatus = value;
                }
            }
        }

        /// <summary>
        /// Hooks for derived helpers. The base versions do nothing, except SetScale(double), which
        /// stores the uniform scale used for marker placement.
        /// </summary>
        protected virtual void Scale(Vec3 scale) { }
        protected virtual void Rotate(Matrix4 rotate) { }
        protected virtual void Translate(Vec3 translate) { }
        protected virtual void SetScale(Vec3 scale) { }
        public virtual void SetScale(double scale) { _scale = scale; }

        /// <summary>
        /// Setting this after disposal is ignored. Otherwise a missing or disposed label is
        /// recreated as an overlay text before its text is set.
        /// </summary>
        public string AngleDisplay
        {
            set
            {
                if (_disposed) return;
                if ((_labelAngle == null) || _labelAngle.IsDisposedViewerObject)
                {
                    _labelAngle = new TextObject(Scene, "", 2.0);
                    _labelAngle.IsAddedToViewer = true;
                    _labelAngle.SerializationDisabled = true;
                    _labelAngle.ColorDiffuse = ColorParams.GetColorDefinition("SmileDesign.HelperLine.Label").TypeColor;
                    _labelAngle.ColorSpecular = ColorParams.GetColorDefinition("SmileDesign.HelperLine.Label").TypeColor;
                    _labelAngle.Visible = true;
                    _labelAngle.VerticalAlignment = 0.5;
                    _labelAngle.HorizontalAlignment = 0.5;
                    _labelAngle.DrawInOverlay = true;
                    _labelAngle.CastShadow = true;
                }
                _labelAngle.Text = value;
            }
        }

        /// <summary>
        /// Refreshes every plane, then places the label 15 percent of the way from the first
        /// rotational marker's derived location toward the center control. For example, a marker at
        /// (10,0,0) and a center at (0,0,0) give (8.5,0,0).
        /// </summary>
        protected virtual void Update()
        {
            _planes.ForEach(plane => plane.Update());

            if (_labelAngle != null)
            {
                _labelAngle.Location = OrientationControlLocation() + (CenterControlLocation() - OrientationControlLocation()) * 0.15f;
            }
        }

        /// <summary>
        /// Unsubscribes the view handler, disposes the planes, markers and label, and removes the
        /// event handlers. The finally block sets the flag even if a step throws, so a second call
        /// returns at once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            try
            {
                // Unregister own stuff
                if (Scene != null)
                    Scene.OnViewerDrawingViewChanged -= new OnViewerDrawingViewChangedEvent(ViewChanged);


                // Dispose own children
                if (_planes != null)
                {
                    foreach (var plane in _planes)
                    {
                        plane.Dispose();
                    }
                }
                if (_centerControl != null) _centerControl.Dispose();
                if (_rotationControl != null) _rotationControl.Dispose();
                if (_rotationControl2 != null) _rotationControl2.Dispose();
                if (_labelAngle != null) _labelAngle. Dispose();

                // Unregister from whatever you are registered
                OnVisibilityChanged -= new OnVisibilityChangedEvent(VisibilityChanged);
                OnOpacityChanged -= new OnOpacityChangedEventHandler(OpacityChanged);

                base.Dispose(disposing);
            }
            finally
            {
                _disposed = true;
            }
        }
    }
}
