/*
 * A Marker whose visible shape is a mesh loaded from the application's library directory and
 * rescaled from the viewer's screen matrix. Update rebuilds the object's transform from that
 * matrix, the DPI factor and a size that grows when the marker is highlighted. It runs on
 * screen-matrix changes, viewer resizes, highlight changes and the base class's moves and setters.
 * An optional second mesh added by addSphereControl copies the main object's transform on each
 * Update. Dispose unsubscribes the viewer events and removes the second object before the base
 * class disposes the main one.
 */
using System;
using System.Windows.Forms;
using DentalBaseDotNet;
using System.Drawing;
using EvreNor.SmileDesign;
using DentalConfig;

namespace EvreNor.SmileDesign.Helpers
{
    /// <summary>
    /// Class for making a marker with mesh-based appearance.
    /// </summary>
    public class MeshMarker : Marker
    {
        private String _meshFile;

        protected ViewerObject _markerObject2 = null;

        public class LibraryMeshes
        {
            /// <summary>
            /// Relative paths that are appended to Config.ApplicationSettings.LibDir when a mesh is
            /// loaded.
            /// </summary>
            public static string Sphere = "\\controls\\spherecontrol.stl";
            public static string Rotation = "\\controls\\rotationcontrol.stl";
            public static string RotationScale = "\\controls\\rotationscalecontrol.stl";
            public static string Scale = "\\controls\\scalecontrol.stl";
        }

        private Matrix4 _meshTransformation = Matrix4.Identity;

        /// <summary>
        /// Base factor of the scaling computed in Scale. Highlight switches it between 4 and 5.
        /// </summary>
        private Double _size = 4;

        private bool _disposed;

        

        protected MeshMarker(Viewer viewer, Vec3 location, String meshFile, Matrix4 meshTransforamtion, Color color, MarkerMoved markerMoved = null, MarkerDeleted markerDeleted = null, MarkerHover markerHover = null, MarkerMouseUp mouseUp = null) :
            base(viewer, location, color, markerMoved, markerDeleted, markerHover, mouseUp)
        {
            _meshFile = meshFile;
            _meshTransformation = meshTransforamtion;

            // While the base constructor ran, _markerObject was still null, so SetMarkerMovement
            // returned early. This call creates the object and, through base.InitMarkerObject,
            // hooks the mouse and freeform handlers for the first time.
            InitMarkerObject(viewer, location);

            // Both subscriptions keep the size in step with the screen and are removed again in
            // Dispose.
            viewer.OnViewerDrawingScreenMatrixChanged += new OnViewerDrawingScreenMatrixChangedEvent(OnViewChanged);
            viewer.SizeChanged += new EventHandler(OnViewerSizeChanged);
        }

        /// <summary>
        /// Dispose 
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _disposed == false)
            {
                _viewer.OnViewerDrawingScreenMatrixChanged -= new OnViewerDrawingScreenMatrixChangedEvent(OnViewChanged);
                _viewer.SizeChanged -= new EventHandler(OnViewerSizeChanged);
                if (_markerObject2 != null)
                {
                    _markerObject2.OnMouseEnterObject -= new OnMouseEnterObjectEvent(MouseEnter);
                    _markerObject2.OnMouseLeaveObject -= new OnMouseLeaveObjectEvent(MouseLeave);
                    _markerObject2.Dispose();
                    _markerObject2 = null;
                }
            }

            _disposed = true;

