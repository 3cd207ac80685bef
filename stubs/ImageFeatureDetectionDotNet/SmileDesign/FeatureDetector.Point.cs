// Stand-in for the maker's ImageFeatureDetectionDotNet assembly, type ImageFeatureDetectionDotNet.SmileDesign.FeatureDetector+Point: a pixel position in a face image.
namespace ImageFeatureDetectionDotNet.SmileDesign;

public partial class FeatureDetector
{
    public partial class Point
    {
        public int x { get; }
        public int y { get; }
    }
}
