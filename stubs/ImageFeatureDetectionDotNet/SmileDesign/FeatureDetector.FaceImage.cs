// Stand-in for the maker's ImageFeatureDetectionDotNet assembly, type ImageFeatureDetectionDotNet.SmileDesign.FeatureDetector+FaceImage: a photo prepared for detection (keeps its own copy of the bitmap).
using System.Drawing;

namespace ImageFeatureDetectionDotNet.SmileDesign;

public partial class FeatureDetector
{
    public partial class FaceImage : IDisposable
    {
        public FaceImage(Bitmap bitmap)
        {
            Bitmap = bitmap == null ? null : new Bitmap(bitmap);
        }

        private Bitmap Bitmap { get; set; }

        public void Dispose()
        {
            Bitmap?.Dispose();
            Bitmap = null;
        }
    }
}
