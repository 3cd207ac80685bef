// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ImagePair: the colour and the near-infrared image taken at one
// scanner position (either may be null). The image metadata objects are types of the calling assembly and are kept as dynamic here.
namespace DentalBaseDotNet;

public partial class ImagePair : IDisposable
{
    public dynamic Color { get; private set; }
    public dynamic Niri { get; private set; }

    private ImagePair(object color, object niri) { Color = color; Niri = niri; }

    // A pair whose metadata image is chosen by the caller (may be null when neither image has a good position).
    public ImagePair(object color, object niri, object imageToUseMetadataOf) : this(color, niri) { _metadataImage = imageToUseMetadataOf; _metadataImageGiven = true; }
    private object _metadataImage;
    private readonly bool _metadataImageGiven;

    // A pair of the images that were given (null ones stay null); null when neither image is given.
    public static ImagePair CreateFromImagesWithGoodPositionMetadata(object color, object nearInfrared)
        => color == null && nearInfrared == null ? null : new ImagePair(color, nearInfrared);

    // The image whose position metadata is used for the pair: the colour image, else the near-infrared one.
    public dynamic ImageToUseMetadataOf => _metadataImageGiven ? _metadataImage : (object)Color ?? (object)Niri;

    // Metadata of the image of the given type (compared by enum name: "Color" or "NearInfrared"/"Niri").
    public dynamic GetImageMetadataForType(object imageType)
    {
        var name = imageType?.ToString() ?? "";
        if (name.IndexOf("Infrared", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("Niri", StringComparison.OrdinalIgnoreCase) >= 0) return Niri;
        return Color;
    }

    public void Dispose()
    {
        ((object)Color as IDisposable)?.Dispose();
        ((object)Niri as IDisposable)?.Dispose();
        Color = null; Niri = null; _metadataImage = null;
    }
}
