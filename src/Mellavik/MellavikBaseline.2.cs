using Newtonsoft.Json;
using System.IO;

namespace EvreNor.Mellavik
{
    public class MellavikBaseline
    {
        [JsonProperty("translation")]
        public MellavikBaselineTranslation Translation;

        [JsonProperty("plane")]
        public MellavikPlane Plane;

        [JsonProperty("labial")]
        public MellavikLabial Labial;

        [JsonProperty("lingual")]
        public MellavikLingual Lingual;


        /// <summary>
        /// Has no members, so any "translation" content in the JSON is ignored.
        /// </summary>
        public class MellavikBaselineTranslation
        {
        }

        public class MellavikPlane
        {
            [JsonProperty("normal")]
            public MellavikPoint Normal;

            [JsonProperty("distance")]
            public double Distance;
        }

        /// <summary>
        /// Not referenced by MellavikBaseline's own fields; the labial and lingual points use
        /// MellavikPointWithTranslation.
        /// </summary>
        public class Point
        {
            [JsonProperty("translations")]
            public MellavikTranslations Translations;
        }

        public static MellavikBaseline Deserialize(MemoryStream json)
        {
            // Reads from the stream's current position, which is not reset here, unlike
            // MellavikLineAroundTooth.Deserialize. The reader is not disposed, so the stream stays
            // open.
            var result = JsonConvert.DeserializeObject<MellavikBaseline>(new StreamReader(json).ReadToEnd());
            return result;
        }
    }
}
