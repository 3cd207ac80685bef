/*
 * Relates pixels of a scan image to the 3D scene: a pixel maps to a 3D point or a ray, and a 3D
 * point maps back to a pixel. It also gives the image's rotation and its scanner camera transform.
 */
using DentalBaseDotNet;

namespace EvreNor.Scanning.Metadata._2D.Common
{
    public interface ICanProjectFromPreviewTo3D
    {
        /// <summary>
        /// The later overloads add an out ObjectPartInfo, and then a filter over tooth parts.
        /// </summary>
        Vec3 GetCorrespondingPointIn3D(IScene scene, Vec3 pointOnImageInPixel, ImageInfo image);
        Vec3 GetCorrespondingPointIn3D(IScene scene, Vec3 pointOnImageInPixel, ImageInfo image, out ObjectPartInfo objectPartInfo);
        Vec3 GetCorrespondingPointIn3D(IScene scene, Vec3 pointOnImageInPixel, ImageInfo image, System.Func<ToothPart, bool> filter, out ObjectPartInfo objectPartInfo);

        /// <summary>
        /// Inverse of GetCorrespondingPointIn3D
        /// </summary>
        Vec3 GetCorrespondingImagePointFrom3dPoint(Vec3 pointIn3D, ImageInfo image);
        Ray GetRayForPixel(Vec3 pointOnImageInPixel, ImageInfo imageInfo);

        Vec3 GetImageRotationIn3D(ImageInfo image);

		Matrix4 GetScannerCameraTransform(ImageInfo image);
	}
}
