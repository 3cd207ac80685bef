/*
 * Shows a scanner image in the 3D scene as a textured viewer object placed with the image's world
 * matrix. Assigning a different image, or calling ReloadFromImageInfo, rebuilds the texture. The
 * viewer object is recreated when it is missing, disposed, not in the viewer or untextured, and
 * otherwise it only gets the new texture. The object is dropped and disposed when the image has no
 * bitmap or the texture cannot be made two-dimensional.
 */
using System;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.Misc;

namespace EvreNor.Scanning.Metadata._2D.Common
{
    public class ScanDataAdditionalImageIn3D : IDisposable
    {
        public ViewerObject ViewerObject { get; private set; }

        private ChosenImage _AdditionalImageInfo;
        public ChosenImage Image
        {
            get => _AdditionalImageInfo;

            set
            {
                // Reloads only when the assigned image differs from the current one; assigning the
                // same image again does nothing.
                if (this._AdditionalImageInfo != value)
                {
                    this._AdditionalImageInfo = value;
                    ReloadFromImageInfo();
                }
            }
        }

        private Scene _scene;

        /// <summary>
        /// ReloadFromImageInfo is called explicitly after _scene is assigned, so the texture and
        /// viewer object are created against this scene.
        /// </summary>
        public ScanDataAdditionalImageIn3D(Scene scene, ChosenImage image)
        {
            this.Image = image;
            this._scene = scene;
            this.ReloadFromImageInfo();
        }

        public bool ReloadFromImageInfo()
        {
            // With no bitmap, the old viewer object is disposed and cleared, so ViewerObject is
            // null whenever this returns false.
            if (this.Image.Img.Bitmap == null)
            {
                this.ViewerObject?.Dispose();
                this.ViewerObject = null;
                return false;
            }

            ITexture texture = ITexture.CreateFromBitmap(this._scene, this.Image.Img.Bitmap, false, false);

            if (texture == null || texture.Dimension != 2)
            {
                this.ViewerObject?.Dispose();
                this.ViewerObject = null;
                return false;
            }

            texture.Name = "ScanDataAdditionalImageIn3D_" + this.Image.ImagePath;


            // Any of these conditions means the current object cannot just take a new texture, so
            // it is rebuilt.
            if (this.ViewerObject == null || this.ViewerObject.IsDisposedViewerObject ||
                !this.ViewerObject.IsAddedToViewer || this.ViewerObject.TriangleCount == 0 ||
                this.ViewerObject.GetTexture(0) == null)
            {
                // Create a new object or dispose and recreate
                this.ViewerObject?.Dispose();
                this.ViewerObject = new ViewerObject(this._scene, texture, this.Image.ImagePath, true);
                this.ViewerObject.RenderMaterial = Config.ColorParams.GetRenderMaterial(ToothPartType.Image2D);
                this.ViewerObject.RenderDepthOffset = 5000; //it's not doing much, DepthRange is better, but patching it belong to OSS
                this.ViewerObject.Lighting = false;
                // The object is kept out of scene serialization unless the application setting
                // allows 3D images in scenes.
                this.ViewerObject.SerializationDisabled = !Config.ApplicationSettings.ScanDataAdditionalImageViewerAllow3DImageInScenes;
                this.ViewerObject.NameShort = "ScanDataAdditionalImageIn3D";
            }
            else
            {
                // Update existing object
                this.ViewerObject.SetTexture(0, true, texture);
            }

            // The placement is refreshed in both branches, because the image's matrix may change
            // even when the object is reused.
            this.ViewerObject.MatrixToWorld = this.Image.GetMatrixToWorld(this);
            return true;
        }

        /// <summary>
        /// Disposes the viewer object but leaves the reference in place.
        /// </summary>
        public void Dispose()
        {
            this.ViewerObject?.Dispose();
        }
    }
}
