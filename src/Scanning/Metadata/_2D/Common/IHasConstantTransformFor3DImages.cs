namespace EvreNor.Scanning.Metadata._2D.Common;

/// <summary>
/// Provides information specific to a kind of scanner.
/// </summary>
public interface IHasConstantTransformFor3DImages
{
    /// <summary>
    /// Maps an image to the chosen image group it belongs to.
    /// </summary>
    ChosenImageGroup GetChosenImageFromImg(ImageInfo img);
}
