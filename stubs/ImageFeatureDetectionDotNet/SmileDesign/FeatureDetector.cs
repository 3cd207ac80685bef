// Stand-in for the maker's ImageFeatureDetectionDotNet assembly, type ImageFeatureDetectionDotNet.SmileDesign.FeatureDetector: the face-landmark detector is a native library that is not rebuilt;
// every detection throws ImageFeatureException ("no detector available"), which the callers already handle as "nothing found".
using System.Drawing;

namespace ImageFeatureDetectionDotNet.SmileDesign;

public partial class FeatureDetector
{
    public void WarmUp(FaceImage image) => throw NotAvailable();

    public void GetLeftEye(FaceImage image, out int x, out int y) => throw NotAvailable();

    public void GetRightEye(FaceImage image, out int x, out int y) => throw NotAvailable();

    public Point[] GetMouth(FaceImage image) => throw NotAvailable();

    // Row-major 3x3 matrix mapping the first image onto the second.
    public double[] GetAlignmentMatrix(FaceImage from, FaceImage to) => throw NotAvailable();

    private static ImageFeatureException NotAvailable() => new ImageFeatureException("No face feature detector is available in this build.");
}
