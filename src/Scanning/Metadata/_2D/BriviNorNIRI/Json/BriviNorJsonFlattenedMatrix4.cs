/*
 * Reads a JSON string with the same read-only pattern as the camera-to-pixel converter, but
 * ToMatrix4FromFlattened parses it into a general Matrix4.
 */
using EvreNor.Scanning.Metadata._2D.Common;
using DentalBaseDotNet;
using Newtonsoft.Json;


namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;

public record BriviNorJsonFlattenedMatrix4
{
    public Matrix4 Value { get; set; }
}

public class BriviNorJsonFlattenedMatrix4Converter : JsonConverter<BriviNorJsonFlattenedMatrix4>
{
    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, BriviNorJsonFlattenedMatrix4? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    public override BriviNorJsonFlattenedMatrix4? ReadJson(JsonReader reader, Type objectType, BriviNorJsonFlattenedMatrix4? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // Only a null value is checked here; the parser in the try block validates the string
        // itself.
        var str = (string)(reader.Value ?? throw new InvalidFileException("Expected " + reader.Path + " to be a string"));

        try
        {
            var matrix4 = ImportConversionHelper.ToMatrix4FromFlattened(str);
            return new BriviNorJsonFlattenedMatrix4 { Value = matrix4 };
        }
        catch (ArgumentException e)
        {
            // Wrapping keeps the parser's ArgumentException as the inner exception and adds which
            // JSON property was bad.
            throw new InvalidFileException(reader.Path + " is invalid", e);
        }
    }
}
