namespace EvreNor
{
    public enum ScrewHoleDesignMode
    {
        DisabledCompletely = -2,
        NeverInWizard = -1, // don´t add WizardTemplate for design ScrewHole
        Default = 0,
        /// <summary>
        /// The positive values pair up: 1 and 2 are wizard versus required, and 3 and 4 add
        /// snapping.
        /// </summary>
        AlwaysInWizardAndAlwaysEnabled = 1,
        AlwaysRequiredAndAlwaysEnabled = 2,
        AlwaysInWizardAndAlwaysEnabledAndAlwaysSnapped = 3, // for 1.6mm fixed screws. Not sure whether this is really used.
        AlwaysRequiredAndAlwaysEnabledAndAlwaysSnapped = 4, // for 1.6mm fixed screws
    }
}
