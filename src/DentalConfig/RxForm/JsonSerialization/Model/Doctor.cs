using System.Text.Json;
using System.Text.Json.Serialization;

namespace DentalConfig.RxForm.JsonSerialization.Model;

/// <summary>
/// DentalConfig Rx form JSON model (maker's DentalConfig assembly); in src because its members hold this assembly's enums.
/// </summary>
public class Doctor : IJsonOnDeserialized
{
    public string CompanyName { get; set; }
    public string ClinicalId { get; set; }
    public string DoctorId { get; set; }
    public string BrivinorDoctorId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string ClinicAddress { get; set; }
    public string Phone { get; set; }
    [JsonExtensionData] public Dictionary<string, JsonElement> AdditionalData { get; set; } = new();

    public void OnDeserialized() => AdditionalData ??= new();
}
