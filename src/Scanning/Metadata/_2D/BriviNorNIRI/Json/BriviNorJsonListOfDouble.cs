/*
 * Parses a JSON string value into a list of doubles via ImportConversionHelper.ParseListOfDoubles.
 * The list is wrapped in a record so the converter applies only to properties of that record type,
 * and writing is not supported.
 */
using EvreNor.Scanning.Metadata._2D.Common;
using Newtonsoft.Json;


namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;

public record BriviNorJsonListOfDouble
{
    /// <summary>
    /// Starts as an empty list, so a record built without the converter never holds a null list.
    /// </summary>
    public List<double> Value { get; set; } = [];
}

public class BriviNorJsonListOfDoubleConverter : JsonConverter<BriviNorJsonListOfDouble>
{
    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, BriviNorJsonListOfDouble? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    public override BriviNorJsonListOfDouble? ReadJson(JsonReader reader, Type objectType, BriviNorJsonListOfDouble? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var str = (string)(reader.Value ?? throw new InvalidFileException("Expected " + reader.Path + " to be a string"));
        try
        {
            var listOfDoubles = ImportConversionHelper.ParseListOfDoubles(str);
            return new BriviNorJsonListOfDouble { Value = listOfDoubles };
        }
        catch (ArgumentException e)
        {
            throw new InvalidFileException(reader.Path + " is invalid", e);
        }
    }
}
