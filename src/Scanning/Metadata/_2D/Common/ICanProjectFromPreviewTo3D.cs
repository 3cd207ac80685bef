using DentalBaseDotNet;
using System;
using System.Windows;

// ReSharper disable once CheckNamespace
namespace EvreNor.Scanning.Metadata._2D.Common;

/// <summary>
/// Pixel coordinates in both directions use -1 for the top-left pixel and 0 for the image center.
/// </summary>
public interface ICanProjectFromPreviewTo3D
{
    /// <summary>
    /// Project a point on the preview, the result is returned both as a 3D point and
    /// the closest point from the singular points.
    /// </summary>
    /// <param name="pointOnImageInPixel">-1 is the first pixel (top left), 0 is center</param>
    Vec3 GetCorrespondingPointIn3D(IScene scene, Point pointOnImageInPixel, ImageInfo image);
    /// <summary>
    /// Same projection, also reporting through objectPartInfo which object part was hit.
    /// </summary>
    Vec3 GetCorrespondingPointIn3D(IScene scene, Point pointOnImageInPixel, ImageInfo image, out ObjectPartInfo objectPartInfo);
    /// <summary>
    /// filter limits which tooth parts the projection may hit.
    /// </summary>
    Vec3 GetCorrespondingPointIn3D(IScene scene, Point pointOnImageInPixel, ImageInfo image, Func<ToothPart, bool> filter, out ObjectPartInfo objectPartInfo);

    /// <summary>
    /// Project a point in 3D to the preview. May return point that is out of view.
    /// </summary>
    /// <returns>-1 is the first pixel (top left), 0 is center</returns>
    Point GetCorrespondingImagePointFrom3dPoint(Vec3 pointIn3D, ImageInfo image);

    /// <summary>
    /// Obtains ray corresponding to selected pixel in a given image. Ray is located in BriviNor Image space.
    /// </summary>
    Ray GetRayForPixel(Point pointOnImageInPixel, ImageInfo imageInfo);

    /// <summary>
    /// This is the transform for the camera with the correct distortions
    /// </summary>
    Matrix4 GetScannerCameraTransform(ImageInfo image);

    /// <summary>
    /// Pairs with GetScannerCameraTransform, which gives the camera transform with distortions.
    /// </summary>
    Matrix4 GetCameraToFinalPixelTransform(ImageInfo image);
}
