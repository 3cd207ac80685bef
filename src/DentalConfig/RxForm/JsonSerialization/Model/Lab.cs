using System.Text.Json;
using System.Text.Json.Serialization;

namespace DentalConfig.RxForm.JsonSerialization.Model;

/// <summary>
/// DentalConfig Rx form JSON model (maker's DentalConfig assembly); in src because its members hold this assembly's enums.
/// </summary>
public class Lab : IJsonOnDeserialized
{
    public string LaboratoryName { get; set; }
    public string WelnodorUser { get; set; }
    public string UserId { get; set; }
    public string BrivinorLabUserId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Address { get; set; }
    public string Phone { get; set; }
    [JsonExtensionData] public Dictionary<string, JsonElement> AdditionalData { get; set; } = new();

    public void OnDeserialized() => AdditionalData ??= new();
}
