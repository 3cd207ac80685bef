/*
 * Holds the general section of an Rx form as read from JSON: scan and patient identifiers, engine,
 * arch, media and report choices, and free text. Members the JSON omits keep their initial values,
 * and unknown members land in AdditionalData.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using EvreNor;
using EvreNor.SyriBex.Model;

namespace DentalConfig.RxForm.JsonSerialization.Model;

/// <summary>
/// DentalConfig Rx form JSON model (maker's DentalConfig assembly); in src because its members hold this assembly's enums.
/// </summary>
public class RxGeneral : IJsonOnDeserialized
{
    public string ScanId { get; set; }
    public ToothAlignmentEngine FiposEngine { get; set; } = ToothAlignmentEngine.Unspecified;
    public ArchType Arch { get; set; } = ArchType.Both;
    public VideoSelection Video { get; set; } = VideoSelection.No;
    public PhotoSelection Photo { get; set; } = PhotoSelection.No;
    public ReportSelection Report { get; set; } = ReportSelection.Yes;
    public string ClientName { get; set; }
    public string PatientName { get; set; }
    public string ToothShade { get; set; }
    public string PlannedRestorativeMaterial { get; set; }
    public string Notes { get; set; }
    [JsonExtensionData] public Dictionary<string, JsonElement> AdditionalData { get; set; } = new();

    /// <summary>
    /// Leaves AdditionalData non-null after reading, so callers need not check it.
    /// </summary>
    public void OnDeserialized() => AdditionalData ??= new();
}
