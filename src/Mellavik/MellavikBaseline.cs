using Newtonsoft.Json;

using System.IO;

namespace EvreNor.Mellavik;

/// <summary>
/// Newtonsoft fills these public fields by their JSON names. Absent keys leave them null.
/// </summary>
public class MellavikBaseline
{
    /// <summary>
    /// Translation in JSON string
    /// </summary>
    [JsonProperty("translation")]
    public MellavikBaselineTranslation Translation;

    /// <summary>
    /// Has no members, so any content under "translation" is dropped.
    /// </summary>
    public class MellavikBaselineTranslation
    {
    }

    /// <summary>
    /// Deserializes a json string into an object instance
    /// </summary>
    /// <param name="json">json string</param>
    /// <returns>parsed baseline object</returns>
    public static MellavikBaseline Deserialize(MemoryStream json)
    {
        // Reads from the stream's current position to its end and leaves the stream open for the
        // caller. An empty stream yields null.
        return JsonConvert.DeserializeObject<MellavikBaseline>(new StreamReader(json).ReadToEnd());
    }

    /// <summary>
    /// Plane
    /// </summary>
    [JsonProperty("plane")]
    public MellavikPlane Plane;
    public class MellavikPlane
    {
        /// <summary>
        /// Plane's normal vector in JSON string
        /// </summary>
        [JsonProperty("normal")]
        public MellavikPoint Normal;
        /// <summary>
        /// Plane's distance from origin
        /// </summary>
        [JsonProperty("distance")]
        public double Distance;
    }

    /// <summary>
    /// Points
    /// </summary>
    [JsonProperty("labial")]
    public MellavikLabial Labial;

    /// <summary>
    /// Points
    /// </summary>
    [JsonProperty("lingual")]
    public MellavikLingual Lingual;

    #region Point for General Use

    /// <summary>
    /// Only "translations" is read; other keys of a point are ignored.
    /// </summary>
    public class Point
    {
        [JsonProperty("translations")]
        public MellavikTranslations Translations;

    }
    #endregion
}
