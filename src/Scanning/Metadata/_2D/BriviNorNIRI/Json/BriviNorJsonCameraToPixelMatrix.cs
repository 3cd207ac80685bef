/*
 * Turns a JSON string holding a flattened camera-to-pixel matrix into a Matrix4 wrapped in a
 * record. The converter only reads, and parser ArgumentExceptions become InvalidFileException
 * carrying the reader's path.
 */
using EvreNor.Scanning.Metadata._2D.Common;
using DentalBaseDotNet;
using Newtonsoft.Json;


namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;

public record BriviNorJsonCameraToPixelMatrix
{
    public Matrix4 Value { get; set; }
}

public class BriviNorJsonCameraToPixelMatrixConverter : JsonConverter<BriviNorJsonCameraToPixelMatrix>
{
    /// <summary>
    /// With CanWrite false, Newtonsoft does not route serialization of this type through WriteJson.
    /// </summary>
    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, BriviNorJsonCameraToPixelMatrix? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    public override BriviNorJsonCameraToPixelMatrix? ReadJson(JsonReader reader, Type objectType, BriviNorJsonCameraToPixelMatrix? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // A JSON null yields no value and is rejected here, before parsing.
        var str = (string)(reader.Value ?? throw new InvalidFileException("Expected " + reader.Path + " to be a string"));

        try
        {
            var matrix4 = ImportConversionHelper.ToCameraToPixelMatrixFromFlattened(str);
            return new BriviNorJsonCameraToPixelMatrix { Value = matrix4 };
        }
        catch (ArgumentException e)
        {
            throw new InvalidFileException(reader.Path + " is invalid", e);
        }
    }
}
