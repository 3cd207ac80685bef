using System.Text.Json;
using System.Text.Json.Serialization;

namespace DentalConfig.RxForm;

/// <summary>
/// DentalConfig Rx form JSON reader (maker's DentalConfig assembly); in src with the model it reads.
/// </summary>
public static class OrthoRxFormJsonSerializer
{
    /// <summary>
    /// Enums are read from their names or their numbers; member names match case-insensitively.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        ReadCommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public static RxFormRoot Import(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        return Import(stream);
    }

    public static RxFormRoot Import(Stream stream)
    {
        var root = JsonSerializer.Deserialize<RxFormRoot>(stream, Options) ?? throw new InvalidDataException("The Rx form file holds no form.");
        root.BelriRexRx ??= new();
        return root;
    }
}
