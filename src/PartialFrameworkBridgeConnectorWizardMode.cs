namespace EvreNor
{
    public enum PartialFrameworkBridgeConnectorWizardMode
    {
        // NOTE: When we add more Setting Modes, also add them as Filter to search for all implementations in PartialFrameworkBridgeConnectorWizardTemplateService.SearchFrameworkBridgeConnectorConstructionTemplatesAsync
        Forbidden = -2,
        OnlyAfterStartOverdenture = -1,
        Default = 0,
        AllowBeforeStartOverdenture = 1,

        /// <summary>
        /// Values 2 and 3 extend value 1 with a virtual gingiva condition, and 3 also accepts
        /// gingiva planned in the wizard.
        /// </summary>
        AllowBeforeStartOverdentureWhenVirtualGingivaIsPresent = 2,
        AllowBeforeStartOverdentureWhenVirtualGingivaIsPresentOrPlannedInWizard = 3
    }
}
