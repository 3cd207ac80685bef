namespace EvreNor
{
    public enum OcclusalPlaneRegistrationMode
    {
        /// <summary>
        /// This is the only negative value; it sits below Default and forbids registration.
        /// </summary>
        Forbidden = -1,
        // NOTE: When we add more Setting Modes, also add them in ProductService.GetProsthodonticProductSearchFilter as Filter to search for all possible implementations
        Default = 0,
        InExpertModeOnly = 1,
        InWizard = 2,
    }
}
