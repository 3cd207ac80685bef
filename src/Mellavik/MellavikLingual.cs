using Newtonsoft.Json;
using System.Collections.Generic;

namespace EvreNor.Mellavik;

/// <summary>
/// Class holding a lingual control polygon
/// </summary>
public class MellavikLingual
{
    /// <summary>
    /// Null if "points" is absent. Otherwise the list keeps the JSON order.
    /// </summary>
    [JsonProperty("points")]
    public List<MellavikPointWithTranslation> Points;
}