            // Runs after the subclass cleanup. The base method unsubscribes its own handlers, then
            // hides and disposes the main marker object.
            base.Dispose(disposing);
        }

        /// <summary>
        /// adds a further mesh-object to the marker
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public void addSphereControl(Color color)
        {
            _markerObject2 = new ViewerObject(_viewer, Config.ApplicationSettings.LibDir + LibraryMeshes.Sphere, false, false);
            // The mesh transformation is baked into the vertices, so later MatrixToWorld
            // assignments in Update start from the transformed mesh.
            _markerObject2.MatrixToWorld = _meshTransformation;
            _markerObject2.ApplyTransformationToMesh();
            _markerObject2.Location = _markerObject.Location;
            _markerObject2.SetRenderEffect("Plain2D");
            _markerObject2.SerializationDisabled = true;
            _markerObject2.ColorDiffuse = color;
            _markerObject2.Lighting = false;
            // Without a mouse collider the second object does not take clicks, so mouse-down for
            // dragging and deletion still goes through the main object.
            _markerObject2.IsMouseCollider = MouseColliderState.None;
            _markerObject2.NameShort = "Marker";
            _markerObject2.IsAddedToViewer = true;
            _markerObject2.FreeformingAllowed = true;
            _markerObject2.OnMouseEnterObject += new OnMouseEnterObjectEvent(MouseEnter);
            _markerObject2.OnMouseLeaveObject += new OnMouseLeaveObjectEvent(MouseLeave);
            _markerObject2.SetRenderEffect("Plain2D");
            // to draw green arrow visibe at same relative depth as blue arrows
            _markerObject.SetRenderEffectParameter("depth", 0.0000999999974737875);
        }

        /// <summary>
        /// initialize the marker object
        /// </summary>
        /// <param name="viewer"></param>
        /// <param name="location"></param>
        protected void InitMarkerObject(Viewer viewer, Vec3 location)
        {
            //Marker object
            _markerObject = new ViewerObject(viewer, Config.ApplicationSettings.LibDir + _meshFile, false, false);
            _markerObject.MatrixToWorld = _meshTransformation;
            _markerObject.ApplyTransformationToMesh();
            _markerObject.Location = location;
            base.InitMarkerObject(viewer, location);
            _markerObject.SetRenderEffect("Plain2D");
            Update();
        }

        /// <summary>
        /// get or set the displayed mesh file
        /// </summary>
        public String MeshFile
        {
            get
            {
                return _meshFile;
            }
            set
            {
                if (_meshFile != value)
                {
                    _meshFile = value;
                    Vec3 location = Vec3.Zero;
                    if (_markerObject != null)
                    {
                        // The old location is carried over so the replacement mesh appears at the
                        // same place. Without a prior object it appears at the origin.
                        location = _markerObject.Location;
                        _markerObject.Dispose();
                        //used marker object will get disposed if it is replaced by the new one
                    }

                    InitMarkerObject(_viewer, location);
                }
            }
        }

        /// <summary>
        /// update the view
        /// </summary>
        /// <param name="viewer"></param>
        private void OnViewChanged(Viewer viewer)
        {
            Update();
        }

        /// <summary>
        /// callback if viewer size changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnViewerSizeChanged(object sender, System.EventArgs e)
        {
            Update();
        }

        /// <summary>
        /// scale to fit to screen size
        /// </summary>
        /// <returns></returns>
        protected Matrix4 Scale()
        {
            Matrix4 screenMatrix = _viewer.ScreenMatrix;
            // Dividing by the _33 element normalizes the matrix. If its 3x3 determinant is then
            // zero, identity is used so the inverse stays defined.
            screenMatrix /= screenMatrix._33;
            if (screenMatrix.Det3 == 0)
                screenMatrix = Matrix4.Identity;
            double scale = screenMatrix.Inverse().GetRow3(0).Length;
            // The result is scale * _size * WindowsDPIScalingFactor * 0.96. For example, 0.05 * 4
            // * 0.96 = 0.192 at a DPI factor of 1, and 0.24 when highlighted.
            double dpiFactor = _viewer.WindowsDPIScalingFactor * 96d * 0.01d;

            return Matrix4.Scaling(scale * _size * dpiFactor);
        }

        /// <summary>
        /// Update the transformation
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (_markerObject == null)
                return;

            Viewer viewer = _markerObject.Viewer;
            if (viewer == null || viewer.Disposing || viewer.IsDisposed)
                return;
            
            if (_markerObject.IsDisposedViewerObjectOrIsDisposalInProgress)
                return;

            // MatrixToWorld is replaced below by MarkerTransformation's matrix, which by default
            // is a pure scaling without translation. The location is therefore saved first and
            // restored afterwards.
            Vec3 loc = _markerObject.Location;
            // For a NaN or infinite location Update stops and leaves the transform as it was.
            if (loc.isNaN_Or_Infinity)
                return;

            _markerObject.MatrixToWorld = MarkerTransformation();

            if (_markerObject2 != null && !_markerObject2.IsDisposedViewerObjectOrIsDisposalInProgress)
            {
                // The second mesh takes the same scale and the same location, so both shapes stay
                // aligned.
                _markerObject2.MatrixToWorld = _markerObject.MatrixToWorld;

                _markerObject2.Location = loc;
            }

            _markerObject.Location = loc;
        }

        /// <summary>
        /// Derived classes can return a different matrix here. Update restores the location
        /// afterwards, so the matrix only needs to carry scale or orientation.
        /// </summary>
        protected virtual Matrix4 MarkerTransformation()
        {
            return Scale();
        }

        /// <summary>
        /// callback implementation for highlighting of the marker
        /// </summary>
        public override bool Highlight
        {
            set
            {
                // Highlighted markers are drawn at size 5 instead of 4, 25% larger, and Update
                // applies the change immediately.
                _size = value ? 5 : 4;
                Update();
            }
        }
    }
}
