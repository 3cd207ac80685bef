using System.Text.Json;
using System.Text.Json.Serialization;
using EvreNor.SyriBex.Model;

namespace DentalConfig.RxForm.JsonSerialization.Model;

/// <summary>
/// DentalConfig Rx form JSON model (maker's DentalConfig assembly); in src because its members hold this assembly's enums.
/// </summary>
public class Patient : IJsonOnDeserialized
{
    public string LastName { get; set; }
    public string FirstName { get; set; }
    public DateTime? DateOfBirth { get; set; }
    public Gender Gender { get; set; } = Gender.NotSpecified;
    [JsonExtensionData] public Dictionary<string, JsonElement> AdditionalData { get; set; } = new();

    public void OnDeserialized() => AdditionalData ??= new();
}
