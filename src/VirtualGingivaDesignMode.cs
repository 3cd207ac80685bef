namespace EvreNor;


public enum VirtualGingivaDesignMode
{
    /// <summary>
    /// Prohibited is the only negative value. An unset field holds Default.
    /// </summary>
    Prohibited = -1,

    /// <summary>Compatible with ToothModelBuilder versions before 3.1</summary>
    Default = 0,

    ExpertMode = 1,

    Wizard = 2,
    WizardRequired = 3,
}
