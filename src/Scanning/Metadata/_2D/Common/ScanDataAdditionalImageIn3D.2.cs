/*
 * Shows a chosen 2D image as a textured object in a 3D scene and owns that object until disposal.
 * Setting a different Image reloads it, either retexturing the current object or building a new
 * one.
 */
using DentalBaseDotNet;
using System;
using static DentalConfig.ErrorReporting;

namespace EvreNor.Scanning.Metadata._2D.Common
{
	public class ScanDataAdditionalImageIn3D : IDisposable
	{
		public ViewerObject ViewerObject { get; private set; }

		private ChosenImage _Image;

		public ChosenImage Image
		{
			get => _Image;
			set
			{
				if (_Image != value)
				{
					_Image = value;
					ReloadFromImageInfo();
				}
			}
		}

		private Scene _scene;

		public ScanDataAdditionalImageIn3D(Scene scene, ChosenImage image)
		{
			Image = image;
			_scene = scene;
			ReloadFromImageInfo();
		}

		/// <summary>
		/// Returns false and drops the object when there is no bitmap or no two-dimensional texture
		/// can be made from it; otherwise places the object and returns true.
		/// </summary>
		public bool ReloadFromImageInfo()
		{
			if (Image.Img.Bitmap == null)
			{
				ViewerObject?.Dispose();
				ViewerObject = null;

				return false;
			}

			var _texture = ITexture.CreateFromBitmap(_scene, Image.Img.Bitmap, false, false);
			if (_texture == null || _texture.Dimension != 2)
			{
				ViewerObject?.Dispose();
				ViewerObject = null;

				return false;
			}
			_texture.Name = $"{nameof(ScanDataAdditionalImageIn3D)}_{Image.ImagePath}";

			// A new object is built when there is none, or the current one is disposed, not in the
			// viewer, has no triangles or has no texture. Otherwise only texture slot 0 is
			// swapped.
			if (ViewerObject == null ||
				ViewerObject.IsDisposedViewerObject ||
				!ViewerObject.IsAddedToViewer ||
				ViewerObject.TriangleCount == 0 ||
				ViewerObject.GetTexture(0) == null)
			{
				ViewerObject?.Dispose();

				ViewerObject = new ViewerObject(
					_scene,
					_texture,
					Image.ImagePath,
					true
				);
				ViewerObject.RenderMaterial = Config.ColorParams.GetRenderMaterial(ToothPartType.Image2D);
				ViewerObject.RenderDepthOffset = 5000.0;
				ViewerObject.Lighting = false;
				// The object is excluded from scene serialization unless the setting allows 3D
				// images in scenes.
				ViewerObject.SerializationDisabled = !Config.ApplicationSettings.ScanDataAdditionalImageViewerAllow3DImageInScenes;
				ViewerObject.NameShort = $"{nameof(ScanDataAdditionalImageIn3D)}";
			}
			else
			{
				ViewerObject.SetTexture(0, true, _texture);
			}
			// The transform is set on both paths, so a reload also repositions the object.
			ViewerObject.MatrixToWorld = Image.GetMatrixToWorld(this);

			return true;
		}

		public void Dispose()
		{
			ViewerObject?.Dispose();
		}
	}
}
