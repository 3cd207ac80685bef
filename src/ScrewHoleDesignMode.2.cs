namespace EvreNor
{
    public enum ScrewHoleDesignMode
    {
        /// <summary>
        /// Do not show and after import crown is patched if there were screw holes with special material library entries
        /// </summary>
        DisabledCompletely = -2,

        /// <summary>
        /// Note: not used anymore because the shown screw hole is now only informational...
        /// so the following behaviour is used (4)
        /// 
        /// Place holes also in wizard added bridges and show additional dialog with disable functionality.
        /// Screw holes that shall not be there e.g. because of implant locations that are needed can 
        /// be deactivated there by the user.
        /// Scenario 3beta (bridge referenced by locked implant library entries)
        /// 
        /// i.e. Hiding the crown bottom lock pad overlaps may be worth considering. 
        /// (As it was mentioned in the Scenario 3beta description). 
        /// This causes (temporary but permanent till bridge is undone) hidden molar teeth/missing teeth
        /// gaps and (permanent) crown top lock pads on screw channels (because changes at open holes are not allowed)
        ///                                  
        /// </summary>
        NeverInWizard = -1,
        /// <summary>
        /// Values 3 and 4 add snapping to 1 and 2. Required (2 and 4) goes beyond InWizard (1 and
        /// 3).
        /// </summary>
        Default = 0,
        AlwaysInWizardAndAlwaysEnabled = 1,
        AlwaysRequiredAndAlwaysEnabled = 2,
        AlwaysInWizardAndAlwaysEnabledAndAlwaysSnapped = 3,
        AlwaysRequiredAndAlwaysEnabledAndAlwaysSnapped = 4,
    }
}
