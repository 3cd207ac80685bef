namespace EvreNor
{
    public enum OverpressDesignMode
    {
        // NOTE: When we add more Setting Modes, also add Filter for all implementations in OverpressDesignTemplateService.SearchOverpressDesignConstructionTemplatesAsync
        Disabled = -1,
        /// <summary>
        /// Disabled sits below Default, so a negative value means off.
        /// </summary>
        Default = 0,
        InExpertModeOnly = 1,
        InWizard = 2,
    }
}
