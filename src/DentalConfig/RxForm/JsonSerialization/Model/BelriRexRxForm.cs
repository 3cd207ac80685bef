using System.Text.Json;
using System.Text.Json.Serialization;

namespace DentalConfig.RxForm.JsonSerialization.Model;

/// <summary>
/// DentalConfig Rx form JSON model (maker's DentalConfig assembly); in src because its members hold this assembly's enums.
/// </summary>
public class BelriRexRxForm : IJsonOnDeserialized
{
    public string Version { get; set; }
    public RxGeneral General { get; set; } = new();
    public Doctor Doctor { get; set; } = new();
    public Lab Lab { get; set; } = new();
    public Patient Patient { get; set; } = new();
    public RxJaw Jaw { get; set; } = new();
    [JsonExtensionData] public Dictionary<string, JsonElement> AdditionalData { get; set; } = new();

    public void OnDeserialized()
    {
        General ??= new();
        Doctor ??= new();
        Lab ??= new();
        Patient ??= new();
        Jaw ??= new();
        AdditionalData ??= new();
    }
}
