/*
 * Holds one parsed tooth. The nested MellavikToothDeserializer maps the per-tooth setup JSON by
 * its camel-case property names with Newtonsoft.Json, and the jaw parsers copy its values into a
 * MellavikTooth.
 */
using System.IO;
using DentalBaseDotNet;
using Newtonsoft.Json;

namespace EvreNor.Mellavik;

public class MellavikTooth
{
    public int ToothNumber;
    public MemoryStream? Shape;
    public MemoryStream? DesignerShape;
    public MellavikLineAroundTooth? LineAroundTooth;
    public Vec3 CrownCenter;
    public Vec3 RootCenter;

    public int ExtractionStage;

    public class MellavikToothDeserializer
    {
        [JsonProperty("uniqueId")] public int UniqueId;

        [JsonProperty("dentalTypeId")] public int DentalTypeId;

        [JsonProperty("crownCenter")] public MellavikPoint CrownCenter;

        [JsonProperty("rootCenter")] public MellavikPoint RootCenter;

        [JsonProperty("extractionStage")] public int ExtractionStage;

        /// <summary>
        /// Rewinds the stream and reads all of it as text, so it works even on a buffer left at its
        /// end. A JSON document that is just null yields null, which the shown callers skip.
        /// </summary>
        public static MellavikToothDeserializer? Deserialize(MemoryStream json)
        {
            json.Position = 0;

            var result = JsonConvert.DeserializeObject<MellavikToothDeserializer>(new StreamReader(json).ReadToEnd());

            return result;
        }
    }
}
