/*
 * Turns a parsed metadata JSON tree into a ScanDataLoadResult of colour and near-infrared image
 * pairs for each jaw. LoadData deserializes the tree into BriviNorMetadataV1_5, requires a root
 * region of interest, builds one ROI-and-rotation matrix from it, and gets per-camera matrices
 * from GetMatrices. Every image pair then passes through LoadImagePair and LoadImage, which
 * combine these matrices, the caller's properties and the configured position-weight threshold
 * into ImageMetadata. Malformed input ends the load with InvalidFileException.
 */
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.Common;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.Linq;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders;

public static class ScanDataLoaderRthV1_5
{
	public static ScanDataLoadResult LoadData(ScanDataLoaderProperties loaderProperties)
	{
		// Deserialize to typed object
		BriviNorMetadataV1_5 jsonRoot = loaderProperties.MetadataRoot.ToObject<BriviNorMetadataV1_5>(BriviNorJsonSerializerUtils.CreateJsonSerializer())
			?? throw new InvalidFileException("Failed to parse json");

		// The region of interest is stored once at the root, so without it the shared matrix
		// cannot be built and the file is rejected.
		if (jsonRoot.Roi == null)
		{
			throw new InvalidFileException("Version 1.5 should always have region of interest information");
		}

		// Built once and reused for every image. The upper 3x3 block swaps the first two axes with
		// one sign flip, and the fourth row carries the offsets: for RowMin 10 and ColMax 500 it
		// is (-10, 500, 0, 1).
		var regionOfInterestAndRotation = new Matrix4(
			0, -1, 0, 0,
			1, 0, 0, 0,
			0, 0, 1, 0,
			-jsonRoot.Roi.RowMin, jsonRoot.Roi.ColMax, 0, 1);
		(CameraMatrices? colorMatrices, CameraMatrices? niriMatrices) = GetMatrices(loaderProperties, jsonRoot);

		// A missing jaw section leaves its list null, not empty. ToList runs the Select at once,
		// so any InvalidFileException raised in LoadImage surfaces during LoadData.
		return new ScanDataLoadResult
		{
			ScannerProgramVersion = loaderProperties.ScannerProgramVersion,
			LowerJawImages = jsonRoot.Jaws?.LowerJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, colorMatrices, niriMatrices, regionOfInterestAndRotation)).ToList(),
			UpperJawImages = jsonRoot.Jaws?.UpperJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, colorMatrices, niriMatrices, regionOfInterestAndRotation)).ToList(),
			RadialDistortionCoefficients = jsonRoot.RadialDistortionCoefficients?.Value,
			TangentialDistortionCoefficients = jsonRoot.TangentialDistortionCoefficients?.Value,
		};
	}

	/// <summary>
	/// Either result may be null when calibration data exists but has no entry of that type.
	/// </summary>
	private static (CameraMatrices? colorMatrices, CameraMatrices? niriMatrices) GetMatrices(ScanDataLoaderProperties loaderProperties, BriviNorMetadataV1_5 jsonTree)
	{
		if (jsonTree.CalibrationData == null)
		{
			if (jsonTree.CameraToPixel == null)
			{
				throw new InvalidFileException("Required property \"camera_to_pixel\" is missing");
			}
			// Early briviNor FC scans don't include a full set of calibration data, but the colour camera is available separately
			CameraMatrices matrices = new(jsonTree.CameraToPixel.Value, jsonTree.ScanToCamTx.Value);
			return (matrices, matrices);
		}
		// Only entries for camera 0 with type "color" or "niri" are counted; null entries fall
		// into neither list.
		var colorCalibrationData = jsonTree.CalibrationData.Where(calibrationData => calibrationData != null && calibrationData.CameraId == 0 && calibrationData.Type == "color").ToList();
		var niriCalibrationData = jsonTree.CalibrationData.Where(calibrationData => calibrationData != null && calibrationData.CameraId == 0 && calibrationData.Type == "niri").ToList();
		if (colorCalibrationData.Count > 1 || niriCalibrationData.Count > 1)
		{
			throw new InvalidFileException("Duplicate calibration data");
		}
		// Any entry not counted above makes the sums differ: with entries color/0, niri/0 and
		// color/1 the lists hold one each, 2 is not 3, and the file is rejected.
		if (jsonTree.CalibrationData.Count != colorCalibrationData.Count + niriCalibrationData.Count)
		{
			throw new InvalidFileException("Extraneous calibration data");
		}
		// A null here only causes a failure later, in LoadImage, if an image of that type is
		// present.
		CameraMatrices? colorMatrices = colorCalibrationData.Count > 0 ? GetMatricesFromCalibrationData(colorCalibrationData.First()) : null;
		CameraMatrices? niriMatrices = niriCalibrationData.Count > 0 ? GetMatricesFromCalibrationData(niriCalibrationData.First()) : null;
		return (colorMatrices, niriMatrices);

		// Both cameras share the root scan-to-camera transform; only camera-to-pixel comes from
		// the calibration entry.
		CameraMatrices GetMatricesFromCalibrationData(BriviNorMetadataV1_5.CalibrationDataType calibrationData)
		{
			return new CameraMatrices(calibrationData.CameraToPixel!.Value, jsonTree.ScanToCamTx!.Value);
		}
	}

	private static ImagePair LoadImagePair(ScanDataLoaderProperties loaderProperties, BriviNorMetadataV1_5.ImagePairType imagePair, CameraMatrices? colorMatrices, CameraMatrices? niriMatrices, Matrix4 regionOfInterestAndRotation)
	{
		// Either argument may be null when the pair lacks that image.
		return ImagePair.CreateFromImagesWithGoodPositionMetadata(
			LoadImage(loaderProperties, imagePair.Color, ScannerCameraImageType.Color, colorMatrices, regionOfInterestAndRotation),
			LoadImage(loaderProperties, imagePair.Niri, ScannerCameraImageType.NearInfrared, niriMatrices, regionOfInterestAndRotation)
		);
	}

	private static ImageMetadata? LoadImage(ScanDataLoaderProperties properties, BriviNorMetadataV1_5.ImageType? jsonObject, ScannerCameraImageType imageType, CameraMatrices? cameraMatrices, Matrix4 regionOfInterestAndRotation)
	{
		if (jsonObject == null)
		{
			return null;
		}
		// A present image whose camera has no matrices cannot be placed, so the whole load fails.
		if (!cameraMatrices.HasValue)
		{
			throw new InvalidFileException($"No matrices for image type '{imageType}'");
		}

		// Pixel size is left as Size.Empty. The last argument marks the image as well positioned
		// when its weight reaches the configured minimum, so a weight equal to the threshold
		// qualifies.
		return new ImageMetadata(
			properties.ScannerProgramVersion.Type,
			jsonObject.LocalToWorldTx.Value,
			cameraMatrices.Value.ScanToCam,
			properties.MeshCoordinatesToJsonCoordinates,
			regionOfInterestAndRotation,
			cameraMatrices.Value.CameraToPixel,
			new ImageInfo(
				jsonObject.Url,
				imageType,
				properties.LazyLoadImages,
				IsInfrared: imageType == ScannerCameraImageType.NearInfrared,
				Size.Empty,
				properties.FileLoader
			),
			jsonObject.PositionWeight,
			jsonObject.PositionWeight >= Config.ApplicationSettings.ScanDataAdditionalImageViewerBriviNorMinimumPositionWeight);
	}

	private record struct CameraMatrices(Matrix4 CameraToPixel, Matrix4 ScanToCam);
}
