// Part E. Stand-in for the maker's ImageFeatureDetectionDotNet assembly, type ImageFeatureDetectionDotNet.SmileDesign.FeatureDetector+FaceImage.
namespace ImageFeatureDetectionDotNet.SmileDesign;

public partial class FeatureDetector
{
    public partial class FaceImage
    {
    }
}
