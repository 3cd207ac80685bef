using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace EvreNor.SmileDesign;

/// <summary>
/// ComputeAlignmentMatrix returns six doubles as a 2x3 row-major affine matrix. For m = [a, b, tx,
/// c, d, ty], a point (x, y) maps to (a·x + b·y + tx, c·x + d·y + ty), and the identity is [1, 0,
/// 0, 0, 1, 0]. Check for null before indexing. The detector is disposable, and every call takes a
/// CancellationToken and a reason text naming the image.
/// </summary>
public interface IImageFeatureDetector : IDisposable
{
    /// <summary>
    /// Computes the position of the person's left eye in the provided image file.
    /// Ideally, a High Resolution image is provided as input - as larger images
    /// tend to yield improved accuracy. Image files
    /// should be de-identified before passing them into this routine.
    /// </summary>
    /// <param name="faceImage">The input image</param>
    /// <param name="cancellationToken">To signal potential cancellation of this task</param>
    /// <param name="requestReasonDescription">Why this eye position has been requested from the <see cref="IImageFeatureDetector"/>, should be descriptive (e.g. "IMG_001.jpg")</param>
    /// <returns>The eye position</returns>
    Task<Point> DetectLeftEye(IFaceImage faceImage, CancellationToken cancellationToken, string requestReasonDescription);
    /// <summary>
    /// Computes the position of the person's right eye in the provided image file.
    /// Ideally, a High Resolution image is provided as input - as larger images
    /// tend to yield improved accuracy. Image files
    /// should be de-identified before passing them into this routine.
    /// </summary>
    /// <param name="faceImage">The input image</param>
    /// <param name="cancellationToken">To signal potential cancellation of this task</param>
    /// <param name="requestReasonDescription">Why this eye position has been requested from the <see cref="IImageFeatureDetector"/>, should be descriptive (e.g. "IMG_001.jpg")</param>
    /// <returns>The eye position</returns>
    Task<Point> DetectRightEye(IFaceImage faceImage, CancellationToken cancellationToken, string requestReasonDescription);
    /// <summary>
    /// Returns an array of mouth points rather than a single point. This contract does not fix the
    /// count, so check the length before indexing by position. As with the eye methods,
    /// requestReasonDescription should name the image.
    /// </summary>
    Task<Point[]> DetectMouth(IFaceImage faceImage, CancellationToken cancellationToken, string requestReasonDescription);
    /// <summary>
    /// Computes the alignment matrix between the provided reference image and the input image.
    /// The returned alignment matrix can be used to align both images.
    /// 
    /// This routine sometimes still yields sub-par results when trying to
    /// align the mouths of the models (i.e. to compare a dental aligner frame
    /// in a resting smiling state). This issue may couple with camera capture
    /// configurations that were never properly tested (e.g. using the camera
    /// in "Selfie"/"Portrait" mode). This issue may be coupled with de-identified
    /// face photographs. Capture protocols should be updated to ensure that
    /// images are captured using determined and known camera positions and
    /// settings.
    /// <br/>
    /// Ideally, a High Resolution image is provided as input - as larger images
    /// tend to yield improved accuracy. Image files
    /// should be de-identified before passing them into this routine.
    /// </summary>
    /// <param name="smileImage">The input image</param>
    /// <param name="retractedImage">The reference image</param>
    /// <param name="cancellationToken">To signal potential cancellation of this task</param>
    /// <param name="requestReasonDescription">Why this alignment matrix has been requested from the <see cref="IImageFeatureDetector"/>, should be descriptive (e.g. "IMG_001.jpg")</param>
    /// <returns>A 2x3 row-major matrix, or null if the matrix could not be calculated, or the operation has been cancelled before being able to compute the result</returns>
    Task<double[]?> ComputeAlignmentMatrix(IFaceImage smileImage, IFaceImage retractedImage, CancellationToken cancellationToken, string requestReasonDescription);
    /// <summary>
    /// Wraps a bitmap as an IFaceImage for the other methods. The result is disposable and the
    /// caller owns it.
    /// </summary>
    IFaceImage CreateFaceImage([SuppressMessage("UsedImplicitly", "UsedImplicitlyAttribute")] Bitmap bitmap, string originalFileName, CancellationToken cancellationToken, string requestReasonDescription);
}
