using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DentalBaseDotNet;

namespace EvreNor.SmileDesign.Helpers
{
    /// <summary>
    /// Abstract Class for a marker.
    /// </summary>
    public abstract class Marker : IDisposable, IAllMyHelperViewerObjects
    {
        /// <summary>
        /// A marker deleting event should not do much more than free up resources of its child objects.
        /// Reacting with parent objects (coming into existence after the marker) or removing the current marker object from parent objects is discouraged, because the parent knows about this marker and will take care of freeing this - otherwise constcutor/destructor calls might mismatch
        /// </summary>
        /// <param name="marker"></param>
        public delegate void MarkerDeleted(Marker marker);
        /// <summary>
        /// this callback can be set fro derrived classes to configure the point after movement
        /// </summary>
        /// <param name="marker"></param>
        public delegate void MarkerMoved(Marker marker, Matrix4 movement);
        /// <summary>
        /// this callback can be set fro derrived classes to configure the point if hovered
        /// </summary>
        /// <param name="marker"></param>
        public delegate void MarkerHover(Marker marker, bool onOff);
        /// <summary>
        /// this callback can be set fro derrived classes to react if the mouse button is released on the point
        /// </summary>
        /// <param name="marker"></param>
        public delegate void MarkerMouseUp(Marker marker);


        /// <summary>
        /// callback of type MarkerMoved => The movement was determined externally for the group, not directly from the logic of this marker
        /// </summary>
        protected MarkerMoved _markerMoved;

        /// <summary>
        /// callback of type MarkerDeleted
        /// </summary>
        protected MarkerDeleted _markerDeleted;

        protected bool _leftDown;

        /// <summary>
        /// callback to be implemented by the child class if mouse enters/leaves
        /// </summary>
        protected MarkerHover _hover;

        /// <summary>
        /// callback to be implemented by the child class if the mouse button is released
        /// </summary>
        protected MarkerMouseUp _mouseUp;

        protected bool _movementActive = false;

        protected ViewerObject _markerObject = null;

        public ViewerObject MarkerObject
        {
            get { return _markerObject; }
        }

        protected Color _color;

        public virtual List<ViewerObject> AllMyHelperViewerObjects
        {
            get
            {
                var retList = new List<ViewerObject>();

                if (_markerObject != null)
                    retList.Add(_markerObject);

                return retList;
            }
        }

        /// <summary>
        /// Restores the same viewer-wide freeform settings that SetMarkerMovement applies, without
        /// reattaching any handlers. Call it after other code has changed the viewer's settings.
        /// Requires the marker object to exist.
        /// </summary>
        public void ReEnableFreeforming()
        {
            _markerObject.FreeformingAllowed = true;
            var freeformSettings = FreeformSettings.GetDefaultSettings();
            freeformSettings.type = FreeformType.DragBounded;
            freeformSettings.MoveRotateScaleAll = false;
            freeformSettings.FixedToFirstObject = true;

            _markerObject.Viewer.FreeformSettings = freeformSettings;
            _markerObject.Viewer.FreeformButtons = ViewerMouseButtons.Left;
        }

        /// <summary>
        /// Precondition: the derived class has already created _markerObject; this only configures
        /// it. The handlers are wired last because the constructor's SetMarkerMoved ran before the
        /// object existed and returned early.
        /// </summary>
        protected void InitMarkerObject(Viewer viewer, Vec3 location)
        {

            //Marker object
            _markerObject.SerializationDisabled = true;
            _markerObject.ColorDiffuse = _color;
            _markerObject.Lighting = false;
            _markerObject.IsMouseCollider = MouseColliderState.Mesh;
            _markerObject.NameShort = "Marker";
            _markerObject.IsAddedToViewer = true;
            _markerObject.FreeformingAllowed = true;
            // Enter/leave are always wired, even without a move callback, so hover works on
            // markers that cannot be dragged.
            _markerObject.OnMouseEnterObject += new OnMouseEnterObjectEvent(MouseEnter);
            _markerObject.OnMouseLeaveObject += new OnMouseLeaveObjectEvent(MouseLeave);
            _markerObject.DontCreateContextMenuEntry = true;

            // Second attempt at wiring movement, now that the marker object exists.
            SetMarkerMovement();
        }

        

        /// <summary>
        /// Does not create the marker object. A derived constructor must create it and call
        /// InitMarkerObject, otherwise the marker has no object and the move callback is never
        /// wired.
        /// </summary>
        protected Marker(Viewer viewer, Vec3 location, Color color, MarkerMoved markerMoved = null, MarkerDeleted markerDeleted = null, MarkerHover markerHover = null, MarkerMouseUp mouseUp = null)
        {
            //Init
            _viewer = viewer;
            //Callbacks
            SetMarkerMoved(markerMoved);
            SetMarkerHover(markerHover);
            SetMarkerMouseUp(mouseUp);
            _color = color;
            SetMarkerDeleted(markerDeleted);

            
        }

