/*
 * Shows a marker as a textured 2D image loaded from the application library directory. Its world
 * matrix is rescaled whenever the viewer's view changes, so the image keeps a roughly constant
 * on-screen size. Textures are cached per resolved path and disposed with the marker. Construction
 * loads the texture, builds the viewer object and subscribes to view changes, and Dispose
 * unsubscribes. Highlighting enlarges the image by a quarter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using DentalBaseDotNet;
using DentalConfig;
using EnumerableExtensions;

namespace EvreNor.SmileDesign.Helpers
{
    public class ImageMarker : Marker
    {
        /// <summary>
        /// Same as the full constructor, with an identity mesh transformation.
        /// </summary>
        protected ImageMarker(Viewer viewer, Vec3 location, String meshFile, Color color, MarkerMoved markerMoved = null, MarkerDeleted markerDeleted = null, MarkerHover markerHover = null, MarkerMouseUp mouseUp = null) : this(viewer, location, meshFile, Matrix4.Identity, color, markerMoved, markerDeleted, markerHover, mouseUp)
        { }
        private String _imageFile;
        protected ViewerObject _markerObject2;
        private static readonly double _size_normal = 1.0;
        private static readonly double _size_highlighted = 1.25;
        private Matrix4 _meshTransformation = Matrix4.Identity;
        private double _size = _size_normal;
        /// <summary>
        /// Texture cache keyed by full library path; each texture is created once and disposed in
        /// Dispose.
        /// </summary>
        private Dictionary<String, ITexture> _Textures = new Dictionary<String, ITexture>();
        private bool _disposed = false;
        /// <summary>
        /// Resolved path of the image loaded at construction.
        /// </summary>
        public String ImageFileNameLoaded = null;

        protected ImageMarker(Viewer viewer, Vec3 location, String meshFile, Matrix4 meshTransforamtion, Color color, MarkerMoved markerMoved = null, MarkerDeleted markerDeleted = null, MarkerHover markerHover = null, MarkerMouseUp mouseUp = null) : base(viewer, location, color, markerMoved, markerDeleted, markerHover, mouseUp)
        {
            _imageFile = meshFile;
            _meshTransformation = meshTransforamtion;
            InitMarkerObject(viewer, location);
            // Each view change re-runs Update so the image is rescaled.
            viewer.OnViewerDrawingViewChanged += OnViewChanged;
        }

        protected override void Dispose(bool disposing)
        {

            if (disposing && !_disposed)
            {
                _viewer.OnViewerDrawingViewChanged -= OnViewChanged;
            }
            // Cached textures are disposed even when Dispose is not an explicit disposal.
            if (!_Textures.IsNullOrEmpty())
            {
                _Textures.Values.ForEach(t => t?.Dispose());
                _Textures.Clear();
            }

            _disposed = true;
            base.Dispose(disposing);
        }

        public void ChangeImageFileName(String newFileName)
        {
            // An unchanged name is a no-op. Otherwise, when the marker object exists, its texture
            // is swapped and a redraw is requested; load failures surface as InvalidDataException.
            if (String.Equals(_imageFile, newFileName)) return;
            _imageFile = newFileName;
            if (_markerObject != null)
            {
                var texture = LoadImageTexture().tex;
                _markerObject.SetTexture(0, true, texture);
                _markerObject.SetRenderEffect("Image2D");
                _markerObject.Viewer.EnforceDrawSoon();
            }
        }

        private (string F, ITexture tex) LoadImageTexture()
        {
            var fileName = _imageFile;
            try
            {
                ArgumentException.ThrowIfNullOrWhiteSpace(_imageFile);
                fileName = Config.ApplicationSettings.LibDir + _imageFile;
                // Existence is checked before the cache lookup, so a file removed from disk fails
                // even if its texture is cached.
                if (!File.Exists(fileName))
                    throw new FileNotFoundException("SmileCreatorMarkerTextureFileNotFound", fileName);
                if (_Textures.ContainsKey(fileName))
                    return (fileName, _Textures[fileName]);
                Bitmap texImage = new Bitmap(fileName, false);
                if (texImage.Size.IsEmpty) throw new Exception("EmptyBitmap");
                var texture = ITexture.CreateFromBitmap(_viewer, texImage, true, true);
                if (texture is null || texture.IsNull) throw new Exception("TextureInitNull");
                _Textures[fileName] = texture;
                return (fileName, texture);
            }
            catch (Exception ex)
            {
                // Every failure, including a blank name, is rewrapped with the path. Before the
                // library prefix is added, the message carries the bare name.
                throw new InvalidDataException("SmileCreatorMarkerTextureFileBroken:" + fileName, ex);
            }
        }


        protected void InitMarkerObject(Viewer viewer, Vec3 location)
        {
            var (f, texture) = LoadImageTexture();
            ImageFileNameLoaded = f;
            _markerObject = new ViewerObject(viewer, texture, f, false);
            _markerObject.Opacity = 0.8;
            // Bakes the mesh transformation into the mesh, so the world matrices later set by
            // Update start from the transformed mesh.
            _markerObject.MatrixToWorld = _meshTransformation;
            _markerObject.ApplyTransformationToMesh();
            _markerObject.Location = location;
            base.InitMarkerObject(viewer, location);
            _markerObject.SetRenderEffect("Image2D");
            Update();
        }

        private void OnViewChanged(Viewer viewer)
        {
            Update();
        }
        protected Matrix4 Scale()
        {
            Matrix4 S = _viewer.ScreenMatrix;
            // A singular screen matrix falls back to identity so the inverse below exists.
            if (S.Det3 == 0)
            {
                S = Matrix4.Identity;
            }
            // d comes from the inverse screen matrix and f is the DPI factor times 0.96; the
            // result scales by d·_size·f. Example: d 0.5 with DPI factor 1.25 gives 0.5·1·1.2 =
            // 0.6, or 0.75 when highlighted.
            double d = S.Inverse().GetRow3(0).Length;
            double f = (_viewer.WindowsDPIScalingFactor * 96.0 * 0.01);
            return Matrix4.Scaling(d * _size * f);
        }

        protected override void Update()
        {
            base.Update();
            if (_markerObject == null) return;
            // The new matrix holds only scaling, so the location read beforehand is written back
            // afterwards. The second object, when present, copies both matrix and location.
            Vec3 loc = _markerObject.Location;
            _markerObject.MatrixToWorld = MarkerTransformation();
            if (_markerObject2 != null)
            {
                _markerObject2.MatrixToWorld = _markerObject.MatrixToWorld;
                _markerObject2.Location = loc;
            }
            _markerObject.Location = loc;
        }

        /// <summary>
        /// Derived markers can override this to add more than the screen-size scaling.
        /// </summary>
        protected virtual Matrix4 MarkerTransformation()
        {
            return Scale();
        }

        public override bool Highlight
        {
            set
            {
                // Switches between size 1.0 and 1.25 and reapplies the matrix.
                _size = value ? _size_highlighted : _size_normal;
                Update();
            }
        }
    }
}
