using DentalConfig;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

/// <summary>
/// The colour and the near-infrared image taken at one scanner position; either may be null.
/// </summary>
public class ImagePair : IDisposable
{
    public ImagePair(ImageMetadata color, ImageMetadata niri, ImageMetadata imageToUseMetadataOf)
    {
        Color = color;
        Niri = niri;
        ImageToUseMetadataOf = imageToUseMetadataOf;
    }

    public ImageMetadata Color { get; }

    public ImageMetadata Niri { get; }

    /// <summary>
    /// The image whose position is used for the pair; null when neither image has an accurate one.
    /// </summary>
    public ImageMetadata ImageToUseMetadataOf { get; }

    /// <summary>
    /// Null when neither image is given. The position of the colour image is used when it is
    /// accurate, else that of the near-infrared one when it is accurate and the setting allows it.
    /// </summary>
    public static ImagePair CreateFromImagesWithGoodPositionMetadata(ImageMetadata color, ImageMetadata nearInfrared)
    {
        if (color == null && nearInfrared == null)
        {
            return null;
        }
        ImageMetadata goodPositionImage = color?.IsPositionInformationAccurate == true ? color
            : nearInfrared?.IsPositionInformationAccurate == true && Config.ApplicationSettings.ScanCameraImages_briviNorImagesData_CheckNiriForGoodPositionWeight ? nearInfrared
            : null;
        return new ImagePair(color, nearInfrared, goodPositionImage);
    }

    public ImageMetadata GetImageMetadataForType(Common.ScannerCameraImageType imageType) => imageType == Common.ScannerCameraImageType.NearInfrared ? Niri : Color;

    public void Dispose()
    {
        Color?.Dispose();
        Niri?.Dispose();
    }
}
