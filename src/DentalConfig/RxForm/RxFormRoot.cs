using System.Text.Json.Serialization;
using DentalConfig.RxForm.JsonSerialization.Model;

namespace DentalConfig.RxForm;

/// <summary>
/// DentalConfig Rx form JSON model (maker's DentalConfig assembly): the file's root object; in src with the rest of the model.
/// </summary>
public class RxFormRoot : IJsonOnDeserialized
{
    public BelriRexRxForm BelriRexRx { get; set; } = new();

    public void OnDeserialized() => BelriRexRx ??= new();
}
