namespace EvreNor
{
    /// <summary>
    /// Disabled is -1 and Default is 0, so an unset value falls back to the user's decision rather
    /// than turning copying off.
    /// </summary>
    public enum DuplicateDentureMode
    {    
        /// <summary>
        /// No Mode set. No denture data copy if User replaces a tooth without library or indication specified.
        /// </summary>
        Disabled = -1,
        /// <summary>
        /// fallback to user decision.
        /// </summary>
        Default = 0,
        /// <summary>
        /// always replace denture tooth with copy of existing analogon denture tooth to save creation time.
        /// </summary>
        Enabled = 1,
    }
}
