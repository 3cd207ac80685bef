/*
 * Matches 2D scanner photos (color and near-infrared pairs for the upper and lower jaw) to points
 * on the 3D jaw model, and maps the other way from image pixels back to 3D. The constructor copies
 * camera matrices and image pairs from the load result and builds the lookup tables, tag list and
 * type list that every other method reads. GetBestImage scores each candidate pair against the
 * current view and the point being pointed at, then returns delegates that rotate and place the
 * chosen image in the viewer. The pixel-to-3D methods undo the region-of-interest and camera
 * matrices, then cast a ray through the jaw scene. CalculatePointOnImage runs the same chain
 * forward, from jaw space to pixels.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.MathUtils;
using EvreNor.Scanning.Metadata._2D.Common;
using EvreNor.Scanning.Metadata._2D.ImageHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI
{
    public class BriviNor2dImageMatcher : ImageMatcher, ICanProjectFromPreviewTo3D, IImageJawMatcher
    {
        /// <summary>
        /// Upper pairs always come before lower pairs here, so any "first match" search over all
        /// pairs prefers the upper jaw.
        /// </summary>
        private IEnumerable<ImagePair> _allImagePairs
        {
            get { return upperJawPairs.Concat(lowerJawPairs); }
        }

        /// <summary>
        /// Supplies the tilt/projection matrix and camera-to-jaw transforms each time a method
        /// runs, so results follow the jaw's current pose.
        /// </summary>
        private IJaw jaw;
        /// <summary>
        /// The upper, lower and good-position tags are compared by reference or Equals in the
        /// lookups below, so callers must pass back these same instances or equal ones.
        /// </summary>
        private readonly ImageTag upperJaw = new ImageTag("upperjaw", ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageTag.UpperJaw"]);
        private readonly ImageTag lowerJaw = new ImageTag("lowerjaw", ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageTag.LowerJaw"]);
        private readonly ImageTag goodPositionInfo = new ImageTag("goodpositioninfo", ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageTag.GoodPositionInfo"]);

        /// <summary>
        /// Filled once in the constructor, only with tags that have at least one image behind them.
        /// </summary>
        private List<ImageTag> availableImageTags = new List<ImageTag>();
        private List<ScannerCameraImageType> availableImageTypes = new List<ScannerCameraImageType>();
        private readonly IList<ImagePair> upperJawPairs = new List<ImagePair>();
        private readonly IList<ImagePair> lowerJawPairs = new List<ImagePair>();
        /// <summary>
        /// Holds each color or NIRI image whose position data is marked accurate; an image appears
        /// here as well as in its jaw's pair list.
        /// </summary>
        private readonly List<ImageMetadata> goodPositionImages = new List<ImageMetadata>();
        /// <summary>
        /// Maps both the color and the NIRI ImageInfo of a pair to that pair, so either image leads
        /// to its sibling and its metadata.
        /// </summary>
        private readonly Dictionary<ImageInfo, ImagePair> imgToPair = new Dictionary<ImageInfo, ImagePair>();

        private int ImageWidth; // In floating point pixels
        private int ImageHeight; // In floating point pixels
        /// <summary>
        /// Maps normalized camera coordinates (x/z, y/z) to pixels; PixelToCamera is its inverse,
        /// computed once so the pixel-to-3D paths skip the inversion.
        /// </summary>
        private Matrix4 CameraToPixel;
        private Matrix4 PixelToCamera;
        /// <summary>
        /// Set from the first image's size; every image is scored against this one center, so all
        /// images are taken to share that size.
        /// </summary>
        private Vec3 ImageCenter; // In floating point pixels
        private IList<double> RadialDistortionCoeffiecients;
        private IList<double> TangentialDistortionCoefficients;
        /// <summary>
        /// Applied after CameraToPixel to turn sensor pixels into the stored image's pixels; the
        /// reverse paths undo it first.
        /// </summary>
        private Matrix4 ROIAndRotation;
        private Matrix4 MeshCoordinatesToJsonCoordinates;

        public BriviNor2dImageMatcher(IJaw jaw, ScanDataLoadResult data)
        {
            this.jaw = jaw;
            MeshCoordinatesToJsonCoordinates = data.Matrices.MeshCoordinatesToJsonCoordinates;
            CameraToPixel = data.Matrices.CameraToPixel;
            PixelToCamera = CameraToPixel.Inverse();
            ROIAndRotation = data.Matrices.RegionOfInterestAndRotation;
            RadialDistortionCoeffiecients = data.Matrices.RadialDistortionCoefficients;
            TangentialDistortionCoefficients = data.Matrices.TangentialDistortionCoefficients;
            upperJawPairs = data.UpperJawImages ?? new List<ImagePair>();
            lowerJawPairs = data.LowerJawImages ?? new List<ImagePair>();
            // Duplicate ImageInfo keys would make ToDictionary throw, so each image object must
            // belong to only one pair.
            imgToPair = _allImagePairs.SelectMany(pair =>
                {
                    var pairs = new List<(ImageInfo, ImagePair)>(2);
                    if (pair.Color != null)
                    {
                        pairs.Add((pair.Color.Img, pair));
                    }
                    if (pair.Niri != null)
                    {
                        pairs.Add((pair.Niri.Img, pair));
                    }
                    return pairs;
                })
                .ToDictionary(entry => entry.Item1, entry => entry.Item2);
            goodPositionImages.AddRange(_allImagePairs.SelectMany(pair => new[] { pair.Color, pair.Niri })
                                                      .Where(image => image != null && image.IsPositionInformationAccurate)
                                                      .ToList());
            // Only the first pair's bitmap sets the size; if it is not a BitmapSource, width and
            // height stay 0 and the center is (0, 0).
            ImagePair imagePair = _allImagePairs.FirstOrDefault();
            ImageMetadata img = imagePair?.Color ?? imagePair?.Niri;
            if (img?.Img?.ImageSource is System.Windows.Media.Imaging.BitmapSource source)
            {
                ImageWidth = source.PixelWidth;
                ImageHeight = source.PixelHeight;
            }

            ImageCenter = new Vec3((double)ImageWidth / 2.0, (double)ImageHeight / 2.0, 0.0);

            if (upperJawPairs.Any())
            {
                availableImageTags.Add(upperJaw);
            }
            if (lowerJawPairs.Any())
            {
                availableImageTags.Add(lowerJaw);
            }
            if (goodPositionImages.Any())
            {
                availableImageTags.Add(goodPositionInfo);
            }

            // A type is offered only when at least one pair carries an image of that kind.
            if (_allImagePairs.Any(imagePair => imagePair.Color != null))
            {
                availableImageTypes.Add(ScannerCameraImageType.Color);
            }

            if (_allImagePairs.Any(imagePair => imagePair.Niri != null))
            {
                availableImageTypes.Add(ScannerCameraImageType.NearInfrared);
            }
        }

        public override IList<ImageTag> GetAvailableImageTags()
        {
            return availableImageTags;
        }

        public override IList<ScannerCameraImageType> GetAvailableImageTypes()
        {
            return availableImageTypes;
        }

        /// <summary>
        /// Searching with every available tag lets both jaws compete when the caller gives no
        /// filter.
        /// </summary>
        public override ChosenImageGroup GetBestImage(IScene scene, Vec3 jawIntersectPosition, ViewerObject jawIntersectObject)
        {
            return GetBestImage(scene, jawIntersectPosition, jawIntersectObject, GetAvailableImageTags());
        }

        public override ChosenImageGroup GetBestImage(IScene scene, Vec3 jawIntersectPosition, ViewerObject jawIntersectObject, IEnumerable<ImageTag> tagsToInclude)
        {
            if (scene == null) throw new ArgumentException("scene is null");

            //If the jaw intersect object is of type ToothPart, we use it to improve the result:
            // We might be able to use the tooth in focus to restrict which tags we search.
            ToothPart jawToothPart = jawIntersectObject as ToothPart;
            // A tooth under the pointer narrows the search to its own jaw, but only when the
            // caller's tags already allowed that jaw or Any; otherwise the caller's tags stay as
            // given.
            if (jawToothPart != null)
            {
                //If we are pointing to a upper tooth, we want upper images
                if (jawToothPart.IsUpper == true)
                {
                    if (tagsToInclude.Contains(upperJaw) || tagsToInclude.Contains(ImageTag.Any))
                    {
                        tagsToInclude = new[] { upperJaw };
                    }
                }

                //If we are pointing to a lower tooth, we want lower images
                if (jawToothPart.IsLower == true)
                {
                    // When the upper check above has already replaced the tags with just the upper
                    // tag, this test fails, so a part flagged both upper and lower keeps the upper
                    // jaw.
                    if (tagsToInclude.Contains(lowerJaw) || tagsToInclude.Contains(ImageTag.Any))
                    {
                        tagsToInclude = new[] { lowerJaw };
                    }
                }
            }

            ImagePair bestMatchImagePair = null;
            Vec3 bestMatchPointOnImage = new Vec3();
            // The negated view direction points toward the viewer; it is turned into the
            // image-metadata frame so it can be compared with each image's RotationVector.
            Vec3 upDir = -scene.ViewDirection;
            Matrix4 jawToJsonMatrix = jaw.TiltProjectMatrix;
            // Undoes the jaw's tilt/projection and then applies mesh-to-JSON, mapping the model
            // frame into the frame the image poses are stored in.
            jawToJsonMatrix = jawToJsonMatrix.Inverse() * MeshCoordinatesToJsonCoordinates;
            Vec3 upDirJawCoords = (jawToJsonMatrix.GetRotationMatrix3() * upDir).GetNormalized(out _);

            // Pixels of offset from the image center that cost as much as a full unit of
            // misalignment in the score below.
            double prioritizeImageTowardsFocus = 600.0;
            double distanceToChosenImage = double.PositiveInfinity;
            Matrix4 jawTiltProjectMatrix = jaw.TiltProjectMatrix;

            foreach (ImagePair imagePair in GetImagePairsForTags(tagsToInclude))
            {
                ImageMetadata image = imagePair.ImageToUseMetadataOf;
                if (image != null)
                {
                    // Projects the pointed-at jaw point into this image's pixels, so the score can
                    // measure how far from the center it lands.
                    Vec3 pointOnImage = CalculatePointOnImage(jawIntersectPosition, image.GetJawToCam(jawTiltProjectMatrix));

                    double normalsAreAligned = image.RotationVector.Dot(upDirJawCoords);
                    double distanceInPixelsFromCenter = pointOnImage.distanceTo(ImageCenter);
                    double distanceInModelFromPoint = image.GetApproximatePositionOfImageOnJaw(jawTiltProjectMatrix).distanceTo(jawIntersectPosition);
                    // Used to prefer images that are closer to where we are pointing
                    double preferCloseImages = distanceInModelFromPoint < 18 ? 0 : distanceInModelFromPoint / 45.0;

                    //Trade between how straight the camera is and how close the RayPoint is to the center of the image
                    double chosenWeight = 1.0
                                        - normalsAreAligned
                                        + distanceInPixelsFromCenter / prioritizeImageTowardsFocus
                                        + preferCloseImages;
                    // Lower weight wins; for example alignment 0.9, 300 px from center and 10
                    // units away give 1 - 0.9 + 0.5 + 0 = 0.6. Strict less-than keeps the earlier
                    // pair on ties.
                    if (chosenWeight < distanceToChosenImage)
                    {
                        distanceToChosenImage = chosenWeight;
                        bestMatchImagePair = imagePair;
                        bestMatchPointOnImage = pointOnImage;
                    }
                }
            }

            if (bestMatchImagePair != null)
            {
                ImageMetadata bestMatchImageMetadata = bestMatchImagePair.ImageToUseMetadataOf;

                // Chains the inverses of ROI, camera-to-pixel and jaw-to-camera to map image
                // pixels back into the jaw space of the scene.
                Matrix4 imageToWorld = ROIAndRotation.Inverse() * CameraToPixel.Inverse() * bestMatchImageMetadata.GetJawToCam(jawTiltProjectMatrix).Inverse();
                // A singular, zero or non-finite matrix cannot place the image, so the failure is
                // reported with the image path and no image is returned.
                if (double.IsNaN(imageToWorld.Det3) ||
                    imageToWorld.isNaN_Or_Infinity ||
                    imageToWorld.isZero ||
                    imageToWorld.Det3.IsAlmostZero())
                {
                    ErrorReporting.HandleException(new Exception("briviNor2DImageMatcherGetBestImageGeneratedInvalidImageToWorldMatrix"), true, "ImageName=\"" + bestMatchImageMetadata.Img?.Path + "\"");
                    return null;
                }

                // Evaluated later by the viewer, so it reads the scene's view axes as they are at
                // call time rather than when the image was chosen.
                Func<RotateTransform> getCurrentRotation = () =>
                {
                    Vec3 AxisXInWorld = imageToWorld.MultDirMatrix(Vec3.AxisX);

                    // The plane is perpendicular to the view direction, which is the cross product
                    // of the right and up axes, and passes through the origin.
                    CPlane viewPlane = new CPlane(scene.ViewAxisRight.Cross(scene.ViewAxisUp), Vec3.Zero);

                    Vec3 XProjectedoOnviewPlane = viewPlane.projectVector(AxisXInWorld);
                    XProjectedoOnviewPlane.Normalize();
                    Vec3 upDirDir = AxisXInWorld.Cross(scene.ViewAxisRight).GetNormalized();
                    double dotOfUp = upDirDir.Dot(-scene.ViewDirection);

                    // Rounding can push the dot product slightly outside [-1, 1], where Acos
                    // returns NaN, so it is clamped first.
                    double dotX = XProjectedoOnviewPlane.Dot(scene.ViewAxisRight);
                    if (dotX < -1)
                        dotX = -1;
                    else if (dotX > 1)
                        dotX = 1;
                    // Acos gives only 0 to 180 degrees; the sign comes from whether the image X
                    // axis crossed with view-right points toward the viewer.
                    double currentAngleInX = Math.Acos(dotX) / Math.PI * 180;
                    if (dotOfUp < 0)
                        currentAngleInX = -currentAngleInX;
                    // A NaN angle is reported with the image path and yields a null rotation
                    // instead of a transform.
                    if (double.IsNaN(currentAngleInX))
                    {
                        ErrorReporting.HandleException(
                            new Exception("briviNor2DImageMatcherGetBestImageGeneratedNaNAngle"),
                            true,
                            "ImageName=\"" + bestMatchImageMetadata.Img?.Path + "\"");
                        return null;
                    }
                    return new RotateTransform(currentAngleInX);
                };

                // Builds a matrix that puts the 3D image quad so the chosen pixel sits on the
                // intersection point, turned like the camera and scaled to the model's size there.
                Func<ScanDataAdditionalImageIn3D, Matrix4> getCurrentTransformation = additionalImage =>
                {
                    // Without a quad, or with one that has no vertices, there is no size to fit
                    // the image to, so no transform is applied.
                    if (additionalImage == null || additionalImage.ViewerObject.VertexCount == 0)
                    {
                        return Matrix4.Identity;
                    }

                    // The first vertex is taken as the quad's corner; the quad is taken to be
                    // centered on the origin, so twice its coordinates give its full width and
                    // height.
                    Vec3 cornerPosition = additionalImage.ViewerObject.GetVertexAt(0).Position;
                    if (cornerPosition.isNaN)
                    {
                        return Matrix4.Identity;
                    }

                    Matrix4 jawToCam = bestMatchImageMetadata.GetJawToCam(jawTiltProjectMatrix);
                    Vec3 pointOnImage = bestMatchPointOnImage;
                    // Scales pixels to quad units, then offsets by the corner: with corner x = -10
                    // and width 640, pixel 0 maps to -10 and pixel 640 to 10.
                    Matrix4 pixelToViewer = Matrix4.Scaling(new Vec3(Math.Abs(cornerPosition.x * 2.0) / ImageWidth, Math.Abs(cornerPosition.y * 2.0) / ImageHeight, 1.0)) * Matrix4.Translation(cornerPosition);
                    // Shifts the quad so the chosen pixel lands on its origin before it is rotated
                    // and moved.
                    Matrix4 centerOnPoint = Matrix4.Translation(-(pixelToViewer * pointOnImage));
                    Matrix4 imageRotation = (ROIAndRotation.Inverse() * CameraToPixel.Inverse() * jawToCam.Inverse()).GetRotationMatrix3();
                    Matrix4 moveToIntersection = Matrix4.Translation(jawIntersectPosition);
                    // Applied left to right: center on the pixel, rotate into the camera's
                    // orientation, then move to the pointed-at jaw point.
                    Matrix4 placement = centerOnPoint * imageRotation * moveToIntersection;

                    // The placed quad's plane is found by pushing its origin and unit Z through
                    // the placement.
                    Vec3 planeOrigin = placement * new Vec3(0.0, 0.0, 0.0);
                    Vec3 planeNormal = placement * new Vec3(0.0, 0.0, 1.0) - planeOrigin;
                    Vec3 cameraOrigin = imageToWorld * new Vec3(0.0, 0.0, 0.0);
                    Vec3 cameraDirection = imageToWorld * new Vec3(0.0, 0.0, 1.0) - cameraOrigin;
                    // The camera's optical axis, taken through imageToWorld, is hit against that
                    // plane to find where the image plane meets the camera's line of sight.
                    Ray cameraRay = new Ray(cameraOrigin, cameraDirection);
                    CPlane imagePlane = new CPlane(planeNormal, planeOrigin);
                    Vec3 intersection = new Vec3(0.0, 0.0, 0.0);
                    cameraRay.Intersect(imagePlane, ref intersection);

                    // One-unit steps along the plane's two basis vectors are projected into the
                    // image to measure how many model units one viewer unit covers.
                    double stepLength = 1.0;
                    Vec3 stepX = imagePlane.BasisVector0 * stepLength;
                    Vec3 stepY = imagePlane.BasisVector1 * stepLength;
                    Vec3 pointX = intersection + stepX;
                    Vec3 pointY = intersection + stepY;

                    Vec3 intersectionOnImage = CalculatePointOnImage(intersection, jawToCam);
                    Vec3 pointXOnImage = CalculatePointOnImage(pointX, jawToCam);
                    Vec3 pointYOnImage = CalculatePointOnImage(pointY, jawToCam);
                    Vec3 intersectionInViewer = pixelToViewer * intersectionOnImage;
                    Vec3 pointXInViewer = pixelToViewer * pointXOnImage;
                    Vec3 pointYInViewer = pixelToViewer * pointYOnImage;

                    // Each scale is model length over viewer length for the same step; the two are
                    // averaged, so one uniform scale is used in X and Y.
                    double scaleX = stepX.Length / (pointXInViewer - intersectionInViewer).Length;
                    double scaleY = stepY.Length / (pointYInViewer - intersectionInViewer).Length;
                    double scale = (scaleX + scaleY) / 2.0;
                    Matrix4 scaling = Matrix4.Scaling(new Vec3(scale, scale, 1.0));

                    // Same order as the placement, with the measured scale added after centering,
                    // so the scale is applied in the quad's own plane.
                    return centerOnPoint * scaling * imageRotation * moveToIntersection;
                };

                List<ChosenImage> chosenImages = new List<ChosenImage>();
                // The color and NIRI images of the winning pair share one rotation and one
                // transform, so both line up the same way in 3D.
                if (bestMatchImagePair.Color?.Img != null)
                {
                    chosenImages.Add(new ChosenImage(bestMatchImagePair.Color.Img, getCurrentRotation, getCurrentTransformation, ChosenImage.Chooser.HoverIn3D));
                }
                if (bestMatchImagePair.Niri?.Img != null)
                {
                    chosenImages.Add(new ChosenImage(bestMatchImagePair.Niri.Img, getCurrentRotation, getCurrentTransformation, ChosenImage.Chooser.HoverIn3D));
                }

                return new ChosenImageGroup(chosenImages.ToArray());
            }

            return null;
        }

        /// <summary>
        /// A tag marked Any adds both jaws; good-position and unknown tags add nothing here.
        /// </summary>
        private IList<ImagePair> GetImagePairsForTags(IEnumerable<ImageTag> tags)
        {
            var returnValue = new List<ImagePair>();

            // Upper pairs are added before lower pairs, so results list upper images first.
            if (tags.Any(t => t.IsAny) || tags.Contains(upperJaw))
            {
                returnValue.AddRange(upperJawPairs);
            }

            if (tags.Any(t => t.IsAny) || tags.Contains(lowerJaw))
            {
                returnValue.AddRange(lowerJawPairs);
            }

            return returnValue;
        }

        /// <summary>
        /// Yields only the images of the asked-for type; for the good-position tag the jaw lists
        /// are empty and the flagged images are added below.
        /// </summary>
        public override IList<ImageInfo> GetImagesForTag(ImageTag tag, ScannerCameraImageType type)
        {
            var returnValue = new List<ImageInfo>();

            foreach (ImagePair imagePair in GetImagePairsForTags(new[] { tag }))
            {
                if (type == ScannerCameraImageType.Color && imagePair.Color != null)
                {
                    returnValue.Add(imagePair.Color.Img);
                }
                if (type == ScannerCameraImageType.NearInfrared && imagePair.Niri != null)
                {
                    returnValue.Add(imagePair.Niri.Img);
                }
            }

            if (tag.Equals(goodPositionInfo))
            {
                // Filters by the image's own ImageType, since this list mixes color and NIRI
                // images.
                returnValue.AddRange(goodPositionImages.Select(metaData => metaData.Img).Where(image => image.ImageType == type));
            }

            return returnValue;
        }

        /// <summary>
        /// Converts a point that is in the world coordinate system to a point that is located
        /// on a specific image.
        /// </summary>
        /// <param name="pointInWorld">The point in the world coordinate system</param>
        /// <param name="worldToCam">The transformation matrix for the image</param>
        /// <returns>The point in pixels</returns>
        private Vec3 CalculatePointOnImage(Vec3 pointInWorld, Matrix4 worldToCam)
        {
            //Transform the point from world space to camera space
            Vec3 pointInWorldOnCam = worldToCam * pointInWorld;

            //Transform the point from camera space to undistorted normalized image
            Vec3 pointUndistorted = new Vec3(pointInWorldOnCam.x / pointInWorldOnCam.z, pointInWorldOnCam.y / pointInWorldOnCam.z, 0.0);
            //Transform the point from undistorted normalized image to distorted normalized image
            Vec3 pointDistorted = ApplyDistortion(pointUndistorted);
            //Transform the point from distorted normalized image to image pixels
            Vec3 pointInPixels = this.CameraToPixel * pointDistorted;
            //Transform the point from image pixels to the region of interest and rotation
            return this.ROIAndRotation * pointInPixels;
        }

        private Vec3 ApplyDistortion(Vec3 undistorted)
        {
            //Not sure how to apply the distortion, however, seems like it doesn't have an effect for the primary lens.
            return undistorted;
        }

        private Vec3 RemoveDistortion(Vec3 distorted)
        {
            //Not sure how to apply the distortion, however, seems like it doesn't have an effect for the primary lens.
            return distorted;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an image not loaded by this
        /// matcher; otherwise the pair's images come back color first, then NIRI.
        /// </summary>
        public override IList<ImageInfo> GetImagesAtSamePosition(ImageInfo img)
        {
            ImagePair imgPair = imgToPair[img];
            var res = new List<ImageInfo>();
            if (imgPair.Color != null)
                res.Add(imgPair.Color.Img);
            if (imgPair.Niri != null)
                res.Add(imgPair.Niri.Img);
            return res;
        }

        public override string GetTagDescription()
        {
            return ConfigBase.Translation["ScanDataAdditionalImageViewer.ImageTagDescription.Jaw"];
        }

        /// <summary>
        /// Passes a null filter, so any tooth part of the image's jaw can be the hit.
        /// </summary>
        public Vec3 GetCorrespondingPointIn3D(IScene scene, Vec3 pointOnImageInPixel, ImageInfo imageInfo, out ObjectPartInfo objectPartInfo)
        {
            return GetCorrespondingPointIn3D(scene, pointOnImageInPixel, imageInfo, null, out objectPartInfo);
        }

        public Vec3 GetCorrespondingPointIn3D(IScene scene, Vec3 pointOnImageInPixel, ImageInfo imageInfo, Func<ToothPart, bool> filter, out ObjectPartInfo objectPartInfo)
        {
            if (scene == null) throw new ArgumentException("scene is null");

            // Undoes the region-of-interest mapping; z is forced to 0 so only the pixel's x and y
            // are used.
            pointOnImageInPixel = this.ROIAndRotation.Inverse() * new Vec3(pointOnImageInPixel.x, pointOnImageInPixel.y, 0);

            // Maps pixels to normalized camera coordinates, the x/z and y/z that
            // CalculatePointOnImage divides out.
            Vec3 pointOnImageNormalized = PixelToCamera * pointOnImageInPixel;
            Vec3 pointOnImageRemovedDistortion = RemoveDistortion(pointOnImageNormalized);
            // Picks the pair's metadata matching the image's own type, so a NIRI image uses the
            // NIRI pose.
            ImageMetadata imageSettings = imgToPair[imageInfo].GetImageMetadataForType(imageInfo.ImageType);
            bool isUpperJaw = upperJawPairs.Contains(imgToPair[imageSettings.Img]);
            // Any image not found among the upper pairs is treated as showing the lower jaw.
            bool isLowerJaw = !isUpperJaw;
            Matrix4 cameraToJaw = imageSettings.GetCamToJaw(jaw);

            Vec3 rayOrigin = cameraToJaw * new Vec3(0.0, 0.0, 0.0);
            // A point at depth 1 with the normalized x and y lies on the viewing ray through the
            // pixel; both ends are taken into jaw space to form the ray.
            Vec3 rayTarget = cameraToJaw * new Vec3(pointOnImageRemovedDistortion.x, pointOnImageRemovedDistortion.y, 1.0);

            Vec3 rayDirection = rayTarget - rayOrigin;
            Ray ray = new Ray(rayOrigin, rayDirection);

            //Find all toothParts that fit within the filter on the ray.
            foreach (ObjectPartInfo objectPart in scene.castRay(ray, true, false, false, 0.0, 1000.0))
            {
                ToothPart toothPart = objectPart.obj as ToothPart;
                if (toothPart != null)
                {
                    // Both flags must match, so a part whose upper and lower flags are equal to
                    // each other never matches either jaw.
                    if (isUpperJaw == toothPart.IsUpper && isLowerJaw == toothPart.IsLower)
                    {
                        if (filter == null || filter(toothPart))
                        {
                            objectPartInfo = objectPart;
                            return objectPart.LocationGlobal;
                        }
                    }
                }
            }

            // No hit gives a NaN point and a null part, which callers must check for.
            objectPartInfo = null;
            return Vec3.NaN;
        }

        public Vec3 GetCorrespondingPointIn3D(IScene scene, Vec3 pointOnImageInPixel, ImageInfo imageInfo)
        {
            return GetCorrespondingPointIn3D(scene, pointOnImageInPixel, imageInfo, out _);
        }

        /// <summary>
        /// Same pixel-to-ray path as GetCorrespondingPointIn3D but without a scene cast; it throws
        /// for an image this matcher does not hold.
        /// </summary>
        public Ray GetRayForPixel(Vec3 pointOnImageInPixel, ImageInfo imageInfo)
        {
            pointOnImageInPixel = this.ROIAndRotation.Inverse() * new Vec3(pointOnImageInPixel.x, pointOnImageInPixel.y, 0);

            Vec3 pointOnImageNormalized = PixelToCamera * pointOnImageInPixel;
            Vec3 pointOnImageRemovedDistortion = RemoveDistortion(pointOnImageNormalized);
            Matrix4 cameraToJaw = imgToPair[imageInfo].GetImageMetadataForType(imageInfo.ImageType).GetCamToJaw(jaw);

            Vec3 rayOrigin = cameraToJaw * new Vec3(0.0, 0.0, 0.0);
            Vec3 rayTarget = cameraToJaw * new Vec3(pointOnImageRemovedDistortion.x, pointOnImageRemovedDistortion.y, 1.0);

            Vec3 rayDirection = rayTarget - rayOrigin;
            Ray ray = new Ray(rayOrigin, rayDirection);

            return ray;
        }

        /// <summary>
        /// Unknown images give NaN rather than throwing, unlike the indexer-based methods.
        /// </summary>
        public Vec3 GetImageRotationIn3D(ImageInfo image)
        {
            if (imgToPair.TryGetValue(image, out ImagePair imagePair))
            {
                ImageMetadata imageMetaData = GetMetadateForImage(image);
                if (imageMetaData != null)
                {
                    return imageMetaData.RotationVector;
                }

            }

            return Vec3.NaN;
        }

        /// <summary>
        /// Throws KeyNotFoundException for images not loaded by this matcher.
        /// </summary>
        public Matrix4 GetScannerCameraTransform(ImageInfo image)
        {
            return imgToPair[image].GetImageMetadataForType(image.ImageType).GetCamToJaw(jaw);
        }

        /// <summary>
        /// Tests upper first; an image in neither jaw's list, such as one not loaded here, gives
        /// None.
        /// </summary>
        public JawType GetVisibleJawInImage(ImageInfo image)
        {
            if (GetImagesForTag(upperJaw, image.ImageType).Contains(image)) return JawType.Upper;
            else if (GetImagesForTag(lowerJaw, image.ImageType).Contains(image)) return JawType.Lower;
            else return JawType.None;

        }

        /// <summary>
        /// Projects a jaw-space point into this image's pixels with the same chain used when
        /// scoring; unknown images give NaN.
        /// </summary>
        public Vec3 GetCorrespondingImagePointFrom3dPoint(Vec3 pointIn3D, ImageInfo image)
        {
            ImageMetadata imageMetaData = GetMetadateForImage(image);
            if (imageMetaData != null)
            {
                return CalculatePointOnImage(pointIn3D, imageMetaData.GetJawToCam(jaw));
            }

            return Vec3.NaN;
        }

        /// <summary>
        /// Returns the pair member whose ImageInfo is this exact object; null when the image is
        /// unknown or matches neither member.
        /// </summary>
        private ImageMetadata GetMetadateForImage(ImageInfo imageInfo)
        {
            if (imgToPair.TryGetValue(imageInfo, out ImagePair imagePair))
            {
                if (imageInfo == imagePair.Color?.Img)
                {
                    return imagePair.Color;
                }
                else if (imageInfo == imagePair.Niri?.Img)
                {
                    return imagePair.Niri;
                }
            }

            return null;
        }

        /// <summary>
        /// Turns the trailing digits of the file name into a short label, e.g. "case/scan7.jpg"
        /// gives "(#7)"; paths without a forward slash or without digits before the extension come
        /// back unchanged.
        /// </summary>
        public override string GetImageFriendlyName(ImageInfo image)
        {
            //Image path data format: [Date]_[CaseName]/[FileName].jpg
            Regex regex = new Regex(@"(\w+)\/\w+?(\d+)\.\w+$");
            Match matches = regex.Match(image.Path);
            if (matches.Success)
            {
                int number = int.Parse(matches.Groups[2].Value);
                return $"(#{number})";
            }

            return image.Path;
        }

        /// <summary>
        /// Throws ArgumentException for an image this matcher does not hold, instead of returning a
        /// default weight.
        /// </summary>
        public override double GetImagePositionWeight(ImageInfo image)
        {
            ImageMetadata imageMetaData = GetMetadateForImage(image);
            if (imageMetaData == null) throw new ArgumentException();
            return imageMetaData.PositionWeight;
        }

        /// <summary>
        /// Disposes every pair; the lookup dictionary and good-position list still point at the
        /// disposed pairs, so the matcher must not be used afterwards.
        /// </summary>
        public override void Dispose()
        {
            foreach (var image in _allImagePairs)
            {
                image.Dispose();
            }
        }
    }
}
