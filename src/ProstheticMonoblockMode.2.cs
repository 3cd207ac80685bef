/*
 * Monoblock availability. Adding 10 also always saves the monoblock during merge parts, and adding
 * 110 also forces it for milling.
 */
namespace EvreNor
{
    public enum ProstheticMonoblockMode
    {
        Forbidden = -1,
        Default = 0,
        ExpertMode = 1,
        Wizard = 2,

        ExpertModeButAlwaysSaveMonoblockDuringMergeParts = ExpertMode + 10,
        WizardAndAlwaysSaveMonoblockDuringMergeParts = Wizard + 10,

        /// <summary>
        /// These evaluate to 111 and 112.
        /// </summary>
        ExpertModeButAlwaysSaveMonoblockDuringMergePartsForceForMilling = ExpertMode + 110,
        WizardAndAlwaysSaveMonoblockDuringMergePartsForceForMilling = Wizard + 110,
    }
}
