/*
 * Bottom trimming for bite splint teeth, from forbidden and locked (-2) to enforced (2).
 */
namespace EvreNor;

public enum BiteSplintToothTrimBottomMode
{
    ForbiddenAndNotChangeableByUser = -2,
    Deactivated = -1,
    Default = 0,
    Activated = 1,
    EnforcedForced = 2,
}
