/*
 * Five-step scale from Forbidden at -2 through Default at 0 to Enforce at 2.
 */
namespace EvreNor
{
    public enum DenturePresetProductionBlankAlignmentMode
    {
        Forbidden = -2,
        DisabledByDefault = -1,
        Default = 0,
        Prefer = 1,
        Enforce = 2,
    }
}
