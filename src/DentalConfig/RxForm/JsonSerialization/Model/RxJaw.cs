using System.Text.Json;
using System.Text.Json.Serialization;

namespace DentalConfig.RxForm.JsonSerialization.Model;

/// <summary>
/// DentalConfig Rx form JSON model (maker's DentalConfig assembly); in src because its members hold this assembly's enums.
/// </summary>
public class RxJaw : IJsonOnDeserialized
{
    public Dictionary<int, RxTooth> Upper { get; set; } = new();
    public Dictionary<int, RxTooth> Lower { get; set; } = new();
    [JsonExtensionData] public Dictionary<string, JsonElement> AdditionalData { get; set; } = new();

    /// <summary>
    /// A tooth written as null in the JSON is dropped rather than handed on as null.
    /// </summary>
    public void OnDeserialized()
    {
        Upper = (Upper ?? new()).Where(t => t.Value != null).ToDictionary(t => t.Key, t => t.Value);
        Lower = (Lower ?? new()).Where(t => t.Value != null).ToDictionary(t => t.Key, t => t.Value);
        AdditionalData ??= new();
    }
}
