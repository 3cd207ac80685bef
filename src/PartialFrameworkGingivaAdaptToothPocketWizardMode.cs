namespace EvreNor
{
    public enum PartialFrameworkGingivaAdaptToothPocketWizardMode
    {
        // NOTE: When we add more Setting Modes, also add them as Filter to search for all implementations in PartialFrameworkGingivaAdaptToothPocketWizardTemplateService.SearchGingivaAdaptToothPocketWizardTemplatesAsync
        Prohibited = -1,
        Default = 0,
        ExpertMode = 1,
        Wizard = 2,
        /// <summary>
        /// WizardRequired is the strictest value, and Prohibited is the only negative one.
        /// </summary>
        WizardRequired = 3,
    }
}
