/*
 * Turns a parsed metadata tree into lower- and upper-jaw image pairs with the camera matrices and
 * image records that each image needs. LoadData first reads the JSON into a typed tree, then
 * builds two lookup tables from it: calibration matrices keyed by camera type and id, and image
 * records keyed by file URL. It then maps each jaw's image pairs through these tables into image
 * metadata. Any missing or conflicting required data throws InvalidFileException.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.Common;
using Newtonsoft.Json.Linq;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using DentalConfig;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders;

internal class ScanDataLoaderAngieV1_6
{
    /// <summary>
    /// Key for calibration lookups, so that a color camera and a near-infrared camera with the same
    /// id stay separate.
    /// </summary>
    private record struct CameraTypeAndId(ScannerCameraImageType CameraType, int CameraId);
    private record struct CameraMatrices(Matrix4 CameraToPixel, Matrix4 ScanToCam);

    public static ScanDataLoadResult LoadData(ScanDataLoaderProperties loaderProperties)
    {
        // A null result from deserialization is reported as an invalid file rather than being
        // passed on to the steps below.
        var jsonTree = loaderProperties.MetadataRoot.ToObject<BriviNorMetadataAngieV1_6>(BriviNorJsonSerializerUtils.CreateJsonSerializer()) 
                       ?? throw new InvalidFileException("Failed to parse json");
        
        var cameraToMatrices = GetCameraToMatrices(loaderProperties, jsonTree);
        // Built before any pair is mapped, so every URL the pairs use is already in the table when
        // LoadImagePair indexes it.
        var allImageInfos = LoadImageInfo(loaderProperties, jsonTree);
        
        return new ScanDataLoadResult(
            ScannerProgramVersion: loaderProperties.ScannerProgramVersion,
            LowerJawImages: jsonTree.Jaws?.LowerJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, cameraToMatrices, allImageInfos)).ToList(),
            UpperJawImages: jsonTree.Jaws?.UpperJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, cameraToMatrices, allImageInfos)).ToList(),
            RadialDistortionCoefficients: null,
            TangentialDistortionCoefficients: null);
    }

    private static IReadOnlyDictionary<CameraTypeAndId, CameraMatrices> GetCameraToMatrices(
        ScanDataLoaderProperties loaderProperties, 
        BriviNorMetadataAngieV1_6 jsonTree)
    {
        if (jsonTree.CalibrationData == null)
        {
            throw new InvalidFileException("Required property \"calibration_data\" missing");
        }
        if (jsonTree.ScanToCamTx == null)
        {
            throw new InvalidFileException("Required property \"scan_to_cam_tx\" missing");
        }
        
        // Every camera gets the same ScanToCamTx; only CameraToPixel differs between calibration
        // entries.
        var result = jsonTree.CalibrationData
            .ToLookup(ToCameraTypeAndId, 
                calibrationData => new CameraMatrices(calibrationData.CameraToPixel.Value, jsonTree.ScanToCamTx.Value));

        // This is just an extra precaution that should not be possible
        IReadOnlyList<IGrouping<CameraTypeAndId, CameraMatrices>> duplicateCameras = result.Where(static grouping => grouping.Count() > 1).ToList();
        if (duplicateCameras.Any())
        {
            throw new InvalidFileException(
                "Duplicate calibrations detected: "
                + string.Join(", ",
                    duplicateCameras.Select(static grouping => $"{grouping.Key.CameraType} camera {grouping.Key.CameraId} exists {grouping.Count()} times")));
        }

        // Each group has exactly one element at this point, so First takes the only calibration.
        return result.ToDictionary(static grouping => grouping.Key, static grouping => grouping.First());
    }

    private static CameraTypeAndId ToCameraTypeAndId(BriviNorMetadataV1_6.CalibrationDataType jsonObject)
    {
        // Only "color" and "niri" are accepted; any other type fails the whole load, not just that
        // camera.
        var cameraType = jsonObject.Type switch
        {
            "color" => ScannerCameraImageType.Color,
            "niri" => ScannerCameraImageType.NearInfrared,
            _ => throw new InvalidFileException("Unknown calibration type: " + jsonObject.Type)
        };
        return new (cameraType, jsonObject.CameraId);
    }
    
    private static ImagePair LoadImagePair(
        ScanDataLoaderProperties properties,
        BriviNorMetadataV1_6.ImagePairType jsonObject,
        IReadOnlyDictionary<CameraTypeAndId, CameraMatrices> cameraToMatrices,
        IReadOnlyDictionary<string, ImageInfo> imageInfos)
    {
        // A pair may lack either image; the missing side becomes null and is passed that way to
        // ImagePair.
        ImageMetadata? color = jsonObject.Color != null 
            ? CreateImageMetadata(properties, jsonObject.Color, ScannerCameraImageType.Color, cameraToMatrices, imageInfos[jsonObject.Color.Url]) 
            : null;
        ImageMetadata? nearInfrared = jsonObject.Niri != null 
            ? CreateImageMetadata(properties, jsonObject.Niri, ScannerCameraImageType.NearInfrared, cameraToMatrices, imageInfos[jsonObject.Niri.Url]) 
            : null;
        
        return ImagePair.CreateFromImagesWithGoodPositionMetadata(color, nearInfrared);
    }
    
    private static ImageMetadata CreateImageMetadata(
        ScanDataLoaderProperties properties,
        BriviNorMetadataV1_6.ImageType jsonObject,
        ScannerCameraImageType imageType,
        IReadOnlyDictionary<CameraTypeAndId, CameraMatrices> cameraToMatrices,
        ImageInfo image)
    {
        // The key combines the image slot's type with the camera id from the image, so a
        // near-infrared image never uses a color calibration.
        if (!cameraToMatrices.TryGetValue(new (imageType, jsonObject.CameraId), out var matrices))
        {
            throw new InvalidFileException($"Cannot find calibration data for type '{imageType}' and camera {jsonObject.CameraId}");
        }
        // Shifts points by the ROI origin: with ColMin 100 and RowMin 50, the point (120, 60)
        // becomes (20, 10).
        var roiCoordinatesToImageCoordinates = Matrix4.Translation(new Vec3(-jsonObject.Roi.ColMin, -jsonObject.Roi.RowMin, 0));
        return new ImageMetadata(properties.ScannerProgramVersion.Type,
            jsonObject.LocalToWorldTx.Value, 
            matrices.ScanToCam,
            properties.MeshCoordinatesToJsonCoordinates, 
            roiCoordinatesToImageCoordinates, 
            matrices.CameraToPixel, 
            image,
            jsonObject.PositionWeight, 
            Config.ApplicationSettings.ScanDataAdditionalImageViewerBriviNorMinimumPositionWeight <= jsonObject.PositionWeight);
    }

    /// <summary>
    /// Builds one image record without a desired size; IsInfrared follows the camera type.
    /// </summary>
    private static ImageInfo LoadImageInfo(ScanDataLoaderProperties properties, BriviNorMetadataV1_6.ImageType jsonObject, ScannerCameraImageType imageType)
    {
        return new ImageInfo(
            FileUrl: jsonObject.Url,
            ImageType: imageType,
            LazyLoad: properties.LazyLoadImages,
            IsInfrared: imageType == ScannerCameraImageType.NearInfrared,
            DesiredSize: Size.Empty,
            FileLoader: properties.FileLoader);
    }

    private static void LoadImageInfo(Dictionary<string, ImageInfo> outputDictionary, ScanDataLoaderProperties properties, BriviNorMetadataV1_6.ImagePairType jsonObject)
    {
        // The URL check keeps the first record for a file, so a URL reused by several pairs shares
        // one ImageInfo, and the image type of its first use is kept.
        if (jsonObject.Color != null && !outputDictionary.ContainsKey(jsonObject.Color.Url))
        {
            outputDictionary.Add(jsonObject.Color.Url, LoadImageInfo(properties, jsonObject.Color, ScannerCameraImageType.Color));
        }
        if (jsonObject.Niri != null && !outputDictionary.ContainsKey(jsonObject.Niri.Url))
        {
            outputDictionary.Add(jsonObject.Niri.Url, LoadImageInfo(properties, jsonObject.Niri, ScannerCameraImageType.NearInfrared));
        }
    }

    private static void LoadImageInfo(Dictionary<string, ImageInfo> outputDictionary, ScanDataLoaderProperties properties, BriviNorMetadataV1_6.JawType? jaw)
    {
        // A missing jaw adds nothing, matching the null result LoadData gives for that jaw.
        if (jaw == null)
        {
            return;
        }
        foreach (var supportedImagePair in jaw.Images)
        {
            LoadImageInfo(outputDictionary, properties, supportedImagePair);
        }
    }
    
    private static Dictionary<string, ImageInfo> LoadImageInfo(
        ScanDataLoaderProperties properties,
        BriviNorMetadataAngieV1_6 jsonTree)
    {
        Dictionary<string, ImageInfo> imageInfoDictionary = [];
        // Lower jaw is read first, so on a shared URL the lower jaw's entry wins.
        LoadImageInfo(imageInfoDictionary, properties, jsonTree.Jaws?.LowerJaw);
        LoadImageInfo(imageInfoDictionary, properties, jsonTree.Jaws?.UpperJaw);
        return imageInfoDictionary;
    }
}
