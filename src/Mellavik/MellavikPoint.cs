using Newtonsoft.Json;
using DentalBaseDotNet;

namespace EvreNor.Mellavik;

public class MellavikTranslations
{
    /// <summary>
    /// Only the entry under key "0" is read; other keys are ignored.
    /// </summary>
    [JsonProperty("0")]
    public MellavikPoint Point { get; set; }

    /// <summary>
    /// Converts the Point object to a three-dimensional algebra vector (DentalBase)
    /// </summary>
    /// <returns>the point as a vector</returns>
    public Vec3 ToVec3() => Point.ToVec3();
}

public class MellavikPointWithTranslation
{
    [JsonProperty("translations")]
    public MellavikTranslations Translations { get; set; }

    /// <summary>
    /// Converts the Point object to a three-dimensional algebra vector (DentalBase)
    /// </summary>
    /// <returns>the point as a vector</returns>
    public Vec3 ToVec3() => Translations?.ToVec3() ?? Vec3.NaN;
}
