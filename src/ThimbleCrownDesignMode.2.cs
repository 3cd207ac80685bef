namespace EvreNor
{
    /// <summary>
    /// This uses the same scale as the tooth-pocket wizard mode.
    /// </summary>
    public enum ThimbleCrownDesignMode
    {
        Prohibited = -1, //user can start manually
        Default = 0, //don't start (can be called manually in Wizard!)
        ExpertMode = 1, //start as expert command
        Wizard = 2, //start in wizard
        WizardRequired = 3, //always use wizard!
    }
}
