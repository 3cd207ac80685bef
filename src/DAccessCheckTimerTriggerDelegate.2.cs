namespace EvreNor
{
    /// <summary>
    /// Three results: true, false, or null when the user cancelled, so callers must check for null
    /// before reading a bool.
    /// </summary>
    public delegate bool? DAccessCheckTimerTriggerDelegate(); // return value is null if cancel button pressed in MessageBox
}
