using System;
using System.Collections.Generic;
using System.IO;

namespace EvreNor.Mellavik;

/// <summary>
/// Jaw class containing all teeth of same level in jaw and implicits
/// </summary>
public class MellavikJaw
{
    /// <summary>
    /// Gets or sets Baseline
    /// </summary>
    public MellavikBaseline BaseLine;
    /// <summary>
    /// Gets or sets Gingiva shape settings
    /// </summary>
    public MellavikGingivaParams GingivaParams;
    /// <summary>
    /// Gets or sets Jaw: first quarter
    /// </summary>
    public MellavikJawQuarterInfo JawFirstQuarterTrim;
    /// <summary>
    /// Gets or sets Jaw: second quarter
    /// </summary>
    public MellavikJawQuarterInfo JawSecondQuarterTrim;
    /// <summary>
    /// Gets or sets Axis Converter
    /// </summary>
    public MellavikOriginalAxisConverter OriginalConverter;
    /// <summary>
    /// Gets or sets Jaw Scan
    /// </summary>
    public MemoryStream JawScan;
    /// <summary>
    /// Gets or sets a list of teeth in jaw
    /// </summary>
    public List<MellavikTooth> Teeth = new List<MellavikTooth>();

}
