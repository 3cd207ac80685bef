namespace EvreNor
{
    /// <summary>
    /// The modes are ordered by how strongly the command is pushed, from prohibited (-1) to a
    /// required wizard step (3).
    /// </summary>
    public enum PartialFrameworkGingivaAdaptToothPocketWizardMode
    {
        Prohibited = -1, //user can start manually
        Default = 0, //don't start (can be called manually in Wizard!)
        ExpertMode = 1, //start as expert command
        Wizard = 2, //start in wizard
        WizardRequired = 3, //always use wizard!
    }
}
