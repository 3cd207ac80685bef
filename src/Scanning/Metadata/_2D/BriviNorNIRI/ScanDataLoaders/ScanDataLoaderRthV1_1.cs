/*
 * Maps a version 1.1 metadata root, and through ScanDataLoaderRthV1_2 a 1.2 root, into a
 * ScanDataLoadResult. LoadData parses the root, builds one fixed region-of-interest rotation and
 * resolves the scan-to-camera and camera-to-pixel matrices once. It then passes all three to
 * LoadImagePair for every image pair of each jaw. LoadImagePair calls LoadImage for the pair's
 * color and near-infrared image, and each of those becomes an ImageMetadata or null.
 */
using System.Drawing;
using System.Linq;
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.Common;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json._v1_x;
using Newtonsoft.Json.Linq;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders
{
    /// <summary>
    /// BriviNor NIRI converter class for loading images for version 1.1
    /// </summary>
    public static class ScanDataLoaderRthV1_1
    {
        /// <summary>
        /// LoadData
        /// </summary>
        public static ScanDataLoadResult LoadData(ScanDataLoaderProperties loaderProperties)
        {
            // If the shared serializer cannot map the root, loading ends with
            // InvalidFileException, so nothing below ever works on a null object.
            BriviNorMetadataV1_1 jsonObject = loaderProperties.MetadataRoot.ToObject<BriviNorMetadataV1_1>(BriviNorJsonSerializerUtils.CreateJsonSerializer()) ?? throw new InvalidFileException("Failed to parse json");

            // brivinor jsons from version 1.0 do not have region_of_interest or camera to pixel fields, so we cannot simply flip along y-axis because we do not know the region of interest height, we always need to flip like this,
            // where we flip along y-axis, shift back to origin, then shift up amount of pixels in region of interest
            const double roiXMin = 0;
            // The file has no region of interest, so the bottom-row offset is this fixed height
            // and not a value read from the file; with roiXMin at zero the other offset is zero.
            const double roiHeight = 799;
            // The upper-left block swaps the x and y axes with one sign change, and the last row
            // holds the offsets.
            Matrix4 regionOfInterestAndRotation =
                new Matrix4(0, -1, 0, 0, //
                    1, 0, 0, 0, //
                    0, 0, 1, 0, //
                    -roiXMin, roiHeight, 0, 1);

            // With this setting off, a file that lacks either matrix is rejected; with it on,
            // execution falls through to the defaults below.
            if (!Config.ApplicationSettings
                    .ScanCameraImages_briviNorImagesData_UseDefaultMatricesInsteadOfRejectingCasesWhereTheyAreMissing)
            {
                if (jsonObject.ScanToCamTx == null)
                {
                    throw new InvalidFileException($"scan_to_cam_tx is missing");
                }

                if (jsonObject.CameraToPixel == null)
                {
                    throw new InvalidFileException($"camera_to_pixel is missing");
                }
            }

            // A matrix present in the file always takes precedence over the default, and the
            // result is resolved once so every image in both jaws uses the same matrices.
            BriviNorJsonFlattenedMatrix4 scanToCamTx = jsonObject.ScanToCamTx ?? BriviNorJsonSerializerUtils.DefaultScanToCamTxMatrix;
            BriviNorJsonCameraToPixelMatrix cameraToPixel = jsonObject.CameraToPixel ?? BriviNorJsonSerializerUtils.DefaultCameraToPixelMatrix;

            // A missing Jaws object or a missing jaw gives a null list, not an empty one; the
            // distortion coefficients also stay null when the file leaves them out.
            return new ScanDataLoadResult
            {
                ScannerProgramVersion = loaderProperties.ScannerProgramVersion,
                LowerJawImages = jsonObject.Jaws?.LowerJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, scanToCamTx.Value, regionOfInterestAndRotation, cameraToPixel.Value)).ToList(),
                UpperJawImages = jsonObject.Jaws?.UpperJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, scanToCamTx.Value, regionOfInterestAndRotation, cameraToPixel.Value)).ToList(),
                RadialDistortionCoefficients = jsonObject.RadialDistortionCoefficients?.Value,
                TangentialDistortionCoefficients = jsonObject.TangentialDistortionCoefficients?.Value
            };
        }

        /// <summary>
        /// Both images of a pair get the same three matrices, and either image may come back null.
        /// </summary>
        public static ImagePair LoadImagePair(ScanDataLoaderProperties properties, BriviNorMetadataV1_1.ImagePair jsonObject,
            Matrix4 scanToCam, Matrix4 regionOfInterestAndRotation, Matrix4 cameraToPixelMatrix)
        {
            return ImagePair.CreateFromImagesWithGoodPositionMetadata(
                LoadImage(properties, jsonObject.ColorImage, ScannerCameraImageType.Color, scanToCam, regionOfInterestAndRotation, cameraToPixelMatrix),
                LoadImage(properties, jsonObject.NearInfraredImage, ScannerCameraImageType.NearInfrared, scanToCam, regionOfInterestAndRotation, cameraToPixelMatrix));
        }

        /// <summary>
        /// Returns null when the pair lacks this image. The last argument is true only when the
        /// position weight is at least the configured minimum: with a minimum of 0.6, a weight of
        /// 0.6 passes and 0.59 does not.
        /// </summary>
        public static ImageMetadata? LoadImage(ScanDataLoaderProperties properties,
            BriviNorMetadataV1_1.Image? jsonObject, ScannerCameraImageType imageType,
            Matrix4 scanToCam, Matrix4 regionOfInterestAndRotation, Matrix4 cameraToPixel)
        {
            if (jsonObject == null)
            {
                return null;
            }

            return new ImageMetadata(
                properties.ScannerProgramVersion.Type, //
                jsonObject.LocalToWorldTx.Value, //
                scanToCam, //
                properties.MeshCoordinatesToJsonCoordinates, //
                regionOfInterestAndRotation, //
                cameraToPixel, //
                new ImageInfo(jsonObject.Url, imageType, properties.LazyLoadImages,
                    imageType == ScannerCameraImageType.NearInfrared, Size.Empty, properties.FileLoader), //
                jsonObject.PositionWeight, //
                jsonObject.PositionWeight >= Config.ApplicationSettings.ScanDataAdditionalImageViewerBriviNorMinimumPositionWeight);
        }
    }
}
