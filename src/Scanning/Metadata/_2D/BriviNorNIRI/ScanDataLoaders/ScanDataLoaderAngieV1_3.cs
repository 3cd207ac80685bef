using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.Common;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Linq;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders
{
    /// <summary>
    /// Loads scan data for briviNor/Angie 1.3+. This overload uses a simpler signature as the others, as 
    /// case order ID is not needed for this scan version.
    /// </summary>
    public static class ScanDataLoaderAngieV1_3
    {
        /// <summary>
        /// Throws InvalidFileException when the json cannot be parsed, or when a matrix is missing
        /// and the setting does not allow defaults. A jaw absent from the json gives a null image
        /// list, not an empty one.
        /// </summary>
        public static ScanDataLoadResult LoadData(ScanDataLoaderProperties loaderProperties)
        {
            // Parse the json tree as a V1_3 object
            var jsonTree = loaderProperties.MetadataRoot.ToObject<BriviNorMetadataV1_3>(BriviNorJsonSerializerUtils.CreateJsonSerializer()) ?? throw new InvalidFileException("Failed to parse json");
            // With the setting on, missing matrices are replaced by the defaults below instead of
            // rejecting the file.
            if (!Config.ApplicationSettings.ScanCameraImages_briviNorImagesData_UseDefaultMatricesInsteadOfRejectingCasesWhereTheyAreMissing)
            {
                // Unfortunately these two properties are optional and so we may not get them.
                if (jsonTree.ScanToCamTx == null)
                {
                    throw new InvalidFileException("scan_to_cam_tx is missing");
                }
                if (jsonTree.CameraToPixel == null)
                {
                    throw new InvalidFileException("camera_to_pixel is missing");
                }
            }

            // I would rather not store the flattened fields globally in the matrices, so I'm passing them to the
            // image load helper method, which instantiates the image metadata and adds the additional fields as well.
            var scanToCamTx = jsonTree.ScanToCamTx ?? BriviNorJsonSerializerUtils.DefaultScanToCamTxMatrix; 
            var cameraToPixel = jsonTree.CameraToPixel ?? BriviNorJsonSerializerUtils.DefaultCameraToPixelMatrix;

            // Create the scan data load result
            return new ScanDataLoadResult
            {
                ScannerProgramVersion = loaderProperties.ScannerProgramVersion,
                LowerJawImages = jsonTree.Jaws?.LowerJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, scanToCamTx.Value, cameraToPixel.Value)).ToList(),
                UpperJawImages = jsonTree.Jaws?.UpperJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, scanToCamTx.Value, cameraToPixel.Value)).ToList(),
                RadialDistortionCoefficients = jsonTree.RadialDistortionCoefficients?.Value,
                TangentialDistortionCoefficients = jsonTree.TangentialDistortionCoefficients?.Value
            };
        }


        /// <summary>
        /// Either image of the pair may be absent and then stays null. The colour image is
        /// preferred as the good-position image. The NIR image is used only when the colour one is
        /// missing or inaccurate and the setting allows it, so goodPositionImage can remain null.
        /// </summary>
        private static ImagePair LoadImagePair(ScanDataLoaderProperties properties, BriviNorMetadataV1_3.ImagePair jsonObject, Matrix4 scanToCam, Matrix4 cameraToPixelMatrix)
        {
#pragma warning disable IDE0059 // Value assigned to symbol is never used
            ImageMetadata colorImage = null;
            ImageMetadata nirImage = null;
            ImageMetadata goodPositionImage = null;
#pragma warning restore IDE0059 // Value assigned to symbol is never used

            if (jsonObject.ColorImage != null)
            {
                colorImage = LoadImage(properties, jsonObject.ColorImage, EvreNor.Scanning.Metadata._2D.Common.ScannerCameraImageType.Color, scanToCam, cameraToPixelMatrix);
                if (colorImage.IsPositionInformationAccurate)
                {
                    goodPositionImage = colorImage;
                }
            }
            if (jsonObject.NearInfraredImage != null)
            {
                nirImage = LoadImage(properties, jsonObject.NearInfraredImage, EvreNor.Scanning.Metadata._2D.Common.ScannerCameraImageType.NearInfrared, scanToCam, cameraToPixelMatrix);
                if (goodPositionImage == null && Config.ApplicationSettings.ScanCameraImages_briviNorImagesData_CheckNiriForGoodPositionWeight && nirImage.IsPositionInformationAccurate)
                {
                    goodPositionImage = nirImage;
                }
            }

            return new ImagePair(colorImage, nirImage, goodPositionImage);
        }

        /// <summary>
        /// This version has no per-camera crop, so identity is passed as the region of interest
        /// matrix. Position counts as accurate when the weight is at or above the minimum setting:
        /// with a minimum of 0.5, a weight of 0.5 passes and 0.49 does not.
        /// </summary>
        private static ImageMetadata LoadImage(
            ScanDataLoaderProperties properties,
            BriviNorMetadataV1_3.Image jsonObject,
            EvreNor.Scanning.Metadata._2D.Common.ScannerCameraImageType imageType,
            Matrix4 scanToCam,
            Matrix4 cameraToPixel)
        {
            // Create the image metadata object
            return new ImageMetadata(
                properties.ScannerProgramVersion.Type,
                jsonObject.LocalToWorldTx.Value,
                scanToCam,
                properties.MeshCoordinatesToJsonCoordinates,
                Matrix4.Identity,
                cameraToPixel,
                new ImageInfo(jsonObject.Url, imageType, properties.LazyLoadImages, imageType == ScannerCameraImageType.NearInfrared, Size.Empty, properties.FileLoader), // Note: Always load NIRI images gray
                jsonObject.PositionWeight,
                jsonObject.PositionWeight >= Config.ApplicationSettings.ScanDataAdditionalImageViewerBriviNorMinimumPositionWeight);
        }
    }
}
