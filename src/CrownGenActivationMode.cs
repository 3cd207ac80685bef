namespace EvreNor
{
    // NOTE: If you add new items to this enum including adapting XML serialization code,
    //  then you have to decide what default value (X) to return in ReadActivationMode()!
    // Reason and example: Did you added a new cg recipe based on parameters provided by a new feature in cg in preselect wizard? This is not
    //  available in an older recipe.
    public enum CrownGenActivationMode
    {
        /// <summary>
        /// The zero member, Default, is what an unassigned field of this type holds. Disabled is
        /// the only negative value.
        /// </summary>
        Disabled = -1,
        Default = 0,
        Manually = 1,
        AutomaticallyOnLoadOfProject = 2,
        /// <summary>
        /// Renamed members keep their numbers, so stored integers still map to the same meaning.
        /// </summary>
        InWizardUserMustClick = 3,              // deprecated name: InPreselectWizard
        InWizardAutomatically = 4,              // deprecated name: InPreselectWizardAutomatically
    }
}
