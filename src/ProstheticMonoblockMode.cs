namespace EvreNor
{
    public enum ProstheticMonoblockMode
    {
        // NOTE: When we add more Setting Modes, also add them as Filter to search for all possible implementations e.g. ProsthodonticProductService.LoadBridgesWithMonoblockGeneratingSettings
        Forbidden = -1,
        Default = 0,
        ExpertMode = 1,
        Wizard = 2,
        /// <summary>
        /// Adding 10 to ExpertMode or Wizard also always saves the monoblock during merge parts,
        /// and adding 110 also forces it for milling.
        /// </summary>
        ExpertModeButAlwaysSaveMonoblockDuringMergeParts = 11,
        WizardAndAlwaysSaveMonoblockDuringMergeParts = 12,
        ExpertModeButAlwaysSaveMonoblockDuringMergePartsForceForMilling = 111,
        WizardAndAlwaysSaveMonoblockDuringMergePartsForceForMilling = 112,
    }
}
