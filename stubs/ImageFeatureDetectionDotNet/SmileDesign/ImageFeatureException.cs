// Part E. Stand-in for the maker's ImageFeatureDetectionDotNet assembly, type ImageFeatureDetectionDotNet.SmileDesign.ImageFeatureException.
namespace ImageFeatureDetectionDotNet.SmileDesign;

public partial class ImageFeatureException : Exception
{
}