        /// <summary>
        /// No-op until both a move callback and the marker object exist. Each handler is removed
        /// before it is added, so repeated calls attach it exactly once: delegates compare equal by
        /// target and method.
        /// </summary>
        public void SetMarkerMovement()
        {
            if (_markerMoved == null || _markerObject == null)
                return;

            _markerObject.OnMouseDownObject -= new OnMouseDownObjectEvent(MouseDown);
            _markerObject.OnMouseDownObject += new OnMouseDownObjectEvent(MouseDown);

            _markerObject.OnMouseUpObject -= new OnMouseUpObjectEvent(MouseUp);
            _markerObject.OnMouseUpObject += new OnMouseUpObjectEvent(MouseUp);

            _viewer.MouseMove -= new MouseEventHandler(MouseMove);
            _viewer.MouseMove += new MouseEventHandler(MouseMove);

            _viewer.OnViewerKeyUp -= new KeyEventHandler(OnViewerKeyUp);
            _viewer.OnViewerKeyUp += new KeyEventHandler(OnViewerKeyUp);

            _markerObject.Viewer.OnViewerFreeformMovement -= new OnViewerFreeformMovementEventHandler(OnViewerFreeformMovement);
            _markerObject.Viewer.OnViewerFreeformMovement += new OnViewerFreeformMovementEventHandler(OnViewerFreeformMovement);

            // These settings are assigned to the viewer, not to this object, so they apply to all
            // freeforming in that viewer. Dragging uses the left button only.
            _markerObject.FreeformingAllowed = true;
            var freeformSettings = FreeformSettings.GetDefaultSettings();
            freeformSettings.type = FreeformType.DragBounded;
            freeformSettings.MoveRotateScaleAll = false;
            freeformSettings.FixedToFirstObject = true;

            _markerObject.Viewer.FreeformSettings = freeformSettings;
            _markerObject.Viewer.FreeformButtons = ViewerMouseButtons.Left;
        }

        /// <summary>
        /// callback setter to take action if the marker was moved
        /// </summary>
        /// <param name="markerMoved"></param>
        public void SetMarkerMoved(MarkerMoved markerMoved)
        {
            _markerMoved = markerMoved;
            SetMarkerMovement();
        }

        /// <summary>
        /// callback setter for derrived classes
        /// </summary>
        /// <param name="mouseUp"></param>
        public void SetMarkerMouseUp(MarkerMouseUp mouseUp)
        {
            _mouseUp = mouseUp;
        }

        /// <summary>
        /// callback setter for derrived classes
        /// </summary>
        /// <param name="markerHover"></param>
        public void SetMarkerHover(MarkerHover markerHover)
        {
            _hover = markerHover;
        }

        /// <summary>
        /// please overwrite this in the child method to take action if the marker was deleted
        /// </summary>
        /// <param name="markerDeleted"></param>
        public void SetMarkerDeleted(MarkerDeleted markerDeleted = null)
        {
            _markerDeleted = markerDeleted;
        }

        /// <summary>
        /// mouse enter event
        /// </summary>
        /// <param name="argsMayBeNull"></param>
        public void MouseEnter(ViewerMouseEventArgs argsMayBeNull)
        {
            if (_hover != null)
                _hover(this, true);
        }

        /// <summary>
        /// mouse leave if button 0 is up, also set the movement active to false
        /// </summary>
        /// <param name="argsMayBeNull"></param>
        public void MouseLeave(ViewerMouseEventArgs argsMayBeNull)
        {
            if (_hover != null)
                _hover(this, false);

            // Leaving while the left button is still held keeps the drag alive, so a drag that
            // outruns the cursor continues.
            if (argsMayBeNull != null && (argsMayBeNull.Button & System.Windows.Forms.MouseButtons.Left) == 0)
            {
                _movementActive = false;
            }
        }

        /// <summary>
        /// check mouse button state
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MouseMove(object sender, MouseEventArgs e)
        {
            // Hooked on the whole viewer, so movement also ends when the left button is released
            // away from the marker.
            if ((e.Button & System.Windows.Forms.MouseButtons.Left) == 0)
            {
                _movementActive = false;
            }
        }

        /// <summary>
        /// callback, to be implemented e.g. for changing the color/thickness of the marker
        /// </summary>
        public virtual bool Highlight
        {
            set { }
        }

        public bool MovementActive
        {
            get
            {
                return _movementActive;
            }
        }

        /// <summary>
        /// mouse down event, starts the movement (mouse into the movement handle will cause the initiation of the movement)
        /// </summary>
        /// <param name="argsMayBeNull"></param>
        public void MouseDown(ViewerMouseEventArgs argsMayBeNull)
        {
            if (argsMayBeNull == null)
                return;

            // Exact comparison: a press reported together with another button does not start
            // movement.
            _leftDown = argsMayBeNull.Button == System.Windows.Forms.MouseButtons.Left;
            if (_leftDown)
            {
                _movementActive = true;
            }
        }

