namespace EvreNor;


public enum VirtualExtractionInWizardMode
{
    /// <summary> Compatible with ToothModelBuilder versions before 3.6.3155.35660 </summary>
    Disabled = -1,

    Default = 0,

    /// <summary>
    /// Numbering skips 1 and 2, so values 3 to 7 match VirtualExtractionOrCopyInWizardMode.
    /// </summary>
    ExtractKeepPreop = 3,

    ExtractKeepDirectCopy = 4,

    Skipped = 5, //only result

    Extracted = 6,

    ExtractKeepPreopUnlessPreopExists = 7,
}
