/*
 * Nesting enforcement for prosthetic teeth, which can depend on basal adaptation.
 */
namespace EvreNor
{
    public enum ProstheticToothEnforceNestingMode
    {
        Forbidden = -1,
        Default = 0,
        DependingOnBasalAdaptation = 1,
        Enforce = 2,
    }
}
