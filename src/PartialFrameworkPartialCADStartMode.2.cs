namespace EvreNor
{
    /// <summary>
    /// This matches the thimble and tooth-pocket modes, but the values are shifted down by one and
    /// there is no ExpertMode.
    /// </summary>
    public enum PartialFrameworkPartialCADStartMode
    {
        Forbidden = -2, //user can not start manually
        OnlyManually = -1, //user can start manually
        Default = 0, //don't start (can be called manually in Wizard!)
        Wizard = 1, //start in wizard
        WizardRequired = 2, //always use wizard!
    }
}
