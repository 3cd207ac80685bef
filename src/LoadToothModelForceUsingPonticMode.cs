/*
 * Pontic setting ranging from forbidden (-2) through default (0) to enforced (2).
 */
namespace EvreNor
{
    public enum LoadToothModelForceUsingPonticMode
    {
        ForbiddenAndNotChangeableByUser = -2,
        Deactivated = -1,
        Default = 0,
        Activated = 1,
        EnforcedForced = 2,
    }
}
