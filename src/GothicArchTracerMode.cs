/*
 * Signed mode scale from -2 to 2, plus the values -3 and 3 declared last, so declaration order
 * differs from numeric order.
 */
namespace EvreNor
{
    public enum GothicArchTracerMode
    {
        Forbidden = -2,
        DisabledByDefault = -1,
        Default = 0,
        EnabledByDefault = 1,
        Enforced = 2,
        GothicArchTracerDisabledForceAlways = -3,
        GothicArchTracerEnabledForceAlways = 3,
    }
}
