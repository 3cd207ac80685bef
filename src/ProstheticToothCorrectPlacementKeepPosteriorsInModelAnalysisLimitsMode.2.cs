/*
 * Three-state override in which 0 defers to the application setting.
 */
namespace EvreNor
{
    public enum ProstheticToothCorrectPlacementKeepPosteriorsInModelAnalysisLimitsMode
    {
        UseApplicationSetting = 0,
        Enabled = 1,
        Disabled = 2,
    }
}
