/*
 * Provides two kinds of draggable 3D markers: one that pairs a sphere marker with a text label
 * that follows it, and one that draws a mesh loaded from the library folder. The labelled marker
 * moves its label whenever the marker moves, either through its Location setter or through the
 * move callback, and passes itself rather than the inner marker to the caller's callbacks. The
 * mesh marker listens to the viewer's view and size changes and rebuilds its world matrix from the
 * inverse screen matrix each time, so its drawn size tracks the view. An optional second sphere
 * mesh copies that matrix and location on every update. Dispose detaches the viewer handlers and
 * frees the scene objects.
 */
using System;
using DentalBaseDotNet;
using System.Drawing;
using System.Windows.Forms;
using DentalBaseDotNet.Implementation;
using DentalConfig;

namespace EvreNor.SmileDesign.Helpers
{
    public class MarkerWithLabel : IDisposable
    {
        private Marker _marker;
        private TextObject _label;

        public Vec3 Location
        {
            get
            {
                return _marker.Location;
            }

            set
            {
                _marker.Location = value;
                UpdateLabelPosition();
            }
        }

        public MarkerWithLabel(Scene scene, Vec3 location, System.Drawing.Color color, string text, Action<MarkerWithLabel> moved = null, Action<MarkerWithLabel> deleted = null)
        {
            // When this check holds, the constructor returns before any scene object exists, and
            // Dispose's null checks accept that state.
            if (location.isNaN_Or_Infinity && location.isZeroVector)
                return;
            // The move callback moves the label before notifying the caller, so a handler that
            // reads the label already sees it at the new position.
            _marker = new SphereMarker(scene, location, color, (m, movement) => { UpdateLabelPosition(); if (moved != null) moved(this); }, (m) => { if (deleted != null) deleted(this); });
            _marker.MarkerObject.IsMouseCollider = MouseColliderState.ColliderOverlay;
            _marker.MarkerObject.MouseColliderDepthOffset = double.MaxValue;
            _label = new TextObject(scene, text, 1);
            _label.ColorDiffuse = ConfigBase.ColorParams.GetColorDefinition("SmileDesign.Measurement.Label").TypeColor;
            _label.ColorSpecular = ConfigBase.ColorParams.GetColorDefinition("SmileDesign.Measurement.Label").TypeColor;
            _label.IsAddedToViewer = true;
            _label.SerializationDisabled = true;
            _label.CastShadow = true;
            _label.Visible = true;
            _label.DrawInOverlay = true;
            UpdateLabelPosition();
        }

        private void UpdateLabelPosition()
        {
            // The two 0.5 Z terms add up to 1.0, so the label is scaled by 6.5, offset by (-1.5,
            // 0, 1.0) and then moved to the marker's location.
            _label.MatrixToWorld = Matrix4.Scaling(6.5) * Matrix4.Translation(Vec3.AxisX * -1.5 + Vec3.AxisZ * 0.5 + Vec3.AxisZ * 0.5) * Matrix4.Translation(_marker.Location);
        }

        public void Dispose()
        {
            if (_marker != null)
                _marker.Dispose();
            _marker = null;
            if (_label != null)
                _label.Dispose();
            _label = null;
        }
    }

    /**
     * marker visalized as mesh stl file (see Marker for base class')
     **/
    public class MeshMarker : Marker
    {
        private Matrix4 _meshTransformation = Matrix4.Identity;
        private string _meshFile;
        /// <summary>
        /// Base size used by Scale, in screen-derived units; Highlight switches it between 4 and 5.
        /// </summary>
        private double _size = 4;
        /// <summary>
        /// Optional second mesh created by addSphereControl; Update keeps its matrix and location
        /// equal to the main marker's.
        /// </summary>
        protected ViewerObject _markerObject2;
        private bool _disposed = false; // to detect redundant calls

        public class LibraryMeshes
        {
            /// <summary>
            /// Paths relative to the library directory; they are joined by plain string
            /// concatenation with LibDir.
            /// </summary>
            public static string Sphere = @"\controls\spherecontrol.stl";
            public static string Rotation = @"\controls\rotationcontrol.stl";
            public static string RotationScale = @"\controls\rotationscalecontrol.stl";
            public static string Scale = @"\controls\scalecontrol.stl";

            public LibraryMeshes()
            {
            }
        }

        protected MeshMarker(Viewer viewer, Vec3 location, string meshFile, Matrix4 meshTransforamtion, Color color, MarkerMoved markerMoved = null, MarkerDeleted markerDeleted = null, MarkerHover markerHover = null, MarkerMouseUp mouseUp = null) : base(viewer, location, color, markerMoved, markerDeleted, markerHover, mouseUp)
        {
            _meshFile = meshFile;
            _meshTransformation = meshTransforamtion;
            InitMarkerObject(viewer, location);

            // Both handlers call Update so the marker is rescaled whenever the view or the window
            // size changes; Dispose removes them.
            viewer.OnViewerDrawingViewChanged += OnViewChanged;
            viewer.SizeChanged += OnViewerSizeChanged;
        }


