namespace EvreNor
{
    public enum ProstheticToothCorrectPlacementKeepPosteriorsInModelAnalysisLimitsMode
    {
        // NOTE: When we add more Setting Modes, also add them as Filter to search for all possible implementations
        UseApplicationSetting = 0,
        /// <summary>
        /// Zero defers to the application setting, and 1 and 2 override it either way.
        /// </summary>
        Enabled = 1,
        Disabled = 2,
    }
}
