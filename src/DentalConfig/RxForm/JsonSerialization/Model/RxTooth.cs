using System.Text.Json;
using System.Text.Json.Serialization;
using EvreNor.SyriBex.Model;

namespace DentalConfig.RxForm.JsonSerialization.Model;

/// <summary>
/// DentalConfig Rx form JSON model (maker's DentalConfig assembly); in src because its members hold this assembly's enums.
/// </summary>
public class RxTooth : IJsonOnDeserialized
{
    public bool Extracted { get; set; }
    public bool Unmovable { get; set; }
    public bool Attachment { get; set; }
    public bool Crown { get; set; }
    public bool Veneer { get; set; }
    public ToothIntegrity ToothIntegrity { get; set; } = ToothIntegrity.Residual;
    [JsonExtensionData] public Dictionary<string, JsonElement> AdditionalData { get; set; } = new();

    public void OnDeserialized() => AdditionalData ??= new();
}
