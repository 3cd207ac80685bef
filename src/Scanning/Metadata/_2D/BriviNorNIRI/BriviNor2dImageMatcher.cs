/*
 * Links 2D scan photos (color and near‑infrared pairs, each pair split into upper‑ and lower‑jaw
 * lists) to the 3D jaw model, in both directions. The constructor indexes every image to its
 * pair(s) and records which tags and image types have content. GetBestImage scores every candidate
 * pair against a point picked on the jaw and builds transforms that rotate and place the winning
 * images in the view. Other methods go from image pixel to 3D ray or tooth hit, or from 3D point
 * back to a pixel, using the jaw's TiltProjectMatrix and each image's camera and crop matrices.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.MathUtils;
using EvreNor.NativeStructs;
using EvreNor.Scanning.Gingiva;
using EvreNor.Scanning.Metadata._2D.Common;
using System.Windows;
using EvreNor.Scanning.Dlls;
using EvreNor.Scanning.Scanners;
using System.Windows.Media;
using EvreNor.Scanning.Wand;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

public class BriviNor2dImageMatcher : ImageMatcher, ICanProjectFromPreviewTo3D, IImageJawMatcher
{
	
	private IJaw jaw = null!;
	
	private readonly ImageTag upperJaw = new ImageTag("upperjaw", ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageTag.UpperJaw"]);
	private readonly ImageTag lowerJaw = new ImageTag("lowerjaw", ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageTag.LowerJaw"]);
	private readonly ImageTag goodPositionInfo = new ImageTag("goodpositioninfo", ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageTag.GoodPositionInfo"]);
	private List<ImageTag> availableImageTags = new List<ImageTag>();
	private List<ScannerCameraImageType> availableImageTypes = new List<ScannerCameraImageType>();
	
	/// <summary>
	/// Maps each color or NIRI ImageInfo to the pair(s) that hold it; a lookup rather than a
	/// dictionary, so an image absent from every pair gives an empty sequence instead of throwing.
	/// </summary>
	private readonly ILookup<ImageInfo, ImagePair> imgToPair;
	
	/// <summary>
	/// Rebuilt on each access, upper pairs first and then lower pairs; nothing here caches it.
	/// </summary>
	private IEnumerable<ImagePair> _allImagePairs => upperJawPairs.Concat(lowerJawPairs);
	private readonly IList<ImagePair> upperJawPairs = new List<ImagePair>();
	private readonly IList<ImagePair> lowerJawPairs = new List<ImagePair>();
	private readonly IReadOnlyList<double> RadialDistortionCoeffiecients;
	private readonly IReadOnlyList<double> TangentialDistortionCoefficients;
	
	/// <summary>
	/// Images whose metadata reports accurate position information; these back the goodPositionInfo
	/// tag.
	/// </summary>
	private readonly List<ImageMetadata> goodPositionImages = new List<ImageMetadata>();

	public BriviNor2dImageMatcher(IJaw jaw, ScanDataLoadResult data)
	{
		this.jaw = jaw;
		this.RadialDistortionCoeffiecients = data.RadialDistortionCoefficients;
		this.TangentialDistortionCoefficients = data.TangentialDistortionCoefficients;
		this.upperJawPairs = data.UpperJawImages ?? new List<ImagePair>();
		this.lowerJawPairs = data.LowerJawImages ?? new List<ImagePair>();
		// One entry per non‑null image in each pair, so a pair with both images contributes two
		// keys pointing at the same pair.
		imgToPair = (from pair in _allImagePairs
			from entry in GetImageEntries(pair)
			select entry)
			.ToLookup(entry => entry.Image, entry => entry.Pair);
		
		goodPositionImages.AddRange(_allImagePairs
			.SelectMany(pair => new []{pair.Color, pair.Niri})
			.Where(image => image != null && image.IsPositionInformationAccurate)
			.ToList());
		
		
		// Tags and types are only offered when some image backs them: upper, then lower, then good
		// position, then Color and NearInfrared in that order.
		if (upperJawPairs.Any())
			availableImageTags.Add(upperJaw);
		if (lowerJawPairs.Any())
			availableImageTags.Add(lowerJaw);
		if (goodPositionImages.Any())
			availableImageTags.Add(goodPositionInfo);
		if (_allImagePairs.Any(imagePair => imagePair.Color != null))
			availableImageTypes.Add(ScannerCameraImageType.Color);
		if (_allImagePairs.Any(imagePair => imagePair.Niri != null))
			availableImageTypes.Add(ScannerCameraImageType.NearInfrared);

		static IEnumerable<(ImageInfo Image, ImagePair Pair)> GetImageEntries(ImagePair pair)
		{
			if (pair.Color != null)
			{
				yield return (pair.Color.Img, pair);
			}
			if (pair.Niri != null)
			{
				yield return (pair.Niri.Img, pair);
			}
		}
	}

	/// <summary>
	/// Returns the list built in the constructor, not a copy.
	/// </summary>
	public override IList<ImageTag> GetAvailableImageTags()
	{
		return availableImageTags;
	}

	public override IList<ScannerCameraImageType> GetAvailableImageTypes()
	{
		return availableImageTypes;
	}

	public override ChosenImageGroup? GetBestImage(IScene scene, Vec3 jawIntersectPosition, ViewerObject jawIntersectObject)
	{
		return GetBestImage(scene, jawIntersectPosition, jawIntersectObject, GetAvailableImageTags());
	}

	/// <summary>
	/// Returns null when no pair projects the picked point into an image with its camera facing the
	/// viewer, and default (null) when the winning image's pixel-to-world matrix is degenerate;
	/// otherwise a group with one ChosenImage per image present in the winning pair.
	/// </summary>
	public override ChosenImageGroup? GetBestImage(IScene scene, Vec3 jawIntersectPosition, ViewerObject jawIntersectObject, IEnumerable<ImageTag> tagsToInclude)
	{
		if (scene == null)
		{
			throw new ArgumentException("scene is null");
		}

		// A click on a tooth narrows the search to that tooth's jaw when that jaw, or Any, was
		// requested. After upper narrows the list to {upperJaw}, the lower check finds neither
		// lowerJaw nor Any, so a part flagged both upper and lower stays upper.
		if (jawIntersectObject is ToothPart toothPart)
		{
			if (toothPart.IsUpper == true && (tagsToInclude.Contains(upperJaw) || tagsToInclude.Contains(ImageTag.Any)))
			{
				tagsToInclude = new[] { upperJaw };
			}

			if (toothPart.IsLower == true && (tagsToInclude.Contains(lowerJaw) || tagsToInclude.Contains(ImageTag.Any)))
			{
				tagsToInclude = new[] { lowerJaw };
			}
		}

		(ImagePair? imagePair, System.Windows.Point pointOnImage) bestMatch = FindBestMatch(scene, jawIntersectPosition, GetImagePairsForTags(tagsToInclude).ToList());
		if (bestMatch.imagePair != null)
		{
			Matrix4 jawToWorld = jaw.TiltProjectMatrix;
			ImageMetadata bestMatchImageMetadata = bestMatch.imagePair.ImageToUseMetadataOf!;
			// Chains undoing the crop/rotation, pixel-to-camera and camera-to-world so image
			// coordinates map into world space; both lambdas below capture this matrix and the
			// winning metadata.
			Matrix4 imageToWorld =  bestMatchImageMetadata.RegionOfInterestAndRotation.Inverse() * bestMatchImageMetadata.PixelToCamera * bestMatchImageMetadata.GetCamToWorld(jawToWorld);
			// A NaN, infinite, all‑zero or near‑singular matrix cannot give a usable rotation or
			// placement, so it is reported and no image is returned.
			if (double.IsNaN(imageToWorld.Det3) || imageToWorld.isNaN_Or_Infinity || imageToWorld.isZero || imageToWorld.Det3.IsAlmostZero())
			{
				ErrorReporting.HandleException(new Exception("briviNor2DImageMatcherGetBestImageGeneratedInvalidImageToWorldMatrix"), true, $"ImageName=\"{bestMatchImageMetadata.Img?.Path}\"");
				return default;
			}
			
			var images = new List<ChosenImage>();
			
			// Color image
			if (bestMatch.imagePair.Color?.Img is { } colorImage)
			{
				images.Add(new ChosenImage(
					colorImage,
					() =>
					{
						// The 2D rotation is the angle between the image X axis, projected onto
						// the view plane (normal ViewAxisRight × ViewAxisUp), and the screen's
						// right axis. Example: a projected axis perpendicular to ViewAxisRight
						// gives dot 0, acos 90°, then the sign of the cross product against the
						// view direction picks +90 or −90.
						Vec3 xAxisInWorldSpace = imageToWorld.MultDirMatrix(Vec3.AxisX);
						var planeProjection = new CPlane(scene.ViewAxisRight.Cross(scene.ViewAxisUp), Vec3.Zero);
						Vec3 imageXAxisProjected = planeProjection.projectVector(xAxisInWorldSpace);
						imageXAxisProjected.Normalize();

						Vec3 right = xAxisInWorldSpace.Cross(scene.ViewAxisRight).GetNormalized();
						double dirDot = right.Dot(-scene.ViewDirection);
						double dot = imageXAxisProjected.Dot(scene.ViewAxisRight);

						// Rounding can push the dot of two unit vectors slightly past ±1, where
						// Math.Acos returns NaN; clamping keeps the angle defined.
						if (dot < -1)
						{
							dot = -1;
						}
						else if (dot > 1)
						{
							dot = 1;
						}

						double angle = Math.Acos(dot) / Math.PI * 180;
						if (dirDot < 0)
						{
							angle = -angle;
						}

						// NaN can still reach here from NaN inputs; it is reported and the caller
						// gets a null transform.
						if (double.IsNaN(angle))
						{
							ErrorReporting.HandleException(new Exception("briviNor2DImageMatcherGetBestImageGeneratedNaNAngle"), true,
								$"ImageName=\"{bestMatchImageMetadata.Img?.Path}\"");
							return default;
						}

						return new RotateTransform(angle);
					},
					additionalImageIn3D =>
					{
						// The 3D image object's first vertex gives the plane's half‑extent in
						// world units; without it, or if it is NaN, the image is left
						// untransformed.
						if (additionalImageIn3D == null || additionalImageIn3D.ViewerObject.VertexCount == 0)
						{
							return Matrix4.Identity;
						}

						Vec3 imagePlaneSizeInWorld = additionalImageIn3D.ViewerObject.GetVertexAt(0).Position;

						if (imagePlaneSizeInWorld.isNaN)
						{
							return Matrix4.Identity;
						}

						Matrix4 regionOfInterestAndRotation = bestMatchImageMetadata.RegionOfInterestAndRotation;
						Matrix4 worldToCamera = bestMatchImageMetadata.GetWorldToCam(jawToWorld);
						var pointOnImage = new Vec3(bestMatch.pointOnImage.X, bestMatch.pointOnImage.Y, 0);
						System.Drawing.Size imageSize = bestMatchImageMetadata.Img.ImageSize;

						// Maps pixel coordinates onto the 3D image plane: half‑extent × 2 ÷ pixel
						// count is world units per pixel. Example: half‑extent x = 5 on a 1000 px
						// wide image gives 0.01 per pixel.
						Matrix4 withSize = Matrix4.Scaling(new Vec3((Math.Abs(imagePlaneSizeInWorld.x * 2) / imageSize.Width), (Math.Abs(imagePlaneSizeInWorld.y * 2) / imageSize.Height), 1)) * Matrix4.Translation(imagePlaneSizeInWorld);
						// Moving the matched pixel to the origin, taking only the rotation of the
						// pixel-to-world chain and then moving to jawIntersectPosition makes the
						// matched pixel sit on the picked jaw point.
						Matrix4 translate = Matrix4.Translation(-(withSize * pointOnImage));
						Matrix4 translateAndRotate = (regionOfInterestAndRotation.Inverse() * bestMatchImageMetadata.PixelToCamera * worldToCamera.Inverse()).GetRotationMatrix3();
						Matrix4 translateBack = Matrix4.Translation(jawIntersectPosition);
						Matrix4 transformationForNoScaling = translate * translateAndRotate * translateBack;

						// Origin and Z direction of the placed but unscaled image define a plane
						// through the jaw point; the image camera's optical axis is cut with it to
						// get the reference point for measuring scale.
						Vec3 camPos = transformationForNoScaling * new Vec3();
						Vec3 camDir = transformationForNoScaling * new Vec3(0, 0, 1) - camPos;

						Vec3 posAtImage = imageToWorld * new Vec3();
						Vec3 dirAtImage = imageToWorld * new Vec3(0, 0, 1) - posAtImage;
						var planeRay = new Ray(posAtImage, dirAtImage);
						var planeAtJawPoint = new CPlane(camDir, camPos);
						var pointToUseForScaling = new Vec3();
						planeRay.Intersect(planeAtJawPoint, ref pointToUseForScaling);
						double withFixedScaling = 1;

						// Steps of one world unit along the plane's two basis vectors, projected
						// back into the image and through withSize, show how large one world unit
						// appears on the image plane.
						Vec3 moveX = planeAtJawPoint.BasisVector0 * withFixedScaling;
						Vec3 moveY = planeAtJawPoint.BasisVector1 * withFixedScaling;

						Vec3 pointY = pointToUseForScaling + moveY;
						Vec3 pointX = pointToUseForScaling + moveX;

						System.Windows.Point projectedPoint0 = CalculatePointOnImage(pointToUseForScaling, worldToCamera, bestMatchImageMetadata.CameraToPixel, regionOfInterestAndRotation);
						System.Windows.Point projectedPoint1 = CalculatePointOnImage(pointX, worldToCamera, bestMatchImageMetadata.CameraToPixel, regionOfInterestAndRotation);
						System.Windows.Point projectedPoint2 = CalculatePointOnImage(pointY, worldToCamera, bestMatchImageMetadata.CameraToPixel, regionOfInterestAndRotation);

						Vec3 projectedVec0 = withSize * new Vec3(projectedPoint0.X, projectedPoint0.Y, 0);
						Vec3 projectedVec1 = withSize * new Vec3(projectedPoint1.X, projectedPoint1.Y, 0);
						Vec3 projectedVec2 = withSize * new Vec3(projectedPoint2.X, projectedPoint2.Y, 0);

						// The world step divided by its projected length is the scale that makes
						// the image match the model; X and Y are averaged. Example: if one unit
						// projects to 0.5 plane units in both directions, scale is 2. The
						// translation inside withSize cancels in these differences.
						double vectorX = moveX.Length / (projectedVec1 - projectedVec0).Length;
						double vectorY = moveY.Length / (projectedVec2 - projectedVec0).Length;
						double scale = (vectorX + vectorY) / 2;

						Matrix4 scaleMatrix = Matrix4.Scaling(new Vec3(scale, scale, 1));

						// Scaling comes after translate and before rotation, so it scales about
						// the matched pixel, which stays on the jaw point.
						return translate * scaleMatrix * translateAndRotate * translateBack;
					},
					ChosenImage.Chooser.HoverIn3D
				));
			}
			
			// Near-Infrared image
			if (bestMatch.imagePair.Niri?.Img is { } niriImage)
			{
				// Reuse the same transformation for image pairs for now
				images.Add(new ChosenImage(
					niriImage,
					() =>
					{
						Vec3 xAxisInWorldSpace = imageToWorld.MultDirMatrix(Vec3.AxisX);
						var planeProjection = new CPlane(scene.ViewAxisRight.Cross(scene.ViewAxisUp), Vec3.Zero);
						Vec3 imageXAxisProjected = planeProjection.projectVector(xAxisInWorldSpace);
						imageXAxisProjected.Normalize();

						Vec3 right = xAxisInWorldSpace.Cross(scene.ViewAxisRight).GetNormalized();
						double dirDot = right.Dot(-scene.ViewDirection);
						double dot = imageXAxisProjected.Dot(scene.ViewAxisRight);

						if (dot < -1)
						{
							dot = -1;
						}
						else if (dot > 1)
						{
							dot = 1;
						}

						double angle = Math.Acos(dot) / Math.PI * 180;
						if (dirDot < 0)
						{
							angle = -angle;
						}

						if (double.IsNaN(angle))
						{
							ErrorReporting.HandleException(new Exception("briviNor2DImageMatcherGetBestImageGeneratedNaNAngle"), true,
								$"ImageName=\"{bestMatchImageMetadata.Img?.Path}\"");
							return default;
						}

						return new RotateTransform(angle);
					},
					additionalImageIn3D =>
					{
						if (additionalImageIn3D == null || additionalImageIn3D.ViewerObject.VertexCount == 0)
						{
							return Matrix4.Identity;
						}

						Vec3 imagePlaneSizeInWorld = additionalImageIn3D.ViewerObject.GetVertexAt(0).Position;

						if (imagePlaneSizeInWorld.isNaN)
						{
							return Matrix4.Identity;
						}

						Matrix4 regionOfInterestAndRotation = bestMatchImageMetadata.RegionOfInterestAndRotation;
						Matrix4 worldToCamera = bestMatchImageMetadata.GetWorldToCam(jawToWorld);
						var pointOnImage = new Vec3(bestMatch.pointOnImage.X, bestMatch.pointOnImage.Y, 0);
						System.Drawing.Size imageSize = bestMatchImageMetadata.Img.ImageSize;

						Matrix4 withSize = Matrix4.Scaling(new Vec3((Math.Abs(imagePlaneSizeInWorld.x * 2) / imageSize.Width), (Math.Abs(imagePlaneSizeInWorld.y * 2) / imageSize.Height), 1)) * Matrix4.Translation(imagePlaneSizeInWorld);
						Matrix4 translate = Matrix4.Translation(-(withSize * pointOnImage));
						Matrix4 translateAndRotate = (regionOfInterestAndRotation.Inverse() * bestMatchImageMetadata.PixelToCamera * worldToCamera.Inverse()).GetRotationMatrix3();
						Matrix4 translateBack = Matrix4.Translation(jawIntersectPosition);
						Matrix4 transformationForNoScaling = translate * translateAndRotate * translateBack;

						Vec3 camPos = transformationForNoScaling * new Vec3();
						Vec3 camDir = transformationForNoScaling * new Vec3(0, 0, 1) - camPos;

						Vec3 posAtImage = imageToWorld * new Vec3();
						Vec3 dirAtImage = imageToWorld * new Vec3(0, 0, 1) - posAtImage;
						var planeRay = new Ray(posAtImage, dirAtImage);
						var planeAtJawPoint = new CPlane(camDir, camPos);
						var pointToUseForScaling = new Vec3();
						planeRay.Intersect(planeAtJawPoint, ref pointToUseForScaling);
						double withFixedScaling = 1;

						Vec3 moveX = planeAtJawPoint.BasisVector0 * withFixedScaling;
						Vec3 moveY = planeAtJawPoint.BasisVector1 * withFixedScaling;

						Vec3 pointY = pointToUseForScaling + moveY;
						Vec3 pointX = pointToUseForScaling + moveX;

						System.Windows.Point projectedPoint0 = CalculatePointOnImage(pointToUseForScaling, worldToCamera, bestMatchImageMetadata.CameraToPixel, regionOfInterestAndRotation);
						System.Windows.Point projectedPoint1 = CalculatePointOnImage(pointX, worldToCamera, bestMatchImageMetadata.CameraToPixel, regionOfInterestAndRotation);
						System.Windows.Point projectedPoint2 = CalculatePointOnImage(pointY, worldToCamera, bestMatchImageMetadata.CameraToPixel, regionOfInterestAndRotation);

						Vec3 projectedVec0 = withSize * new Vec3(projectedPoint0.X, projectedPoint0.Y, 0);
						Vec3 projectedVec1 = withSize * new Vec3(projectedPoint1.X, projectedPoint1.Y, 0);
						Vec3 projectedVec2 = withSize * new Vec3(projectedPoint2.X, projectedPoint2.Y, 0);

						double vectorX = moveX.Length / (projectedVec1 - projectedVec0).Length;
						double vectorY = moveY.Length / (projectedVec2 - projectedVec0).Length;
						double scale = (vectorX + vectorY) / 2;

						Matrix4 scaleMatrix = Matrix4.Scaling(new Vec3(scale, scale, 1));

						return translate * scaleMatrix * translateAndRotate * translateBack;
					},
					ChosenImage.Chooser.HoverIn3D
				));
			}

			return new ChosenImageGroup(images.ToArray());
		}

		return null;
	}

	/// <summary>
	/// The first pass takes only cameras facing the viewer; if none qualify, the second pass
	/// negates the dot product so cameras facing away are accepted instead.
	/// </summary>
	private (ImagePair? imagePair, System.Windows.Point pointOnImage) FindBestMatch(IScene scene, Vec3 jawIntersectPosition, IList<ImagePair> imagePairs)
	{
		(ImagePair? imagePair, System.Windows.Point pointOnImage) temp = FindBestMatch(scene, jawIntersectPosition, imagePairs, false);
		if (temp.imagePair == null)
		{
			temp = FindBestMatch(scene, jawIntersectPosition, imagePairs, true);
		}
		return temp;
	}

	private (ImagePair? imagePair, System.Windows.Point pointOnImage) FindBestMatch(IScene scene, Vec3 jawIntersectPosition, IList<ImagePair> imagePairs, bool flipCameraDotProduct)
	{
		Matrix4 jawToWorld = jaw.TiltProjectMatrix;
		Vec3 cameraForwardInWorldSpace = -scene.ViewDirection;

		// Pairs without metadata to use are skipped; each remaining pair is scored by where the
		// jaw point lands on its image.
		IEnumerable<(ImagePair?, System.Windows.Point point, double value)> possibleMatches = imagePairs.Where(imagePair => imagePair.ImageToUseMetadataOf != null).Select(imagePair =>
		{
			ImageMetadata image = imagePair.ImageToUseMetadataOf!;
			System.Windows.Point point = CalculatePointOnImage(jawIntersectPosition, image.GetWorldToCam(jawToWorld), image.CameraToPixel, image.RegionOfInterestAndRotation);
			return (imagePair, point, value: CalculateMatchValue(image, point));
		});

		(ImagePair?, System.Windows.Point point, double value) bestMatch = (null, default, -1);
		foreach ((ImagePair?, System.Windows.Point, double) match in possibleMatches)
		{
			if (match.Item3 > bestMatch.Item3)
			{
				bestMatch = match;
			}
		}

		// A best score still below zero means every candidate was rejected with −1 or there were
		// no candidates.
		if (bestMatch.Item3 < 0)
		{
			return (null, default);
		}

		return (bestMatch.Item1, bestMatch.point);

		double CalculateMatchValue(ImageMetadata image, System.Windows.Point pointOnImage)
		{
			// Camera forward is its −Z axis in world space, compared with the direction toward the
			// viewer; a negative dot means the camera faces away from the viewer.
			Vec3 cameraForward = image.GetCamToWorld(jawToWorld).MultDirMatrix(-Vec3.AxisZ);

			double dot = cameraForward.Dot(cameraForwardInWorldSpace);
			if (flipCameraDotProduct)
			{
				dot *= -1;
			}

			if (dot < 0)
			{
				// Camera looks away
				return -1;
			}

			System.Drawing.Size imageSize = image.Img.ImageSize;

			// Bounds are inclusive, so a point exactly on the right or bottom edge is still
			// accepted.
			if (pointOnImage.X < 0 || pointOnImage.X > imageSize.Width || pointOnImage.Y < 0 || pointOnImage.Y > imageSize.Height)
			{
				// Point projects outside of image
				return -1;
			}

			var exactScore = GetExactMatchScore();
			var angleScore = GetCameraForwardMatchScore();
			var positionScore = GetPositionMatchScore();

			// The sum of three weighted scores, each in [0, weight]: closeness to the image centre
			// (weight 1), camera alignment with the view (weight 2) and image position within 45
			// of the picked point (weight 1), so the best possible total is 4.
			return exactScore + angleScore + positionScore;

			double GetExactMatchScore()
			{
				// Distance from the image centre is measured against the half‑diagonal, so the
				// centre scores 1 and a corner scores 0.
				System.Windows.Point centerOfImage = new System.Windows.Point(imageSize.Width * 0.5, imageSize.Height * 0.5);
				System.Windows.Vector delta = centerOfImage - pointOnImage;
				System.Windows.Vector deltaMax = new System.Windows.Vector(imageSize.Width * 0.5, imageSize.Height * 0.5);
				double value = AbsoluteValue(delta.Length, deltaMax.Length, 1);
				return value;
			}

			double GetCameraForwardMatchScore()
			{
				// 1 − dot is 0 when the camera looks exactly along the view and 1 when
				// perpendicular, so full alignment earns the full weight 2.
				double camDot = AbsoluteValue(1 - dot, 1, 2);
				return camDot;
			}

			double GetPositionMatchScore()
			{
				double posDot = AbsoluteValue(image.GetApproximatePositionOfImageInWorld(jawToWorld).distanceTo(jawIntersectPosition), 45, 1);
				return posDot;
			}
		}

		// Clamps value/expectedMax into [0, 1], takes the square root and inverts it, so scores
		// fall fastest near zero. Example: value 11.25 with max 45 gives 0.25, root 0.5, inverted
		// 0.5, times weight 1 gives 0.5.
		double AbsoluteValue(double value, double expectedMax, double weight)
		{
			double clampedValue = Math.Min(Math.Max(0, value) / expectedMax, 1);
			double inverted = 1 - Math.Pow(clampedValue, 1/2d);
			return inverted * weight;
		}
	}
	
	/// <summary>
	/// Any tag selects both jaws; goodPositionInfo and other tags add no pairs here.
	/// </summary>
	private IEnumerable<ImagePair> GetImagePairsForTags(IEnumerable<ImageTag> tags)
	{
		IEnumerable<ImagePair> toUse = Array.Empty<ImagePair>();
		if (tags.Any(t => t.IsAny) || tags.Contains(upperJaw))
		{
			toUse = toUse.Concat(upperJawPairs);
		}
		if (tags.Any(t => t.IsAny) || tags.Contains(lowerJaw))
		{
			toUse = toUse.Concat(lowerJawPairs);
		}
		return toUse;
	}

	/// <summary>
	/// Returns a new set on each call. For goodPositionInfo, the accurate-position images of the
	/// requested type are added, even though that tag adds no pairs above.
	/// </summary>
	public override IReadOnlySet<ImageInfo> GetImagesForTag(ImageTag tag, ScannerCameraImageType type)
	{
		var images = new HashSet<ImageInfo>();
		foreach (ImagePair imagePair in GetImagePairsForTags(new []{tag}))
		{
			if (type == ScannerCameraImageType.Color && imagePair.Color != null)
			{
				images.Add(imagePair.Color.Img);
			}
			if (type == ScannerCameraImageType.NearInfrared && imagePair.Niri != null)
			{
				images.Add(imagePair.Niri.Img);
			}
		}
		if (tag.Equals(goodPositionInfo))
		{
			images.UnionWith(goodPositionImages.Select(metaData => metaData.Img).Where(image => image.ImageType == type));
		}
		return images;
	}

	
        /// <summary>
        /// Example: camera-space point (2, 4, 10) divides to (0.2, 0.4) before the pixel and crop
        /// matrices are applied; z = 0 gives infinite or NaN coordinates, and points behind the
        /// camera still get coordinates, which is why the match score checks camera direction
        /// separately.
        /// </summary>
        private System.Windows.Point CalculatePointOnImage(Vec3 pointInWorld, Matrix4 worldToCam, Matrix4 cameraToPixel, Matrix4 regionOfInterestAndRotation)
        {
            // NOTE: All vectors from start to end for clarity
            
            Vec3 pointInCameraSpace = worldToCam * pointInWorld;
            Vec3 pointProjectedOnCamPlane = new Vec3(pointInCameraSpace.x / pointInCameraSpace.z, pointInCameraSpace.y / pointInCameraSpace.z, 0);
            Vec3 distorted = ApplyDistortion(pointProjectedOnCamPlane);
            Vec3 pointInImage = cameraToPixel * distorted;
            Vec3 pointInImageAfterCrop = regionOfInterestAndRotation * pointInImage;
            return new System.Windows.Point(pointInImageAfterCrop.x, pointInImageAfterCrop.y);
        }
        

        /// <summary>
        /// Returns its input unchanged, so projection and ray building here follow a plain pinhole
        /// mapping.
        /// </summary>
        private Vec3 ApplyDistortion(Vec3 undistorted)
        {
            return undistorted;
        }
        private Vec3 RemoveDistortion(Vec3 distorted)
        {
	        return distorted;
        }

	/// <summary>
	/// Returns the color and NIRI images of every pair holding img, img included; an unknown image
	/// gives an empty set.
	/// </summary>
	public override IReadOnlySet<ImageInfo> GetImagesAtSamePosition(ImageInfo img)
	{
		return imgToPair[img].SelectMany(imagePair => new ImageInfo?[] { imagePair.Color?.Img, imagePair.Niri?.Img }).Where(imageInfo => imageInfo != null).ToHashSet();
	}



	public override string GetTagDescription()
	{
		return ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageTagDescription.Jaw"];
	}

	public Vec3 GetCorrespondingPointIn3D(IScene scene, System.Windows.Point pointOnImageInPixel, ImageInfo imageInfo, out ObjectPartInfo? objectPartInfo)
	{
		return GetCorrespondingPointIn3D(scene, pointOnImageInPixel, imageInfo, null, out objectPartInfo);
	}
	
	/// <summary>
	/// Returns the first hit from the scene ray cast, in the order castRay yields them, that is a
	/// tooth on the same jaw as the image and passes filter; with no such hit, objectPartInfo is
	/// null and the result is Vec3.NaN.
	/// </summary>
	public Vec3 GetCorrespondingPointIn3D(IScene scene, System.Windows.Point pointOnImageInPixel, ImageInfo imageInfo, Func<ToothPart, bool>? filter, out ObjectPartInfo? objectPartInfo)
	{
		if (scene == null)
		{
			throw new ArgumentException("scene is null");
		}
		
		Ray ray = GetRayForPixel(pointOnImageInPixel, imageInfo);
		// Assume that the one that appears as upper in ray cast, is upper in the side-wise probe as well.
		bool isUpper = upperJawPairs.Contains(imgToPair[imageInfo].FirstOrDefault());
		bool isLower = !isUpper;
		foreach (ObjectPartInfo partInfo in scene.castRay(ray, true, false, false, 0, 1000))
		{
			if (partInfo.obj is ToothPart toothPart)
			{
				if (isUpper == toothPart.IsUpper)
				{
					if (isLower == toothPart.IsLower)
					{
						if (filter == null || filter(toothPart))
						{
							objectPartInfo = partInfo;
							return partInfo.LocationGlobal;
						}
					}
				}
			}
		}
		
		objectPartInfo = null;
		return Vec3.NaN;
	}

	public Vec3 GetCorrespondingPointIn3D(IScene scene, System.Windows.Point pointOnImageInPixel, ImageInfo imageInfo)
	{
		return GetCorrespondingPointIn3D(scene, pointOnImageInPixel, imageInfo, out _);
	}
	

	/// <summary>
	/// Throws for an image not in any pair because of First(). The pixel is taken back through the
	/// crop and pixel-to-camera matrices, then the ray starts at the camera origin and points
	/// toward the camera‑space point at depth z = 1.
	/// </summary>
	public Ray GetRayForPixel(System.Windows.Point pointOnImageInPixel, ImageInfo imageInfo)
	{
		ImagePair imagePair = imgToPair[imageInfo].First();
		ImageMetadata metadata = imagePair.GetImageMetadataForType(imageInfo.ImageType);
		
		
		Vec3 pointOnSensor = metadata.RegionOfInterestAndRotation.Inverse() * new Vec3(pointOnImageInPixel.X, pointOnImageInPixel.Y, 0);
		Vec3 dir = metadata.PixelToCamera * pointOnSensor;
		Vec3 undistorted = RemoveDistortion(dir);
		
		
		Matrix4 camToWorld = metadata.GetCamToWorld(jaw);
		Vec3 camInWorldSpace = camToWorld * new Vec3(0, 0, 0);
		Vec3 rayDirInWorldSpace = camToWorld * new Vec3(undistorted.x, undistorted.y, 1) - camInWorldSpace;

		return new Ray(camInWorldSpace, rayDirInWorldSpace);
	}


	public Matrix4 GetScannerCameraTransform(ImageInfo image)
	{
		// An image with no pair or metadata is rejected with ArgumentException.
		ImageMetadata metadatForImage = GetMetadateForImage(image) ?? throw new ArgumentException(nameof(image));
		return metadatForImage.GetCamToWorld(jaw);
	}

	public Matrix4 GetCameraToFinalPixelTransform(ImageInfo image)
	{
		// Uses First() on the lookup, so an unknown image throws instead of returning a default
		// matrix.
		ImageMetadata dat = imgToPair[image].First().GetImageMetadataForType(image.ImageType);
		return dat.CameraToPixel * dat.RegionOfInterestAndRotation;
	}

	/// <summary>
	/// Upper is checked first, so an image present in both jaw lists reports Upper; each check
	/// builds a fresh set.
	/// </summary>
	public JawType GetVisibleJawInImage(ImageInfo image)
	{
		if (GetImagesForTag(upperJaw, image.ImageType).Contains(image))
		{
			return JawType.Upper;
		}
		
		if (GetImagesForTag(lowerJaw, image.ImageType).Contains(image))
		{
			return JawType.Lower;
		}

		return JawType.None;
	}

	/// <summary>
	/// An image with no metadata gives a point with NaN coordinates rather than throwing.
	/// </summary>
	public System.Windows.Point GetCorrespondingImagePointFrom3dPoint(Vec3 pointIn3D, ImageInfo image)
	{
		ImageMetadata? imageMetadata = GetMetadateForImage(image);
		if (imageMetadata != null)
		{
			return CalculatePointOnImage(pointIn3D, imageMetadata.GetWorldToCam(jaw), imageMetadata.CameraToPixel, imageMetadata.RegionOfInterestAndRotation);
		}
		return new System.Windows.Point(double.NaN, double.NaN);
	}

	/// <summary>
	/// Uses the first pair holding the image and its metadata for that image's type; returns null
	/// when no pair holds it.
	/// </summary>
	private ImageMetadata? GetMetadateForImage(ImageInfo imageInfo)
	{
		ImagePair imagePair = imgToPair[imageInfo].FirstOrDefault();
		return imagePair?.GetImageMetadataForType(imageInfo.ImageType);
	}

	/// <summary>
	/// Matches a path ending in a forward‑slash folder, a file name with trailing digits and an
	/// extension. Example: "scans/img12.png" gives "(#12)"; paths that do not match, for example
	/// with backslashes, are returned as they are.
	/// </summary>
	public override string GetImageFriendlyName(ImageInfo image)
	{
		var regex = new System.Text.RegularExpressions.Regex("(\\w+)\\/\\w+?(\\d+)\\.\\w+$");
		var match = regex.Match(image.Path);
		if (match.Success)
		{
			var index = int.Parse(match.Groups[2].Value);
			return $"(#{index})";
		}
		
		return image.Path;
	}


	/// <summary>
	/// An image with no metadata throws ArgumentException instead of returning a weight.
	/// </summary>
	public override double GetImagePositionWeight(ImageInfo image)
	{
		ImageMetadata? metadata = GetMetadateForImage(image);
		if (metadata == null)
		{
			throw new ArgumentException();
		}
		return metadata.PositionWeight;
	}

	/// <summary>
	/// Disposes every pair in both jaw lists; the matcher does not use them afterwards.
	/// </summary>
	public override void Dispose()
	{
		foreach (ImagePair imagePair in _allImagePairs)
		{
			imagePair.Dispose();
		}
	}


	
}
