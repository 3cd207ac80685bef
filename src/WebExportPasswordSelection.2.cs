namespace EvreNor
{
    /// <summary>
    /// Options about the password used for the web export.
    /// </summary>
    public enum WebExportPasswordSelection
    {
        /// <summary>
        /// No password is used for exporting the web export zip file.
        /// This is the standard option.
        /// </summary>
        None = 0,

        /// <summary>
        /// Do not use password.
        /// </summary>
        DontUsePassword,

        /// <summary>
        /// Use the default password.
        /// </summary>
        UseDefaultPassword,

        /// <summary>
        /// The user can specify a custom password
        /// </summary>
        UseCustomPassword,
    }
}
