/*
 * Holds gingiva thickness bounds and longitude/latitude resolutions, filled from JSON by the keys
 * named on each field.
 */
using Newtonsoft.Json;
using System.IO;

namespace EvreNor.Mellavik
{
    public class MellavikGingivaParams
    {
        [JsonProperty("lowThickness")]
        public double LowThickness;

        [JsonProperty("highThickness")]
        public double HighThickness;

        [JsonProperty("longitudeResolution")]
        public int LongitudeResolution;

        [JsonProperty("latitudeResolution")]
        public int LatitudeResolution;

        public static MellavikGingivaParams Deserialize(Stream json)
        {
            // Reads the stream to its end from its current position. The reader is not disposed,
            // so the stream stays open.
            var result = JsonConvert.DeserializeObject<MellavikGingivaParams>(new StreamReader(json).ReadToEnd());
            return result;
        }
    }
}
