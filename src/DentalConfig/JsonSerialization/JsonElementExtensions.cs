using System.Text.Json;

namespace DentalConfig.JsonSerialization;

/// <summary>
/// DentalConfig JSON helper (maker's DentalConfig assembly): turns a System.Text.Json element into plain .NET values; in src next to the Rx form model that needs it.
/// </summary>
public static class JsonElementExtensions
{
    /// <summary>
    /// Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, whole numbers that fit long, other numbers double, strings string, true/false bool, null and undefined null.
    /// </summary>
    public static object GetObject(this JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                var dictionary = new Dictionary<string, object>();
                foreach (var property in element.EnumerateObject())
                    dictionary[property.Name] = property.Value.GetObject();
                return dictionary;
            case JsonValueKind.Array:
                return element.EnumerateArray().Select(item => item.GetObject()).ToList();
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                if (element.TryGetInt64(out var integer))
                    return integer;
                return element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }
}
