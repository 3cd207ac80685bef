/*
 * Marker drawn as a flat textured image, loaded from a file in the library directory and kept at a
 * constant on-screen size. Each time the viewer's drawing view changes, the marker's world matrix
 * is rebuilt from the viewer's screen scale, the Windows DPI factor and the current size.
 * Highlighting raises that size from 1 to 1.25. The view-change subscription made in the
 * constructor is removed on disposal.
 */
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.SmileDesign.FaceReferences;
using EvreNor.SmileDesign.Helpers;
using EvreNor.SmileDesign.Models;
using ProportionGuideLibrary;
using System.Drawing;
using System.Linq;
using System.Xml.XPath;

namespace EvreNor.SmileDesign
{
    public class ImageMarker :Marker
    {
        /// <summary>
        /// Size factors for the normal and highlighted states, chosen by the Highlight setter.
        /// </summary>
        private static readonly double _size_normal = 1;
        private static readonly double _size_highlighted = 1.25;
        private string _imageFile;

        //_size is the visible size of the marker when it is normal
        //_inflatedSize is the visible size of the marker when it is highligthed (due to hover or focus
        private Matrix4 _meshTransformation = Matrix4.Identity;
        private double _size = 1;
        protected ViewerObject _markerObject2;
        private bool _disposed;
        protected ImageMarker(Viewer viewer, Vec3 location, string meshFile, Color color, MarkerMoved markerMoved = null, MarkerDeleted markerDeleted = null, MarkerHover markerHover = null, MarkerMouseUp mouseUp = null) :
            this(viewer, location, meshFile, Matrix4.Identity, color, markerMoved, markerDeleted, markerHover, mouseUp)
        {            
        }
        protected ImageMarker(Viewer viewer, Vec3 location, string meshFile, Matrix4 meshTransforamtion, Color color, MarkerMoved markerMoved = null, MarkerDeleted markerDeleted = null, MarkerHover markerHover = null, MarkerMouseUp mouseUp = null) :
            base(viewer, location, color, markerMoved, markerDeleted, markerHover, mouseUp)
        {
            _imageFile = meshFile;
            // Applied once to the mesh when the image object is built.
            _meshTransformation = meshTransforamtion;
            InitMarkerObject(viewer, location);
            // Updating on every view change keeps the marker's screen size constant as the view
            // zooms.
            viewer.OnViewerDrawingViewChanged += OnViewChanged;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                // Unsubscribes so the viewer no longer calls Update on a disposed marker.
                _viewer.OnViewerDrawingViewChanged -= OnViewChanged;
            }
            _disposed = true;
            base.Dispose(disposing);
        }
        protected void InitMarkerObject(Viewer viewer, Vec3 location)
        {
            // The path is the library directory joined directly with the given file name; no
            // separator is added.
            System.Drawing.Bitmap bitmap = new(Config.ApplicationSettings.LibDir + _imageFile, false);
            ITexture texture = ITexture.CreateFromBitmap(viewer, bitmap, true, false);
            _markerObject = new ViewerObject(viewer, texture, _imageFile);
            _markerObject.Opacity = 0.8;
            // The mesh transformation is applied to the mesh itself before the location is set.
            _markerObject.MatrixToWorld = _meshTransformation;
            _markerObject.ApplyTransformationToMesh();
            _markerObject.Location = location;
            base.InitMarkerObject(viewer, location);
            _markerObject.SetRenderEffect("Image2D");
            // Applies the initial screen-size scaling.
            Update();
        }
        private void OnViewChanged(Viewer viewer)
        {
            Update();
        }
        protected Matrix4 Scale()
        {
            //This function scales the marker by keeping track of the viewers transformation.
            //if the scale was not adjusted, the marker for the transformation would look like an ellipse
            var screen = _viewer.ScreenMatrix;
            // A screen matrix whose 3x3 determinant is zero cannot be inverted, so identity is
            // used instead, giving a viewer scale of 1.
            if (screen.Det3 == 0)
                screen = Matrix4.Identity;
            // Length of the first row of the inverse screen matrix, taken as the viewer's scale
            // from screen back to world.
            double scaleViewer = screen.Inverse().GetRow3(0).Length;
            double scaleWind = _viewer.WindowsDPIScalingFactor * 0.96; //.96 takes the sizes from the icons down..
            // Uniform scale equal to viewer scale times size times DPI factor times 0.96; for
            // example, viewer scale 0.5 at DPI factor 1.25 and normal size gives 0.5 * 1 * 1.2 =
            // 0.6.
            return  Matrix4.Scaling(scaleViewer * _size * scaleWind);
        }
        protected override void Update()
        {
            base.Update();
            if (_markerObject == null)
                return;
            // The location is saved because assigning the world matrix may replace it, and it is
            // written back afterwards.
            var loc = _markerObject.Location;
            _markerObject.MatrixToWorld = MarkerTransformation();
            //make sure that _markerobject2 is updated before _markerobject
            if (_markerObject2 != null)
            {
                // The second object, if there is one, copies the same matrix and location.
                _markerObject2.MatrixToWorld = _markerObject.MatrixToWorld;
                _markerObject2.Location = loc;
            }
            _markerObject.Location = loc;
        }
        protected virtual Matrix4 MarkerTransformation()
        {
            // Subclasses may override this to add other transforms on top of the screen scaling.
            return Scale();
        }
        public override bool Highlight
        {
            set
            {
                // Setting Highlight only swaps the size factor and refreshes the transform.
                _size = value ? _size_highlighted : _size_normal;
                Update();
            }
        }      
    }
}
