namespace EvreNor.Scanning.Metadata._2D.Common;

/// <summary>
/// Matches an image to the jaw by inspecting pixel content. Useful when image pixel values
/// don't match the jaw information in the <see cref="EvreNor.Store.GlobalDescriptor.FrameType"/> attribute.
///
/// The algorithm picks all pixels which are in range [red > green > blue]. These are pixels that
/// have a blood-red color. If there are points corresponding to the lower jaw in the image there are
/// more pixels with this color corresponding to the lower jaw. This way we determine the jaw we see in the
/// image.
/// </summary>
public interface IImageJawMatcher
{
    /// <summary>
    /// The result depends only on pixel content, so it can differ from the jaw recorded in
    /// FrameType.
    /// </summary>
    JawType GetVisibleJawInImage(ImageInfo image);
}
