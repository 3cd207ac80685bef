namespace EvreNor
{
    /// <summary>
    /// Bei einem Welnodor basierten Projekt, bei dem Scandaten einem Typ innerhalb WelnodorModel
    /// zugeordnet wurden, wird das Einkleben von detected Scandaten eines cases initial gestartet
    /// </summary>
    public enum CrownGenActivationMode
    {
        /// <summary>
        /// Disabled is -1 and Default is 0, so a field left at its zero default reads as Default,
        /// not Disabled.
        /// </summary>
        Disabled = -1,
        Default = 0,
        /// <summary>
        /// The values rise from manual start to automatic start, first on project load, then inside
        /// the wizard.
        /// </summary>
        Manually = 1,
        AutomaticallyOnLoadOfProject = 2,
        InWizardUserMustClick = 3,
        InWizardAutomatically = 4,
    }
}
