namespace EvreNor;

/// <summary>
/// Missing enum of this assembly: value type of the setting RotateRestorationsToDentalMidline. Values 1 to 4 align the restoration
/// to the dental midline and then turn it by 0, 90, 180 or 270 degrees about z (ToothPartTypes counts the turns from the value).
/// </summary>
public enum RotateRestorationsToMesialMidlineType
{
    Disabled = 0,
    Rotate0 = 1,
    Rotate90 = 2,
    Rotate180 = 3,
    Rotate270 = 4,
}
