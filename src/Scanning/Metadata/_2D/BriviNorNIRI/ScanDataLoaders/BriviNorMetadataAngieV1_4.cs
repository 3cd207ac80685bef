/*
 * Newtonsoft.Json target for Angie 1.4 scan metadata. Image entries are nested as jaws, then an
 * upper and lower jaw, then image pairs, then a color and a near-infrared image. The three version
 * strings are required. The camera matrices and distortion vectors are nullable and stay null when
 * the JSON omits them.
 */
using System.Collections.Generic;
using DentalConfig.Extensions;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using Newtonsoft.Json;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders;

public class BriviNorMetadataAngieV1_4
{
	/// <summary>
	/// With Required.Always, deserialization throws if the key is missing or null.
	/// </summary>
	[JsonProperty("program version", Required = Required.Always)]
	public string ProgramVersion { get; set; } = "";

	[JsonProperty("file version", Required = Required.Always)]
	public string FileVersion { get; set; } = "";

	[JsonProperty("compatibility version", Required = Required.Always)]
	public string CompatibilityVersion { get; set; } = "";

	/// <summary>
	/// When "jaws" is absent, this stays null, so callers must check before reading images.
	/// </summary>
	[JsonProperty("jaws")]
	public JawsType? Jaws { get; set; }

	[JsonProperty("camera_to_pixel")]
	public BriviNorJsonCameraToPixelMatrix? CameraToPixel { get; set; }

	[JsonProperty("scan_to_cam_tx")]
	public BriviNorJsonFlattenedMatrix4? ScanToCamTx { get; set; }

	[JsonProperty("K_vector")]
	public BriviNorJsonListOfDouble? RadialDistortionCoefficients { get; set; }

	[JsonProperty("P_vector")]
	public BriviNorJsonListOfDouble? TangentialDistortionCoefficients { get; set; }

	/// <summary>
	/// Either jaw may be missing, leaving that property null.
	/// </summary>
	public class JawsType
	{
		[JsonProperty("lower_jaw")]
		public Jaw? LowerJaw { get; set; }

		[JsonProperty("upper_jaw")]
		public Jaw? UpperJaw { get; set; }
	}

	public class Jaw
	{
		/// <summary>
		/// A jaw present in the JSON must carry an "images" array; an empty array is accepted.
		/// </summary>
		[JsonProperty("images", Required = Required.Always)]
		public List<ImagePair> Images { get; set; } = new();
	}

	/// <summary>
	/// Either image of a pair may be absent, so a pair can hold only color, only near-infrared, or
	/// neither.
	/// </summary>
	public class ImagePair
	{
		[JsonProperty("color")]
		public Image? ColorImage { get; set; }

		[JsonProperty("niri")]
		public Image? NearInfraredImage { get; set; }
	}

	public class Image
	{
		/// <summary>
		/// Every listed field of an image is required, so one incomplete image fails the whole
		/// deserialization.
		/// </summary>
		[JsonProperty("url", Required = Required.Always)]
		public string Url { get; set; } = "";

		[JsonProperty("camera_id", Required = Required.Always)]
		public int CameraId { get; set; }

		[JsonProperty("scan_id", Required = Required.Always)]
		public int ScanId { get; set; }

		[JsonProperty("position_weight", Required = Required.Always)]
		public double PositionWeight { get; set; }

		[JsonProperty("timestamp", Required = Required.Always)]
		public double Timestamp { get; set; }

		[JsonProperty("local_to_world_tx", Required = Required.Always)]
		public BriviNorJsonFlattenedMatrix4 LocalToWorldTx { get; set; } = new();
	}
}
