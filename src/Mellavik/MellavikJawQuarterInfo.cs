using System.Drawing;

namespace EvreNor.Mellavik;

/// <summary>
/// JawQuarter class containing patient photo (photo may be null)
/// </summary>
public class MellavikJawQuarterInfo
{
    /// <summary>
    /// Set once in the constructor. This class never disposes the image.
    /// </summary>
    public Image PatientPhoto { get; }
    public MellavikJawQuarterInfo(Image bitmap) => PatientPhoto = bitmap;
}