        /// <summary>
        /// The handlers are removed only once and only on the disposing path, yet _disposed is set
        /// on either path, so a later call with disposing true does nothing more.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!_disposed)
                {
                    _viewer.OnViewerDrawingViewChanged -= OnViewChanged;
                    _viewer.SizeChanged -= OnViewerSizeChanged;
                    if (_markerObject2 != null)
                    {
                        _markerObject2.OnMouseEnterObject -= new OnMouseEnterObjectEvent(MouseEnter);
                        _markerObject2.OnMouseLeaveObject -= new OnMouseLeaveObjectEvent(MouseLeave);
                        _markerObject2.Dispose();
                        _markerObject2 = null;
                    }
                }
            }
            _disposed = true;
            base.Dispose(disposing);
        }

        public void addSphereControl(Color color)
        {
            // The sphere mesh is loaded and baked with the same mesh transformation as the main
            // marker and placed at its current location.
            _markerObject2 = new ViewerObject(_viewer, Config.ApplicationSettings.LibDir + LibraryMeshes.Sphere);
            _markerObject2.MatrixToWorld = _meshTransformation;
            _markerObject2.ApplyTransformationToMesh();
            _markerObject2.Location = this._markerObject.Location;
            _markerObject2.SetRenderEffect("Plain2D");
            _markerObject2.SerializationDisabled = true;
            _markerObject2.ColorDiffuse = color;
            _markerObject2.Lighting = false;
            _markerObject2.IsMouseCollider = MouseColliderState.Collider;
            _markerObject2.NameShort = "Marker";
            _markerObject2.IsAddedToViewer = true;
            _markerObject2.FreeformingAllowed = true;
            _markerObject2.OnMouseEnterObject += new OnMouseEnterObjectEvent(MouseEnter);
            _markerObject2.OnMouseLeaveObject += new OnMouseLeaveObjectEvent(MouseLeave);
            _markerObject2.SetRenderEffect("Plain2D");
            _markerObject.SetRenderEffectParameter("depth", 0.0001f);
        }


        protected void InitMarkerObject(Viewer viewer, Vec3 location)
        {
            _markerObject = new ViewerObject(viewer, Config.ApplicationSettings.LibDir + _meshFile);
            _markerObject.MatrixToWorld = _meshTransformation;
            _markerObject.ApplyTransformationToMesh();
            _markerObject.Location = location;
            // The base setup runs only after the mesh, its baked transformation and its location
            // are in place.
            base.InitMarkerObject(viewer, location);
            _markerObject.SetRenderEffect("Plain2D");
            Update();
        }

        public string MeshFile
        {
            get
            {
                return _meshFile;
            }
            set
            {
                // Assigning the same file is ignored; a new file disposes the old object and
                // rebuilds at its location, or at the origin if no object existed.
                if (_meshFile != value)
                {
                    _meshFile = value;
                    var loc = Vec3.Zero;
                    if (_markerObject != null)
                    {
                        loc = _markerObject.Location;
                        _markerObject.Dispose();
                    }
                    InitMarkerObject(_viewer, loc);
                }
            }
        }

        private void OnViewChanged(Viewer viewer)
        {
            Update();
        }

        private void OnViewerSizeChanged(object sender, EventArgs e)
        {
            Update();
        }

        protected Matrix4 Scale()
        {
            Matrix4 m = _viewer.ScreenMatrix;
            // Dividing by _33 normalises the matrix; a zero 3x3 determinant means it cannot be
            // inverted, so identity is used instead.
            m = m / m._33;
            if (m.Det3 == 0) m = Matrix4.Identity;
            // The length of the inverse's first row gives world units per screen unit along X.
            // With s = 0.5, _size = 4 and a scaling factor of 1, dpiscale is 0.96 and the scale is
            // 0.5 * 4 * 0.96 = 1.92.
            var s = m.Inverse().GetRow3(0).Length;
            var dpiscale = _viewer.WindowsDPIScalingFactor * 96.0 * 0.01;
            return Matrix4.Scaling(s * _size * dpiscale);
        }

        protected override void Update()
        {
            base.Update();

            // Update can run from viewer events during teardown, so each guard skips the work once
            // the object, the viewer or the location is no longer usable.
            if (_markerObject == null)
                return;

            Viewer viewer = _markerObject.Viewer;

            if (viewer == null || viewer.Disposing || viewer.IsDisposed)
                return;

            if (_markerObject.IsDisposedViewerObjectOrIsDisposalInProgress)
                return;

            // The location is read before MatrixToWorld is overwritten and written back at the
            // end, because the new matrix from Scale carries no translation.
            Vec3 loc = _markerObject.Location;

            if (loc.isNaN_Or_Infinity)
                return;

            _markerObject.MatrixToWorld = MarkerTransformation();

            if (_markerObject2 != null && !_markerObject2.IsDisposedViewerObjectOrIsDisposalInProgress)
            {
                _markerObject2.MatrixToWorld = _markerObject.MatrixToWorld;
                _markerObject2.Location = loc;
            }

            _markerObject.Location = loc;
        }

        /// <summary>
        /// Subclasses can override this to add rotation or other terms; the default is the
        /// screen-dependent scaling alone.
        /// </summary>
        protected virtual Matrix4 MarkerTransformation()
        {
            return Scale();
        }

        public override bool Highlight
        {
            set
            {
                // Highlighting raises the base size from 4 to 5, making the marker 25 percent
                // larger, and redraws it at once.
                _size = (value) ? 5 : 4;
                Update();
            }
        }
    }
}
