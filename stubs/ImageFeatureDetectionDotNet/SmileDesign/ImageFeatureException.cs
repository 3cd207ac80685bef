// Stand-in for the maker's ImageFeatureDetectionDotNet assembly, type ImageFeatureDetectionDotNet.SmileDesign.ImageFeatureException: a face feature could not be detected.
namespace ImageFeatureDetectionDotNet.SmileDesign;

public partial class ImageFeatureException : Exception
{
    public ImageFeatureException(string message) : base(message) { }
}
