using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using DentalConfig.Extensions;
using DentalConfig.RxForm.JsonSerialization.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvreNor.SyriBex.Model;

[Serializable]
public class RxForm
{
    public BelriRexRx BelriRexRx { get; set; } = new();

    /// <summary>
    /// Ensures BelriRexRx is never left null after deserialization, matching the initializer's
    /// default.
    /// </summary>
    [OnDeserialized]
    internal void OnDeserialized(StreamingContext context)
    {
        if (BelriRexRx == null)
        {
            BelriRexRx = new();
        }
    }
}
