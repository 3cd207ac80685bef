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
    /// BriviNor NIRI converter class for loading images for version 1.0
    /// </summary>
    public static class ScanDataLoaderRthV1_0
    {
        /// <summary>
        /// LoadData
        /// </summary>
        public static ScanDataLoadResult LoadData(ScanDataLoaderProperties loaderProperties)
        {
            // Uses the shared briviNor serializer. A null result means the root could not be mapped,
            // so the whole file is rejected rather than returning empty jaws.
            BriviNorMetadataV1_0 jsonObject = loaderProperties.MetadataRoot.ToObject<BriviNorMetadataV1_0>(BriviNorJsonSerializerUtils.CreateJsonSerializer()) ?? throw new InvalidFileException("Failed to parse json");

            // brivinor jsons from version 1.0 do not have region_of_interest or camera to pixel fields, so we cannot simply flip along y-axis because we do not know the region of interest height, we always need to flip like this,
            // where we flip along y-axis, shift back to origin, then shift up amount of pixels in region of interest
            const double roiXMin = 0;
            // Every 1.0 image uses this fixed height because the file has no region of interest.
            // It becomes the y translation of the flip below, and roiXMin of 0 means there is no x
            // shift.
            const double roiHeight = 799;
            Matrix4 regionOfInterestAndRotation =
                new Matrix4(0, -1, 0, 0, //
                    1, 0, 0, 0, //
                    0, 0, 1, 0, //
                    -roiXMin, roiHeight, 0, 1);

            // Version 1.0 has no scan-to-camera or camera-to-pixel matrices, so every image in
            // both jaws gets the shared defaults. If the jaws block or a jaw is missing, that jaw
            // gets a null list, not an empty one.
            return new ScanDataLoadResult
            {
                ScannerProgramVersion = loaderProperties.ScannerProgramVersion,
                LowerJawImages = jsonObject.Jaws?.LowerJaw?.Images
                        .Select(imagePair => LoadImagePair(loaderProperties, imagePair,
                            BriviNorJsonSerializerUtils.DefaultScanToCamTxMatrix.Value,
                            regionOfInterestAndRotation, BriviNorJsonSerializerUtils.DefaultCameraToPixelMatrix.Value))
                        .ToList(),
                UpperJawImages = jsonObject.Jaws?.UpperJaw?.Images
                        .Select(imagePair => LoadImagePair(loaderProperties, imagePair,
                            BriviNorJsonSerializerUtils.DefaultScanToCamTxMatrix.Value,
                            regionOfInterestAndRotation, BriviNorJsonSerializerUtils.DefaultCameraToPixelMatrix.Value))
                        .ToList(),
                RadialDistortionCoefficients = null, // Always null for v1.0
                TangentialDistortionCoefficients = null // Always null for v1.0
            };
        }

        /// <summary>
        /// Both sides of the pair are loaded the same way, and either one may be null if the file
        /// lacks that image type.
        /// </summary>
        public static ImagePair LoadImagePair(ScanDataLoaderProperties properties, BriviNorMetadataV1_0.ImagePair jsonObject,
            Matrix4 scanToCam, Matrix4 regionOfInterestAndRotation, Matrix4 cameraToPixelMatrix)
        {
            return ImagePair.CreateFromImagesWithGoodPositionMetadata(
                LoadImage(properties, jsonObject.ColorImage, ScannerCameraImageType.Color, scanToCam, regionOfInterestAndRotation, cameraToPixelMatrix),
                LoadImage(properties, jsonObject.NearInfraredImage, ScannerCameraImageType.NearInfrared, scanToCam, regionOfInterestAndRotation, cameraToPixelMatrix));
        }

        /// <summary>
        /// Returns null when the pair lacks this image type. Only near-infrared images get the NIR
        /// flag in ImageInfo. An image counts as well positioned when its weight is at or above the
        /// configured minimum.
        /// </summary>
        public static ImageMetadata? LoadImage(ScanDataLoaderProperties properties,
            BriviNorMetadataV1_0.Image? jsonObject, ScannerCameraImageType imageType,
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