        protected Viewer _viewer;

        /// <summary>
        /// Every marker in the viewer receives this key event. Only the marker that is topmost
        /// under the cursor deletes itself, so one Delete press removes at most one marker.
        /// </summary>
        public void OnViewerKeyUp(object sender, KeyEventArgs e)
        {
            if (e == null || e.KeyCode != Keys.Delete)
                return;

            if (_markerDeleted == null)
                return;

            if (_viewer == null || _viewer.IsDisposed)
                return;

            if (_viewer.ObjectsUnderCursorConsideringRenderDepthOffset.Count == 0 || _viewer.ObjectsUnderCursorConsideringRenderDepthOffset[0] == null)
                return;

            if (_viewer.ObjectsUnderCursorConsideringRenderDepthOffset[0].obj != _markerObject)
                return;

            _markerDeleted(this);
            e.Handled = true;
            return;
        }



        /// <summary>
        /// mouse up event, stops movement, deletes the marker if the right button is released while the left button is held
        /// </summary>
        /// <param name="argsMayBeNull"></param>
        public void MouseUp(ViewerMouseEventArgs argsMayBeNull)
        {
            // Runs before the null check, so the mouse-up callback also fires for null args and
            // for the delete gesture below.
            if (_mouseUp != null)
                _mouseUp(this);

            if (argsMayBeNull == null)
                return;

            _leftDown = (argsMayBeNull.Button != System.Windows.Forms.MouseButtons.Left);
            if (!_leftDown)
            {
                if (_movementActive)
                {
                    _movementActive = false;
                }
            }

            // Delete gesture: the right button is released while the left is still physically
            // held. Control.MouseButtons reads the live button state, not the event's state.
            if (_markerDeleted != null && argsMayBeNull.Button == System.Windows.Forms.MouseButtons.Right && (System.Windows.Forms.Control.MouseButtons & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)
            {
                _markerDeleted(this);

                if (argsMayBeNull != null)
                    argsMayBeNull.IgnoreFurtherEvents = true;
                return;
            }
        }

        /// <summary>
        /// Attached only by SetMarkerMovement, which requires a move callback. The viewer raises
        /// this for every freeformed object, so only this marker's own object is acted on.
        /// </summary>
        void OnViewerFreeformMovement(ViewerObject vobj, Matrix4 relativeMatrix, ViewerObject vobjThatWasOriginallyMovedByMouseIfDifferent)
        {
            if (vobjThatWasOriginallyMovedByMouseIfDifferent != null)
                return;     //some other object was freeformed, not a part of the grouping here

            if (_markerObject == vobj)
            {
                if (_markerMoved != null)
                    _markerMoved(this, relativeMatrix);
                // Runs after the callback so a derived class can reapply its own transformation,
                // such as screen-size scaling, over the moved matrix.
                Update();
            }
        }

        public double Opacity
        {
            get
            {
                return _markerObject.Opacity;
            }
            set
            {
                _markerObject.Opacity = value;
            }
        }

        public bool Visible
        {
            get
            {
                return _markerObject.Visible;
            }
            set
            {
                _markerObject.Visible = value;
            }
        }

        public virtual Matrix4 MatrixFromWorld
        {
            get
            {
                return _markerObject.MatrixFromWorld;
            }
            set
            {
                // Every setter calls Update so derived scaling is reapplied after external
                // placement.
                _markerObject.MatrixFromWorld = value;
                Update();
            }
        }

        public virtual Matrix4 MatrixToWorld 
        {
            get
            {
                return _markerObject.MatrixToWorld;
            }
            set
            {
                _markerObject.MatrixToWorld = value;
                Update();
            }
        }

        public virtual Vec3 Location
        {
            get
            {
                return _markerObject.Location;
            }
            set
            {
                _markerObject.Location = value;
                Update();
            }
        }

        public double MouseColliderDepthOffset
        {
            get
            {
                return _markerObject.MouseColliderDepthOffset;
            }
            set
            {
                _markerObject.MouseColliderDepthOffset = value;
            }
        }

        public virtual double RenderDepthOffsetInWorldUnits 
        {
            get
            {
                return _markerObject.RenderDepthOffsetInWorldUnits;
            }
            set
            {
                _markerObject.RenderDepthOffsetInWorldUnits = value;
            }
        }

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Mouse down/up and enter/leave handlers stay on _markerObject, which is disposed here
        /// anyway. _disposed is set even when disposing is false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _disposed == false)
            {
                _viewer.MouseMove -= new MouseEventHandler(MouseMove);
                _viewer.OnViewerKeyUp -= new KeyEventHandler(OnViewerKeyUp);
                _markerObject.Viewer.OnViewerFreeformMovement -= new OnViewerFreeformMovementEventHandler(OnViewerFreeformMovement);
                _markerObject.Visible = false;
                _markerObject.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// Hook for derived classes; empty here.
        /// </summary>
        protected virtual void Update()
        { }
    }
}
