/*
 * Turns the parsed metadata tree of a version 1.4 scan into a ScanDataLoadResult holding image
 * pairs for each jaw. LoadData first checks the scan-to-camera transform, then asks the
 * region-of-interest utilities whether the color images need a fix. It then builds two lists of
 * six per-camera matrices, one of region-of-interest offsets and one of camera-to-pixel
 * transforms. Each image is loaded by LoadImage, which picks the matrices for its camera ID and
 * rejects IDs beyond either list. Missing matrices fall back to defaults only when the application
 * setting allows it.
 */
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.Common;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Fixes;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.OrderId;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders
{
    /// <summary>
    /// Loads scan data for briviNor/Angie 1.4+.
    /// </summary>
    public static class ScanDataLoaderAngieV1_4
    {
        /// <summary>
        /// caseOrderIdSource is only handed to TryGetPreciseCameraFixMatrices; when that returns
        /// null, the json alone drives the result.
        /// </summary>
        public static ScanDataLoadResult LoadData(ScanDataLoaderProperties loaderProperties, IOrderIdSource caseOrderIdSource)
        {
            // Parse the json tree as a 1.4 object
            var jsonTree = loaderProperties.MetadataRoot.ToObject<BriviNorMetadataAngieV1_4>(BriviNorJsonSerializerUtils.CreateJsonSerializer()) ?? throw new InvalidFileException("Failed to parse json");
            // With this setting on, a missing scan_to_cam_tx is not rejected but replaced by the
            // default matrix further down.
            if (!Config.ApplicationSettings.ScanCameraImages_briviNorImagesData_UseDefaultMatricesInsteadOfRejectingCasesWhereTheyAreMissing)
            {
                // scan to cam tx is required since version 1.2
                if (jsonTree.ScanToCamTx == null)
                {
                    throw new InvalidFileException("scan_to_cam_tx is missing");
                }
            }

            // Collect color images to fix region of interest
            var doesRequireRegionOfInterestFix = AngieRegionOfInterestFixUtilities.DoesRequireAngieRegionOfInterestFix(GetColorImages(jsonTree), loaderProperties.FileLoader);

            // Load all camera to pixel matrices
            var scanToCamTx = jsonTree.ScanToCamTx ?? BriviNorJsonSerializerUtils.DefaultScanToCamTxMatrix;
            // There is one entry per camera ID from 0 to 5, and LoadImage indexes this list by
            // CameraId, so its length bounds the IDs accepted.
            var regionOfInterestMatrices = Enumerable.Range(0, 6).Select(cameraId =>
            {
                // Without the fix every camera gets the identity matrix, which leaves pixel
                // coordinates unchanged.
                if (!doesRequireRegionOfInterestFix)
                {
                    return Matrix4.Identity;
                }
                // Only the first and third tuple values are used, as the x and y offsets.
                // Translating by (-x, -y) moves a region corner at (x, y) to the origin; for
                // example, x=100 and y=50 map (100, 50) to (0, 0).
                var (x, _, y, _) = AngieRegionOfInterestFixUtilities.GetRegionOfInterest(cameraId);
                return Matrix4.Translation(new Vec3(-x, -y, 0));
            }).ToList();
            // When no precise matrices come back, all six cameras share the single camera_to_pixel
            // matrix from the json. ToList runs the lambda at once, so a missing matrix throws
            // here, before any image is loaded.
            var cameraToPixelMatrices = TryGetPreciseCameraFixMatrices(loaderProperties, caseOrderIdSource) ?? Enumerable.Range(0, 6).Select(cameraId =>
            {
                if (!Config.ApplicationSettings.ScanCameraImages_briviNorImagesData_UseDefaultMatricesInsteadOfRejectingCasesWhereTheyAreMissing && jsonTree.CameraToPixel == null)
                {
                    throw new InvalidFileException("camera_to_pixel is missing");
                }
                // With the setting on and the json matrix absent, every camera gets the default
                // matrix.
                return jsonTree.CameraToPixel ?? BriviNorJsonSerializerUtils.DefaultCameraToPixelMatrix;
            }).Select(m => m.Value).ToList();

            // Create the scan data result
            return new ScanDataLoadResult
            {
                ScannerProgramVersion = loaderProperties.ScannerProgramVersion,
                LowerJawImages = jsonTree.Jaws?.LowerJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, scanToCamTx.Value, cameraToPixelMatrices, regionOfInterestMatrices)).ToList(),
                UpperJawImages = jsonTree.Jaws?.UpperJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, scanToCamTx.Value, cameraToPixelMatrices, regionOfInterestMatrices)).ToList(),
                RadialDistortionCoefficients = jsonTree.RadialDistortionCoefficients?.Value,
                TangentialDistortionCoefficients = jsonTree.TangentialDistortionCoefficients?.Value
            };
        }


        /// <summary>
        /// Returning null makes LoadData fall back to the json camera_to_pixel matrix for every
        /// camera.
        /// </summary>
        private static List<Matrix4> TryGetPreciseCameraFixMatrices(ScanDataLoaderProperties loaderProperties, IOrderIdSource caseOrderIdSource)
        {
            // ignore preciseCameraFix.json file, instead use the cameraToPixel from the scanData json as it will have the exact value.
            return null;
        }


        /// <summary>
        /// Either image in the pair may be null when its json entry is absent.
        /// </summary>
        private static ImagePair LoadImagePair(ScanDataLoaderProperties properties, BriviNorMetadataAngieV1_4.ImagePair jsonObject, Matrix4 scanToCam, IReadOnlyList<Matrix4> cameraToPixelMatrices, IReadOnlyList<Matrix4> regionOfInterestMatrices)
        {
            // Load the color image
            var colorImage = LoadImage(properties, jsonObject.ColorImage, ScannerCameraImageType.Color, scanToCam, cameraToPixelMatrices, regionOfInterestMatrices);

            // Load the NIR image if it exists
            var nirImage = LoadImage(properties, jsonObject.NearInfraredImage, ScannerCameraImageType.NearInfrared, scanToCam, cameraToPixelMatrices, regionOfInterestMatrices);

            return ImagePair.CreateFromImagesWithGoodPositionMetadata(colorImage, nirImage);
        }

        /// <summary>
        /// Returns null for a missing json image, so a pair can hold just one of its two images. An
        /// image counts as having accurate position information when its PositionWeight reaches the
        /// configured minimum.
        /// </summary>
        private static ImageMetadata LoadImage(
            ScanDataLoaderProperties properties,
            BriviNorMetadataAngieV1_4.Image jsonObject,
            EvreNor.Scanning.Metadata._2D.Common.ScannerCameraImageType imageType,
            Matrix4 scanToCam,
            IReadOnlyList<Matrix4> cameraToPixelMatrices,
            IReadOnlyList<Matrix4> regionOfInterestMatrices)
        {
            if (jsonObject == null)
            {
                return null;
            }

            // Validate that we have this camera
            if (jsonObject.CameraId >= cameraToPixelMatrices.Count)
            {
                // With six matrices loaded, a CameraId of 6 or higher fails here with a file error
                // rather than as an index error further down.
                throw new InvalidFileException($"Unexpected camera ID {jsonObject.CameraId}. Only {cameraToPixelMatrices.Count} camera to pixel matrices have been loaded");
            }
            if (jsonObject.CameraId >= regionOfInterestMatrices.Count)
            {
                throw new InvalidFileException($"Unexpected camera ID {jsonObject.CameraId}. Only {regionOfInterestMatrices.Count} region of interests have been loaded");
            }

            // Create the image metadata object
            return new ImageMetadata(
                properties.ScannerProgramVersion.Type,
                jsonObject.LocalToWorldTx.Value,
                scanToCam,
                properties.MeshCoordinatesToJsonCoordinates,
                regionOfInterestMatrices[jsonObject.CameraId],
                cameraToPixelMatrices[jsonObject.CameraId],
                new ImageInfo(jsonObject.Url, imageType, properties.LazyLoadImages, imageType == ScannerCameraImageType.NearInfrared, Size.Empty, properties.FileLoader), // Note: Always load NIRI images gray
                jsonObject.PositionWeight,
                jsonObject.PositionWeight >= Config.ApplicationSettings.ScanDataAdditionalImageViewerBriviNorMinimumPositionWeight);
        }


        /// <summary>
        /// Gathers color images from the upper jaw and then the lower jaw for the
        /// region-of-interest check. A missing jaw contributes nothing, and null color entries are
        /// dropped.
        /// </summary>
        private static IEnumerable<AngieRegionOfInterestFixUtilities.IJawColorImage> GetColorImages(BriviNorMetadataAngieV1_4 jsonMetadataRoot)
        {
            var jaws = new[] { jsonMetadataRoot.Jaws?.UpperJaw, jsonMetadataRoot.Jaws?.LowerJaw };
            return jaws.SelectMany(jaw => jaw?.Images.Select(imagePair => imagePair.ColorImage) ?? Array.Empty<BriviNorMetadataAngieV1_4.Image>())
                .Where(colorImage => colorImage != null)
                .Select(colorImage => new ImageAdapter(colorImage));
        }

        /// <summary>
        /// Exposes only the Url and CameraId of a json image, which is all that the
        /// region-of-interest check receives.
        /// </summary>
        private class ImageAdapter(BriviNorMetadataAngieV1_4.Image image) : AngieRegionOfInterestFixUtilities.IJawColorImage
        {
            public string Url => image.Url;
            public int CameraId => image.CameraId;
        }
    }
}
