/*
 * Turns a parsed metadata JSON tree into the lower and upper jaw image pairs of a scan load
 * result, each image carrying the calibration matrices of its camera. LoadData first builds a
 * dictionary of matrices keyed by camera type and ID, then registers one ImageInfo per distinct
 * image URL. Only after both exist does it convert each image pair. Every image is then resolved
 * against both dictionaries: a missing calibration throws, while its URL is always present because
 * both steps walk the same jaws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Config;
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.Common;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Fixes;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders
{
    internal class ScanDataLoaderAngieV1_5
    {
        #region Load briviNor image meta data

        /// <summary>
        /// Key of the calibration dictionary; as a record struct it compares by value, so a key
        /// built from an image's type and camera ID matches the one built from a calibration entry.
        /// </summary>
        private record struct CameraTypeAndId(ScannerCameraImageType CameraType, int CameraId);
        /// <summary>
        /// ScanToCam holds the same value in every entry, since it comes from the single top-level
        /// scan_to_cam_tx.
        /// </summary>
        private record struct CameraMatrices(Matrix4 CameraToPixel, Matrix4 ScanToCam, Matrix4 RegionOfInterest);

        /// <summary>
        /// Passes a color image's URL and camera ID to the region-of-interest check without
        /// building a new image object.
        /// </summary>
        private class ImageAdapter : AngieRegionOfInterestFixUtilities.IJawColorImage
        {
            private readonly BriviNorMetadataV1_5.ImageType _image;
            public ImageAdapter(BriviNorMetadataV1_5.ImageType image)
            {
                _image = image;
            }

            public string Url => _image.Url;
            public int CameraId => _image.CameraId;
        }

        /// <summary>
        /// A missing jaw yields a null list, not an empty one. Calibration is validated before any
        /// image info is created, so a bad calibration fails the load early.
        /// </summary>
        public static ScanDataLoadResult LoadData(ScanDataLoaderProperties loaderProperties)
        {
            // A JSON null token deserializes to null and is reported as a parse failure.
            var jsonTree = ((JToken)loaderProperties.MetadataRoot).ToObject<BriviNorMetadataAngieV1_5>(BriviNorJsonSerializerUtils.CreateJsonSerializer())
                          ?? throw new InvalidFileException("Failed to parse json");

            var cameraToMatrices = GetCameraToMatrices(loaderProperties, jsonTree);
            var allImageInfos = LoadImageInfo(loaderProperties, jsonTree);

            return new ScanDataLoadResult
            {
                ScannerProgramVersion = loaderProperties.ScannerProgramVersion,
                LowerJawImages = jsonTree.Jaws?.LowerJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, cameraToMatrices, allImageInfos)).ToList(),
                UpperJawImages = jsonTree.Jaws?.UpperJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, cameraToMatrices, allImageInfos)).ToList(),
                // Not defined for create3D
                RadialDistortionCoefficients = null,
                TangentialDistortionCoefficients = null,
            };
        }


        private static IReadOnlyDictionary<CameraTypeAndId, CameraMatrices> GetCameraToMatrices(ScanDataLoaderProperties loaderProperties, BriviNorMetadataAngieV1_5 jsonTree)
        {
            if (jsonTree.CalibrationData == null) throw new InvalidFileException("Required property \"calibration_data\" missing");
            if (jsonTree.ScanToCamTx == null) throw new InvalidFileException("Required property \"scan_to_cam_tx\" missing");

            // Decided once for the whole file from all non-null color images of both jaws; a
            // missing jaw contributes an empty sequence.
            var requiresRegionOfInterest = AngieRegionOfInterestFixUtilities.DoesRequireAngieRegionOfInterestFix(
                new[] { jsonTree.Jaws?.UpperJaw, jsonTree.Jaws?.LowerJaw }
                    .SelectMany(jaw => jaw?.Images.Select(imagePair => imagePair.Color) ?? Array.Empty<BriviNorMetadataV1_5.ImageType>())
                    .Where(colorImage => colorImage != null)
                    .Select(colorImage => new ImageAdapter(colorImage)),
                loaderProperties.FileLoader);
            // Index i holds the matrix for camera ID i, so only IDs 0 to 5 have one. With the fix,
            // pixel coordinates are shifted so the region's top-left corner becomes the origin:
            // left 100 and top 40 map the point (150, 60) to (50, 20). Without it, every camera
            // gets the identity.
            var regionOfInterestMatrices = Enumerable.Range(0, 6).Select(cameraId =>
            {
                if (!requiresRegionOfInterest) return Matrix4.Identity;

                var (left, _, top, _) = AngieRegionOfInterestFixUtilities.GetRegionOfInterest(cameraId);
                return Matrix4.Translation(new Vec3(-left, -top, 0));
            }).ToList();

            ILookup<CameraTypeAndId, CameraMatrices> cameraMappingLookup = jsonTree.CalibrationData
                .ToLookup(ToCameraTypeAndId, calibrationData =>
                {
                    // Rejects camera IDs of 6 or more, which have no region-of-interest matrix to
                    // pair with.
                    if (calibrationData.CameraId >= regionOfInterestMatrices.Count)
                    {
                        throw new InvalidFileException($"Unexpected camera ID {calibrationData.CameraId}. Only {regionOfInterestMatrices.Count} region of interests have been loaded");
                    }

                    return new CameraMatrices(calibrationData.CameraToPixel!.Value, jsonTree.ScanToCamTx!.Value, regionOfInterestMatrices[calibrationData.CameraId]);
                });

            // Grouping first lets every duplicate be reported in one message, for example "Color
            // camera 2 exists 2 times", instead of failing on the first clash.
            var duplicateCalibrations = cameraMappingLookup.Where(grouping => grouping.Count() > 1).ToList();
            if (duplicateCalibrations.Any())
            {
                throw new InvalidFileException($"Duplicate calibrations detected: {string.Join(", ", duplicateCalibrations.Select(grouping => $"{grouping.Key.CameraType} camera {grouping.Key.CameraId} exists {grouping.Count()} times"))}");
            }

            // After the duplicate check each grouping holds exactly one entry, so First returns
            // that entry.
            return cameraMappingLookup.ToDictionary(
                grouping => grouping.Key,
                grouping => grouping.First());
        }

        /// <summary>
        /// The match is case-sensitive: any other string, such as "Color", throws with the
        /// unrecognised type in the message.
        /// </summary>
        private static CameraTypeAndId ToCameraTypeAndId(BriviNorMetadataV1_5.CalibrationDataType jsonObject) =>
            new(jsonObject.Type switch
                {
                    @"color" => ScannerCameraImageType.Color,
                    @"niri" => ScannerCameraImageType.NearInfrared,
                    _ => throw new InvalidFileException("Unknown calibration type: " + jsonObject.Type),
                },
                jsonObject.CameraId);

        /// <summary>
        /// Either side of the pair may be null and is then passed on as null. The URL indexers
        /// cannot miss, because LoadImageInfo registered every non-null image of both jaws.
        /// </summary>
        private static ImagePair LoadImagePair(
            ScanDataLoaderProperties properties,
            BriviNorMetadataV1_5.ImagePairType jsonObject,
            IReadOnlyDictionary<CameraTypeAndId, CameraMatrices> cameraToMatrices,
            IReadOnlyDictionary<string, ImageInfo> imageInfos)
        {
            ImageMetadata? colorMetadata = jsonObject.Color == null ? null : CreateImageMetadata(properties, jsonObject.Color, ScannerCameraImageType.Color, cameraToMatrices, imageInfos[jsonObject.Color.Url]);
            ImageMetadata? niriMetadata = jsonObject.Niri == null ? null : CreateImageMetadata(properties, jsonObject.Niri, ScannerCameraImageType.NearInfrared, cameraToMatrices, imageInfos[jsonObject.Niri.Url]);
            return ImagePair.CreateFromImagesWithGoodPositionMetadata(colorMetadata, niriMetadata);
        }

        private static ImageMetadata CreateImageMetadata(
            ScanDataLoaderProperties properties,
            BriviNorMetadataV1_5.ImageType jsonObject,
            ScannerCameraImageType imageType,
            IReadOnlyDictionary<CameraTypeAndId, CameraMatrices> cameraToMatrices,
            ImageInfo image)
        {
            // An image whose type and camera have no calibration entry stops the whole load,
            // naming both values.
            if (!cameraToMatrices.TryGetValue(new CameraTypeAndId(imageType, jsonObject.CameraId), out var matrices))
            {
                throw new InvalidFileException($"Cannot find calibration data for type '{imageType}' and camera {jsonObject.CameraId}");
            }

            // The last argument marks the position as good when the weight reaches the configured
            // minimum; with a minimum of 0.5, a weight of 0.5 gives true and 0.49 gives false.
            return new ImageMetadata(
                properties.ScannerProgramVersion.Type,
                jsonObject.LocalToWorldTx!.Value,
                matrices.ScanToCam,
                properties.MeshCoordinatesToJsonCoordinates,
                matrices.RegionOfInterest,
                matrices.CameraToPixel,
                image,
                jsonObject.PositionWeight,
                jsonObject.PositionWeight >= ApplicationSettings.ScanDataAdditionalImageViewerBriviNorMinimumPositionWeight);
        }

        /// <summary>
        /// The size is left empty here. The NIRI flag is set only for near-infrared images.
        /// </summary>
        private static ImageInfo LoadImageInfo(ScanDataLoaderProperties properties, BriviNorMetadataV1_5.ImageType jsonObject, ScannerCameraImageType imageType)
        {
            return new ImageInfo(
                jsonObject.Url,
                imageType,
                properties.LazyLoadImages,
                imageType == ScannerCameraImageType.NearInfrared,
                Size.Empty,
                properties.FileLoader);
        }

        /// <summary>
        /// The first image registered for a URL wins and later references reuse it. If a color and
        /// a NIRI image share a URL, the entry keeps the color type, because color is checked
        /// first.
        /// </summary>
        private static void LoadImageInfo(Dictionary<string, ImageInfo> outputDictionary, ScanDataLoaderProperties properties, BriviNorMetadataV1_5.ImagePairType jsonObject)
        {
            if (jsonObject.Color != null && !outputDictionary.ContainsKey(jsonObject.Color.Url))
            {
                outputDictionary.Add(
                    jsonObject.Color.Url,
                    LoadImageInfo(properties, jsonObject.Color, ScannerCameraImageType.Color));
            }

            if (jsonObject.Niri != null && !outputDictionary.ContainsKey(jsonObject.Niri.Url))
            {
                outputDictionary.Add(
                    jsonObject.Niri.Url,
                    LoadImageInfo(properties, jsonObject.Niri, ScannerCameraImageType.NearInfrared));
            }
        }

        private static void LoadImageInfo(Dictionary<string, ImageInfo> outputDictionary, ScanDataLoaderProperties properties, BriviNorMetadataV1_5.JawType jaw)
        {
            // A missing jaw contributes no entries.
            if (jaw == null) return;

            foreach (var imagePair in jaw.Images)
            {
                LoadImageInfo(outputDictionary, properties, imagePair);
            }
        }

        /// <summary>
        /// The lower jaw is registered before the upper one; this order only decides which image
        /// first claims a URL shared across jaws.
        /// </summary>
        private static Dictionary<string, ImageInfo> LoadImageInfo(ScanDataLoaderProperties properties, BriviNorMetadataAngieV1_5 jsonTree)
        {
            var result = new Dictionary<string, ImageInfo>();

            LoadImageInfo(result, properties, jsonTree.Jaws?.LowerJaw);
            LoadImageInfo(result, properties, jsonTree.Jaws?.UpperJaw);

            return result;
        }
        #endregion
    }
}
