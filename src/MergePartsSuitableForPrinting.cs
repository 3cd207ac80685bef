/*
 * Merge-for-printing setting from forbidden (-2) to always (2); zero depends on machine axes and
 * application settings.
 */
namespace EvreNor
{
    public enum MergePartsSuitableForPrinting
    {
        Forbidden = -2,
        DeactivatedByDefaultButUserCanActivateIt = -1,
        ActivatedByDefaultDependingOnMillingMachineAxesAndApplicationSettings = 0,
        ActivatedByDefault = 1,
        Always = 2
    }
}
