namespace EvreNor
{
    /// <summary>
    /// The values are explicit and not in order. Default (0) is listed last, and 1 and 2 are
    /// unused.
    /// </summary>
    public enum VirtualExtractionInWizardMode
    {
        /// <summary>
        ///uses global settings to decide whether this options should be considered or not
        /// </summary>
        Disabled = -1,
        ExtractKeepPreop /*"Remove, and align with preop"*/ = 3,
        ExtractKeepDirectCopy /*"Kept as virtual prepared tooth"*/ = 4, /* the others are for backward compatibility only*/
        /// <summary>
        /// Per the comment above, 5 and 6 are kept only for backward compatibility.
        /// </summary>
        Skipped = 5,
        Extracted = 6,
        Default = 0,
        /// <summary>
        ///User needs to decide (crown or implant), Enabled forced if preop but not active on tooth selection
        /// </summary>
        ExtractKeepPreopUnlessPreopExists = 7,
    }
}
