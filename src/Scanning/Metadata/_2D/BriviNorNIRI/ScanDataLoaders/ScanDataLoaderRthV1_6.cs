/*
 * Turns a parsed metadata JSON tree into a ScanDataLoadResult of colour and near-infrared image
 * pairs for each jaw. LoadData deserializes the tree into BriviNorMetadataV1_6, gets per-camera
 * matrices once from GetMatrices, then maps every image pair through LoadImagePair and LoadImage.
 * Each image carries its own region of interest, so LoadImage builds a separate ROI-and-rotation
 * matrix for every image before assembling ImageMetadata. Malformed input ends the load with
 * InvalidFileException.
 */
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.Common;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.Linq;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders;

internal class ScanDataLoaderRthV1_6
{
	public static ScanDataLoadResult LoadData(ScanDataLoaderProperties loaderProperties)
	{
		// Deserialize to typed object
		BriviNorMetadataV1_6 jsonRoot = loaderProperties.MetadataRoot.ToObject<BriviNorMetadataV1_6>(BriviNorJsonSerializerUtils.CreateJsonSerializer())
			?? throw new InvalidFileException("Failed to parse json");

		(CameraMatrices? colorMatrices, CameraMatrices? niriMatrices) = GetMatrices(loaderProperties, jsonRoot);

		// A missing jaw section leaves its list null, not empty. ToList forces the Select, so
		// errors from LoadImage are thrown within LoadData.
		return new ScanDataLoadResult
		{
			ScannerProgramVersion = loaderProperties.ScannerProgramVersion,
			LowerJawImages = jsonRoot.Jaws?.LowerJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, colorMatrices, niriMatrices)).ToList(),
			UpperJawImages = jsonRoot.Jaws?.UpperJaw?.Images.Select(imagePair => LoadImagePair(loaderProperties, imagePair, colorMatrices, niriMatrices)).ToList(),
			RadialDistortionCoefficients = jsonRoot.RadialDistortionCoefficients?.Value,
			TangentialDistortionCoefficients = jsonRoot.TangentialDistortionCoefficients?.Value,
		};
	}

	/// <summary>
	/// Either result may be null when calibration data exists but has no entry of that type.
	/// </summary>
	private static (CameraMatrices? colorMatrices, CameraMatrices? niriMatrices) GetMatrices(ScanDataLoaderProperties loaderProperties, BriviNorMetadataV1_6 jsonTree)
	{
		if (jsonTree.CalibrationData == null)
		{
			if (jsonTree.CameraToPixel == null)
			{
				throw new InvalidFileException("camera_to_pixel is missing");
			}
			// Early briviNor FC scans don't include a full set of calibration data, but the colour camera is available separately
			CameraMatrices matrices = new(jsonTree.CameraToPixel.Value, jsonTree.ScanToCamTx.Value);
			return (matrices, matrices);
		}
		// Entries count only for camera 0 with type "color" or "niri"; null entries match neither
		// filter.
		var colorCalibrationData = jsonTree.CalibrationData.Where(calibrationData => calibrationData != null && calibrationData.CameraId == 0 && calibrationData.Type == "color").ToList();
		var niriCalibrationData = jsonTree.CalibrationData.Where(calibrationData => calibrationData != null && calibrationData.CameraId == 0 && calibrationData.Type == "niri").ToList();
		if (colorCalibrationData.Count > 1 || niriCalibrationData.Count > 1)
		{
			throw new InvalidFileException("Duplicate calibration data");
		}
		// Any other entry breaks the sum: entries color/0, niri/0 and niri/2 give 1 + 1 = 2
		// against a count of 3, so the file is rejected.
		if (jsonTree.CalibrationData.Count != colorCalibrationData.Count + niriCalibrationData.Count)
		{
			throw new InvalidFileException("Extraneous calibration data");
		}
		// A null here only fails later if an image of that type appears.
		CameraMatrices? colorMatrices = colorCalibrationData.Count > 0 ? GetMatricesFromCalibrationData(colorCalibrationData.First()) : null;
		CameraMatrices? niriMatrices = niriCalibrationData.Count > 0 ? GetMatricesFromCalibrationData(niriCalibrationData.First()) : null;
		return (colorMatrices, niriMatrices);

		// Scan-to-camera always comes from the root; only camera-to-pixel is taken from the entry.
		CameraMatrices GetMatricesFromCalibrationData(BriviNorMetadataV1_6.CalibrationDataType calibrationData)
		{
			return new CameraMatrices(calibrationData.CameraToPixel!.Value, jsonTree.ScanToCamTx!.Value);
		}
	}

	private static ImagePair LoadImagePair(ScanDataLoaderProperties loaderProperties, BriviNorMetadataV1_6.ImagePairType imagePair, CameraMatrices? colorMatrices, CameraMatrices? niriMatrices)
		{
			return ImagePair.CreateFromImagesWithGoodPositionMetadata(
				LoadImage(loaderProperties, imagePair.Color, ScannerCameraImageType.Color, colorMatrices),
				LoadImage(loaderProperties, imagePair.Niri, ScannerCameraImageType.NearInfrared, niriMatrices)
			);
		}

		private static ImageMetadata? LoadImage(ScanDataLoaderProperties properties, BriviNorMetadataV1_6.ImageType? jsonObject, ScannerCameraImageType imageType, CameraMatrices? cameraMatrices)
		{
			if (jsonObject == null)
			{
				return null;
			}
			// A present image with no matching camera matrices aborts the whole load.
			if (!cameraMatrices.HasValue)
			{
				throw new InvalidFileException($"No matrices for image type '{imageType}'");
			}
			// Built per image from that image's region of interest. The upper 3x3 block swaps the
			// first two axes with one sign flip; for RowMin 20 and ColMax 640 the fourth row is
			// (-20, 640, 0, 1).
			var regionOfInterestAndRotation = new Matrix4(
				0, -1, 0, 0,
				1, 0, 0, 0,
				0, 0, 1, 0,
				-jsonObject.Roi.RowMin, jsonObject.Roi.ColMax, 0, 1);
			// Size stays Size.Empty. The final flag is true when the position weight is at or
			// above the configured minimum.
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
