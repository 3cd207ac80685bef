/*
 * Newtonsoft.Json target for Angie 1.6 scan metadata. The version strings, scan-to-camera matrix
 * and calibration list are required, and "jaws" is optional.
 */
using System.Collections.Generic;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using Newtonsoft.Json;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders;

/// <summary>
/// Same shape as 1.5, but the jaw and calibration types come from BriviNorMetadataV1_6.
/// </summary>
public class BriviNorMetadataAngieV1_6
{
	[JsonProperty("file version", Required = Required.Always)]
	public string FileVersion { get; set; } = "";

	[JsonProperty("compatibility version", Required = Required.Always)]
	public string CompatibilityVersion { get; set; } = "";

	[JsonProperty("program version", Required = Required.Always)]
	public string ProgramVersion { get; set; } = "";

	/// <summary>
	/// Stays null when "jaws" is absent.
	/// </summary>
	[JsonProperty("jaws")]
	public BriviNorMetadataV1_6.JawsType? Jaws { get; set; }

	[JsonProperty("scan_to_cam_tx", Required = Required.Always)]
	public BriviNorJsonFlattenedMatrix4 ScanToCamTx { get; set; } = new();

	/// <summary>
	/// A missing or null "calibration_data" throws during deserialization, while an empty array
	/// gives an empty list.
	/// </summary>
	[JsonProperty("calibration_data", Required = Required.Always)]
	public List<BriviNorMetadataV1_6.CalibrationDataType> CalibrationData { get; set; } = new();
}
