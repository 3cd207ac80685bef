/*
 * Copy-in wizard modes with explicit values; the numbering skips 3, 4 and 6 through 19.
 */
namespace EvreNor
{
    public enum CopyInWizardMode
    {
        Disabled = -1,
        Default = 0,
        CopyAsPreop = 1,
        CopyAsDirectCopy = 2,
        Skipped = 5,
        CopyAsDirectCopyInMultiToothSegmentation = 20,
    }
}
