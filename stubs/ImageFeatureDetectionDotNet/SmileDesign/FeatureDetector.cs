// Part E. Stand-in for the maker's ImageFeatureDetectionDotNet assembly, type ImageFeatureDetectionDotNet.SmileDesign.FeatureDetector.
namespace ImageFeatureDetectionDotNet.SmileDesign;

public partial class FeatureDetector
{
}
