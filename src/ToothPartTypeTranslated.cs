/*
 * Wraps a ToothPartType so that it shows as its translated text, found by the enum's name in
 * ConfigBase.Translation. It also converts whole lists between plain and wrapped values, keeping
 * their order.
 */
using DentalConfig;
using System.Collections.Generic;

namespace EvreNor;

public class ToothPartTypeTranslated
{
    public ToothPartType ToothPartType { get; set; }
    /// <summary>
    /// The lookup runs on each read and is not cached.
    /// </summary>
    public string Translated => ConfigBase.Translation[ToothPartType.ToString()];

    public ToothPartTypeTranslated(ToothPartType tpt)
    {
        ToothPartType = tpt;
    }

    public static List<ToothPartTypeTranslated> FromList(List<ToothPartType> lst)
    {
        List<ToothPartTypeTranslated> res = new();
        foreach (ToothPartType tpt in lst)
        {
            res.Add(new ToothPartTypeTranslated(tpt));
        }
        return res;
    }

    /// <summary>
    /// Reverses FromList, so a round trip gives back the same values in the same order.
    /// </summary>
    public static List<ToothPartType> ToList(List<ToothPartTypeTranslated> lst)
    {
        List<ToothPartType> res = new();
        foreach (ToothPartTypeTranslated tpt in lst)
        {
            res.Add(tpt.ToothPartType);
        }
        return res;
    }

    public override string ToString()
    {
        return Translated;
    }
}
