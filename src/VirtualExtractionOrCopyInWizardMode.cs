namespace EvreNor;


/// <summary>
/// Members 3 to 7 share names and values with VirtualExtractionInWizardMode, so an int cast between
/// the two keeps the member name.
/// </summary>
public enum VirtualExtractionOrCopyInWizardMode
{
    /// <summary> Compatible with ToothModelBuilder versions before 3.7 </summary>
    Disabled = -1,

    Default = 0,

    CopyAsPreop = 1,

    CopyAsDirectCopy = 2,

    ExtractKeepPreop = 3,

    ExtractKeepDirectCopy = 4,

    Skipped = 5, //only result

    Extracted = 6,

    ExtractKeepPreopUnlessPreopExists = 7,
}
