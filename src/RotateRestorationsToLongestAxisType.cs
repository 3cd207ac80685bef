namespace EvreNor;

/// <summary>
/// Missing enum of this assembly: value type of the setting RotateRestorationsToLongestAxis. Values above Disabled put the longer
/// axis of the restoration's box on x, values below it the shorter one (ToothPartTypes compares against Disabled).
/// </summary>
public enum RotateRestorationsToLongestAxisType
{
    ShortestAxisOnX = -1,
    Disabled = 0,
    LongestAxisOnX = 1,
}
