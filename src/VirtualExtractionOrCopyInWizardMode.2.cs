/*
 * Wizard modes for virtual extraction or copy; Disabled is -1, so the zero default value is
 * Default.
 */
namespace EvreNor
{
    public enum VirtualExtractionOrCopyInWizardMode
    {
        Disabled = -1,
        Default = 0,
        CopyAsPreop = 1,
        CopyAsDirectCopy = 2,
        ExtractKeepPreop = 3,
        ExtractKeepDirectCopy = 4,
        Skipped = 5,
        Extracted = 6,
        ExtractKeepPreopUnlessPreopExists = 7,
    }
}
