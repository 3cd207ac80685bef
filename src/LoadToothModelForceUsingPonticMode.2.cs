/*
 * Pontic use when loading tooth models: negative values disable it, zero is the default, positive
 * values enable it.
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
