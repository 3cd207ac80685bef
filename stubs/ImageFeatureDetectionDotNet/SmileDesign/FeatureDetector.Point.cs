// Part E. Stand-in for the maker's ImageFeatureDetectionDotNet assembly, type ImageFeatureDetectionDotNet.SmileDesign.FeatureDetector+Point.
namespace ImageFeatureDetectionDotNet.SmileDesign;

public partial class FeatureDetector
{
    public partial class Point
    {
    }
}
