/*
 * Asynchronous face feature detection on wrapped bitmaps. It finds eye and mouth points and
 * computes an alignment matrix between a smile image and a retracted image, and each call is
 * cancellable and tagged with a request reason.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

namespace EvreNor.SmileDesign
{
	/// <summary>
	/// Disposable image wrapper; CreateFaceImage builds one from a Bitmap, and each detection call
	/// takes one as input.
	/// </summary>
	public interface IFaceImage : IDisposable
	{
		Bitmap Bitmap { get; }
		int Width { get; }
		int Height { get; }
	}

	public interface IImageFeatureDetector : IDisposable
	{
		Task<Point> DetectLeftEye(IFaceImage faceImage, CancellationToken cancellationToken, string requestReasonDescription);
		Task<Point> DetectRightEye(IFaceImage faceImage, CancellationToken cancellationToken, string requestReasonDescription);
		Task<Point[]> DetectMouth(IFaceImage faceImage, CancellationToken cancellationToken, string requestReasonDescription);
		Task<double[]> ComputeAlignmentMatrix(IFaceImage smileImage, IFaceImage retractedImage, CancellationToken cancellationToken, string requestReasonDescription);

		IFaceImage CreateFaceImage(Bitmap bitmap, string originalFileName, CancellationToken cancellationToken, string requestReasonDescription);
	}
}
