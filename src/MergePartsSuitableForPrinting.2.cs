namespace EvreNor
{
    /// <summary>
    /// The negative values are off and the positive values are on. Zero turns it on depending on
    /// the milling machine axes and the application settings.
    /// </summary>
    public enum MergePartsSuitableForPrinting
    {
        /// <summary>
        /// Redundant check to make sure crown is not made unsuitable for 3D printer
        /// (If this check is enabled due to milling support reasons or for any other reason the crown will never been colored red 
        /// and it will always be suitable for 3D printer)
        /// 
        /// Default:
        /// DeactivatedByDefaultButUserCanActivateIt
        /// 
        /// Deactived by default but you can activate it in the dental studio application settings (Production-Milling).
        /// 
        /// (Activated values are currently not used in pressed version!
        /// Users should have an individual choice because do not want that hiding of their crown borders can cause production incompatibility with 3D printers!) 
        /// </summary>
        Forbidden = -2,
        /// <summary>
        /// Per the summary above this is the intended default, even though the Default-like value 0
        /// is a different member.
        /// </summary>
        DeactivatedByDefaultButUserCanActivateIt = -1,

        ActivatedByDefaultDependingOnMillingMachineAxesAndApplicationSettings = 0,
        ActivatedByDefault = 1,
        Always = 2,
    }
}
