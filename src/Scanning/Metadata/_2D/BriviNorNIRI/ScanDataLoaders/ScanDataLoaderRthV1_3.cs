/*
 * Maps a version 1.3 metadata root, and through ScanDataLoaderRthV1_4 a 1.4 root, into a
 * ScanDataLoadResult. LoadData parses the root, requires a region of interest and builds the
 * rotation from it, then resolves the scan-to-camera and camera-to-pixel matrices once. It passes
 * all three to LoadImagePair for each image pair of each jaw. LoadImagePair calls LoadImage for
 * the color and near-infrared image, and each of those becomes an ImageMetadata or null.
 */
using System.Drawing;
using System.Linq;
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.Common;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;

// ReSharper disable SuggestBaseTypeForParameter

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders
{
    /// <summary>
    /// BriviNor NIRI converter class for loading images for version 1.3
    /// </summary>
    public static class ScanDataLoaderRthV1_3
    {
        /// <summary>
        /// LoadData
        /// </summary>
        public static ScanDataLoadResult LoadData(ScanDataLoaderProperties loaderProperties)
        {
            // A null result from the shared serializer rejects the whole file before any field is
            // read.
            BriviNorMetadataV1_3 jsonObject = loaderProperties.MetadataRoot.ToObject<BriviNorMetadataV1_3>(BriviNorJsonSerializerUtils.CreateJsonSerializer()) ?? throw new InvalidFileException("Failed to parse json");

            // The roi is checked first because the rotation below reads RowMin and ColMax from it;
            // unlike the 1.1 loader, this version has no fixed fallback height.
            if (jsonObject.Roi == null)
            {
                throw new InvalidFileException("Version 1.3 should always have region of interest information");
            }

            // The photo data should be flipped along the y axis, given a certain region of interest
            Matrix4 regionOfInterestAndRotation =
                new Matrix4(0, -1, 0, 0, //
                    1, 0, 0, 0, //
                    0, 0, 1, 0, //
                    -jsonObject.Roi.RowMin, jsonObject.Roi.ColMax, 0, 1);

            // With this setting off, a file that lacks either matrix is rejected; with it on, the
            // defaults below fill in whichever matrix is missing.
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

            // A matrix from the file always takes precedence over the default, and the result is
            // resolved once so it is shared by every image in both jaws.
            BriviNorJsonFlattenedMatrix4 scanToCamTx = jsonObject.ScanToCamTx ?? BriviNorJsonSerializerUtils.DefaultScanToCamTxMatrix;
            BriviNorJsonCameraToPixelMatrix cameraToPixel = jsonObject.CameraToPixel ?? BriviNorJsonSerializerUtils.DefaultCameraToPixelMatrix;

            // A jaw list is null, not empty, when Jaws or that jaw is absent, and absent
            // distortion coefficients stay null.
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
        /// This method is private here, so only LoadData reaches it; both images of a pair use the
        /// matrices resolved there.
        /// </summary>
        private static ImagePair LoadImagePair(ScanDataLoaderProperties properties, BriviNorMetadataV1_3.ImagePair jsonObject,
            Matrix4 scanToCam, Matrix4 regionOfInterestAndRotation, Matrix4 cameraToPixelMatrix)
        {
            return ImagePair.CreateFromImagesWithGoodPositionMetadata(
                LoadImage(properties, jsonObject.ColorImage, ScannerCameraImageType.Color, scanToCam, regionOfInterestAndRotation, cameraToPixelMatrix),
                LoadImage(properties, jsonObject.NearInfraredImage, ScannerCameraImageType.NearInfrared, scanToCam, regionOfInterestAndRotation, cameraToPixelMatrix));
        }

        /// <summary>
        /// The near-infrared flag in ImageInfo is derived from imageType, and the size is left as
        /// Size.Empty.
        /// </summary>
        public static ImageMetadata? LoadImage(ScanDataLoaderProperties properties,
            BriviNorMetadataV1_3.Image? jsonObject, ScannerCameraImageType imageType,
            Matrix4 scanToCam, Matrix4 regionOfInterestAndRotation, Matrix4 cameraToPixel)
        {
            // An image missing from the pair yields null instead of an exception.
            if (jsonObject == null)
            {
                return null;
            }

            // The final flag is true only when the position weight reaches the configured minimum;
            // a weight equal to the minimum counts as reaching it.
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
