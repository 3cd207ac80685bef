/*
 * Manages a pair of photos, a "retracted" one and a "smile" one, for one shared FeatureDetector.
 * Each photo becomes a rotated bitmap and a face image, and the detector is warmed up on it in the
 * background. Once both photos are set, an alignment matrix between them is computed on a pool
 * thread. Eye and mouth queries run the detector on one photo and map its pixel results onto the
 * image part's corners in world space. Every detector call is made under a lock on the detector,
 * and replacing, rotating or disposing a photo first waits for pending tasks that read it.
 */
using DentalBaseDotNet;
using DentalConfig;
using ImageFeatureDetectionDotNet.SmileDesign;
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace EvreNor.SmileDesign {
	public class DetectionContext : IDisposable {
		private FeatureDetector _detector;
		private Image _retracted;
		private Image _smile;
		private bool _disposed;

		/// <summary>
		/// Started whenever both images are set. GetAlignmentMatrix caches its result in
		/// _alignmentMatrix, and that cache is cleared when an image is replaced or rotated.
		/// </summary>
		private Task<Matrix4> _alignmentMatrixTask;
		private Matrix4? _alignmentMatrix;

		private Task _warmUpRetractedTask;
		private Task _warmUpSmileTask;

		private bool IsAtLeastOneImageSet {
			get {
				return _retracted != null || _smile != null;
			}
		}


		public DetectionContext(FeatureDetector detector) : this(detector, null, null) {
		}

		public DetectionContext(FeatureDetector detector, Image2DPart retracted, Image2DPart smile) {
			_detector = detector;

			SetRetracted(retracted);
			SetSmile(smile);
		}

		public void SetRetracted(Image2DPart image) {
			if (_retracted != null) {
				// Passing the part already held keeps the existing image, its warm-up and any
				// cached matrix.
				if (_retracted.ImagePart == image) {
					return;
				}
				
				CleanUpImage(ref _retracted);
			}

			if (image != null) {
				AssignNewImage(ref _retracted, image, ref _warmUpRetractedTask);
					
				if (_smile != null) {
					StartComputeAlignmentMatrix();
				}
			}
		}

		public void SetSmile(Image2DPart image) {
			if (_smile != null) {
				if (_smile.ImagePart == image) {
					return;
				}

				CleanUpImage(ref _smile);
			}

			if (image != null) {
				AssignNewImage(ref _smile, image, ref _warmUpSmileTask);
					
				if (_retracted != null) {
					StartComputeAlignmentMatrix();
				}
			}
		}

		private void CleanUpImage(ref Image image) {
			// Pending warm-up and alignment tasks read this image's FaceImage, so they must finish
			// before it is disposed.
			WaitForAlignmentMatrixTask();
			WaitForWarmUpTasks();

			_alignmentMatrix = null;

			image.Dispose();
			image = null;
		}

		private void AssignNewImage(ref Image image, Image2DPart imagePart, ref Task warmUpTask) {
			image = new Image(imagePart);

			if (warmUpTask != null) {
				warmUpTask.Wait();
			}

			// Captured in a local so the task keeps using this image's FaceImage even if the field
			// is reassigned later.
			var faceImage = image.FaceImage;

			warmUpTask = Task.Run(() => {
				WarmUpImage(faceImage);
			});
		}

		private void WarmUpImage(FeatureDetector.FaceImage image) {
			lock (_detector) {
				try {
					_detector.WarmUp(image);
				} catch (ImageFeatureException) {
				}
			}
		}

		private void StartComputeAlignmentMatrix() {
			_alignmentMatrixTask = ComputeAlignmentMatrix();
		}

		private Task<Matrix4> ComputeAlignmentMatrix() {
			return Task.Run(() => {
				double[] alignment;

				lock (_detector) {
					// The fields are read when the task runs, not when it starts. This is why
					// every path that replaces either image waits for this task first.
					alignment = _detector.GetAlignmentMatrix(_smile.FaceImage, _retracted.FaceImage);
				}

				// The nine values go into a 4x4 matrix with z left as identity. a[0..2] fill the
				// first column in rows x, y and w, a[3..5] the second column, and a[6..8] the
				// fourth.
				return new Matrix4(
					alignment[0], alignment[3], 0, alignment[6],
					alignment[1], alignment[4], 0, alignment[7],
					0, 0, 1, 0,
					alignment[2], alignment[5], 0, alignment[8]
				);
			});
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			// Pending tasks are awaited first so neither image is disposed while a pool thread
			// still reads it.
			if (disposing && !_disposed) {
				WaitForAlignmentMatrixTask();
				WaitForWarmUpTasks();

				if (_smile != null) {
					_smile.Dispose();
				}

				if (_retracted != null) {
					_retracted.Dispose();
				}
			}

			_disposed = true;
		}

		public Vec3 GetLeftEye() {
			return GetEye(true);
		}

		public Vec3 GetRightEye() {
			return GetEye(false);
		}

		private Vec3 GetEye(bool left) {
			if (!IsAtLeastOneImageSet) {
				throw new InvalidOperationException("At least one image must be set.");
			}

			// Picks the smile image when the setting prefers it and it is set, or when no
			// retracted image exists. Example: with the setting false and both images set, the
			// retracted one is used.
			Image image = (Config.ApplicationSettings.SmileDesignEyeClickPreferSmileImage && _smile != null ||
			               _retracted == null) ? _smile : _retracted;

			int x, y;

			lock (_detector) {
				if (left) {
					_detector.GetLeftEye(image.FaceImage, out x, out y);
				} else {
					_detector.GetRightEye(image.FaceImage, out x, out y);
				}
			}

			return CalculateWorldPosition(image.ImagePart, image.Bitmap, x, y);
		}

		public Mouth GetMouth() {
			if (_smile == null) {
				throw new InvalidOperationException("Smile image must be set.");
			}

			FeatureDetector.Point[] points;

			lock (_detector) {
				points = _detector.GetMouth(_smile.FaceImage);
			}

			var vertices = new Vec3[points.Length];

			for (int i = 0; i < points.Length; i++) {
				vertices[i] = CalculateWorldPosition(_smile.ImagePart, _smile.Bitmap, points[i].x, points[i].y);
			}

			return new Mouth(vertices);
		}

		public Matrix4 GetAlignmentMatrix() {
			if (_smile == null ||  _retracted == null) {
				throw new InvalidOperationException("Both images must be set.");
			}

			if (!_alignmentMatrix.HasValue) {
				try {
					_alignmentMatrix = _alignmentMatrixTask.Result;
					_alignmentMatrixTask = null;
				} catch (AggregateException ex) {
					// A lone ImageFeatureException is rethrown unwrapped with its original stack
					// trace, and any other failure as the AggregateException. Either way the task
					// stays stored.
					if (ex.InnerExceptions.Count == 1 && ex.InnerException is ImageFeatureException) {
						ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
					}

					throw;
				}
			}

			return _alignmentMatrix.Value;
		}

		public void NotifyRotationChanged(bool smileElseRetracted) {
			Image image = smileElseRetracted ? _smile : _retracted;
			if (image == null) {
				return;
			}
			
			WaitForAlignmentMatrixTask();
			WaitForWarmUpTasks();
			
			var imagePart = image.ImagePart;
			image.Dispose();

			// The image is rebuilt from the same part so its bitmap reflects the part's current
			// rotation. No new warm-up is started for it.
			image = new Image(imagePart);

			if (smileElseRetracted) {
				_smile = image;
			} else {
				_retracted = image;
			}

			if (_retracted != null && _smile != null) {
				_alignmentMatrix = null;
				StartComputeAlignmentMatrix();
			}
		}

		private void WaitForWarmUpTasks() {
			if (_warmUpSmileTask != null) {
				_warmUpSmileTask.Wait();
			}

			if (_warmUpRetractedTask != null) {
				_warmUpRetractedTask.Wait();
			}
		}

		private void WaitForAlignmentMatrixTask() {
			if (_alignmentMatrixTask != null) {
				try {
					// This blocks on the task and caches its result. A detector failure clears the
					// task so it is not awaited again, while other exceptions propagate.
					GetAlignmentMatrix();
				} catch (ImageFeatureException) {
					_alignmentMatrixTask = null;
				}
			}
		}

		/// <summary>
		/// v0 is the origin, v0→v1 spans the bitmap height and v0→v2 its width. Example: in a
		/// 200×100 bitmap, pixel (50,25) gives Lerp(v0,v1,0.25) + (v2−v0)·0.25.
		/// </summary>
		private static Vec3 CalculateWorldPosition(Image2DPart part, Bitmap bitmap, int x, int y) {
			Vec3 v0, v1, v2, v3;

			part.CalculateCorners(true, out v0, out v1, out v2, out v3);

			Vec3 offset = (v2 - v0) * ((double)x / bitmap.Width);

			return Vec3.Lerp(v0, v1, y / (double)bitmap.Height) + offset;
		}

		public class Mouth {
			public const int IndexOfLeftMouthCorner = 0;
			/// <summary>
			/// Indices into the detector's mouth points, so the corner properties throw if fewer
			/// than five vertices were returned.
			/// </summary>
			public const int IndexOfRightMouthCorner = 4;

			public Vec3[] Vertices { get; private set; }

			public Vec3 LeftMouthCorner {
				get { return Vertices[IndexOfLeftMouthCorner]; }
			}

			public Vec3 RightMouthCorner {
				get { return Vertices[IndexOfRightMouthCorner]; }
			}

			internal Mouth(Vec3[] vertices) {
				Vertices = vertices;
			}
		}

		private class Image : IDisposable {
			private bool _disposed;

			public Image2DPart ImagePart { get; private set; }
			public FeatureDetector.FaceImage FaceImage { get; private set; }
			public Bitmap Bitmap { get; private set; }


			public Image(Image2DPart imagePart) {
				ImagePart = imagePart;

				// Texture 0 is saved and then rotated or flipped to match the part. Detector pixel
				// coordinates and the width and height used by CalculateWorldPosition therefore
				// refer to the oriented bitmap.
				Bitmap = ITexture.SaveToBitmap(imagePart.Viewer, imagePart.GetTexture(0), false);
				Bitmap.RotateFlip(Utility.RotateFlipTypeFromImage(imagePart));

				FaceImage = new FeatureDetector.FaceImage(Bitmap);
			}

			protected virtual void Dispose(bool disposing) {
				if (_disposed) {
					return;
				}

				if (disposing) {
					// The FaceImage is released before the Bitmap it was built from. The finalizer
					// path skips both because they are managed objects.
					FaceImage.Dispose();
					Bitmap.Dispose();
				}

				_disposed = true;
			}

			public void Dispose() {
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			~Image() {
				Dispose(false);
			}
		}
	}
}
