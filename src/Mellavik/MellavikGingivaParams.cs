using Newtonsoft.Json;

using System.IO;

namespace EvreNor.Mellavik;

/// <summary>
/// Mellavik Gingiva settings
/// </summary>
public class MellavikGingivaParams
{
    /// <summary>
    /// Gets or sets minimal width of gingiva
    /// </summary>
    [JsonProperty("lowThickness")]
    public double LowThickness;
    /// <summary>
    /// Gets or sets maximal width of gingiva
    /// </summary>
    [JsonProperty("highThickness")]
    public double HighThickness;
    /// <summary>
    /// Gets or sets longitude resolution of gingiva (number of longitude lines)
    /// </summary>
    [JsonProperty("longitudeResolution")]
    public int LongitudeResolution;
    /// <summary>
    /// Gets or sets latitude resolution of gingiva (number of latitude lines)
    /// </summary>
    [JsonProperty("latitudeResolution")]
    public int LatitudeResolution;

    /// <summary>
    /// Reads from the stream's current position and leaves the stream open. Absent keys stay 0, and
    /// nothing checks that LowThickness is at most HighThickness.
    /// </summary>
    public static MellavikGingivaParams Deserialize(System.IO.Stream json)
    {
        return JsonConvert.DeserializeObject<MellavikGingivaParams>(
            new StreamReader(
            json).ReadToEnd());
    }


}
