namespace EvreNor
{
    public enum VirtualGingivaDesignMode
    {
        /// <summary>
        /// -1 blocks the gingiva design completely, while 0 leaves the standard configuration in
        /// place.
        /// </summary>
        Prohibited = -1,

        /// <summary>
        /// This is the standard configuration.
        /// </summary>
        Default = 0,

        ExpertMode = 1,

        Wizard = 2,

        /// <summary>
        /// This differs from Wizard only in that the wizard step is compulsory.
        /// </summary>
        WizardRequired = 3,
    }
}
