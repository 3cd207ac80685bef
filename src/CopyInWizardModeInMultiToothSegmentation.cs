/*
 * Signed modes: negatives disable, zero is default, positives enable, with bite-splint variants at
 * ±2.
 */
namespace EvreNor
{
    public enum CopyInWizardModeInMultiToothSegmentation
    {
        DisabledForBiteSplints = -2,
        Disabled = -1,
        Default = 0,
        Enabled = 1,
        EnabledForBiteSplints = 2,
    }
}
