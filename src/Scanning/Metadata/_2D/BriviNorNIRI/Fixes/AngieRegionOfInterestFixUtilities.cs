using System.Collections;
using System.Drawing;
using EvreNor.Common.EnumerableExtensions;
using EnumerableExtensions;
using EvreNor.Scanning.Metadata._2D.Common;
using EvreNor.Scanning.Metadata._2D.Helper;
using DentalConfig;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Fixes;

/// <summary>
/// Detects Angie camera images that were stored cropped to a fixed region of interest per camera.
/// </summary>
public static class AngieRegionOfInterestFixUtilities
{
    // [cameraId][xmin, xmax, ymin, ymax]
    private static int[,] RegionsOfInterest => new int[,] {
        //   from   to     from  to
        //   X      X      Y    Y
        { 49, 910, 55, 538 },
        { 0, 959, 0, 539 },
        { 60, 899, 0, 471 },
        { 47, 912, 0, 485 },
        { 41, 918, 0, 493 },
        { 57, 902, 64, 539 }
    };

    private static Size UncroppedAngieImageSize => new(960, 540); // 0-959, 0-539

    public static (int xMin, int xMax, int yMin, int yMax) GetRegionOfInterest(int cameraId)
    {
        // Only camera ids 0 to 5 have a region.
        if (cameraId is < 0 or > 5) throw new ArgumentException($"{nameof(cameraId)} value {cameraId} is out of range");

        return (RegionsOfInterest[cameraId, 0], RegionsOfInterest[cameraId, 1], RegionsOfInterest[cameraId, 2], RegionsOfInterest[cameraId, 3]);
    }

    private static Size GetExpectedCroppedImageSize(int cameraId)
    {
        var (xMin, xMax, yMin, yMax) = GetRegionOfInterest(cameraId);
        // Bounds are inclusive, hence the +1. Camera 0 gives 910-49+1 = 862 by 538-55+1 = 484.
        return new Size(xMax - xMin + 1, yMax - yMin + 1);
    }

    public interface IJawColorImage
    {
        string Url { get; }
        int CameraId { get; }
    }

    /// <summary>
    /// Returns true as soon as one image has its camera's cropped size. Any stops there, so later
    /// images are not loaded. Throws on non-webp, unreadable or unexpectedly sized images.
    /// </summary>
    public static bool DoesRequireAngieRegionOfInterestFix(
        IEnumerable<IJawColorImage> images,
        Func<string, Stream> fileLoader)
    {
        // When this is turned off in settings, the fix is never applied.
        if (!Config.ApplicationSettings.ScanCameraImages_briviNorImagesData_AttemptAngieRegionOfInterestFix) return false;
        if (images.IsNullOrEmpty()) return false;
        
        var result = images.Any(image =>
        {
            ArgumentNullException.ThrowIfNull(image);
            // Check that the input images are .webp images
            if (!image.Url.EndsWith(".webp")) throw new InvalidFileException("Expected Angie data to contain only webp images");
            
            var imageSize = WebPImageSizeReader.ReadImageSize(fileLoader(image.Url));
            if (!imageSize.HasValue) throw new InvalidFileException("Couldn't read webp image size");
            
            // Camera 1's cropped size equals the full frame, so its images always count as
            // uncropped.
            var expectedCroppedRectangle = GetExpectedCroppedImageSize(image.CameraId);

            // Uncropped images need no fix
            if (imageSize.Value == UncroppedAngieImageSize) 
                return false;
            
            
            // To be sure no other unknown scenario, the non cropped image size must be same as intersection of ROI and UncroppedAngieImageSize is the expected ROI
            // So we prefer to throw instead of returning false and just assuming it's uncropped.
            if (imageSize.Value != expectedCroppedRectangle) 
                throw new InvalidFileException("Data contains cropped images, but they appear to use a different Region of Interest than specified.");
            
            // Reached only when the image size equals its camera's cropped size.
            return true;
        });

        return result;
    }
}
