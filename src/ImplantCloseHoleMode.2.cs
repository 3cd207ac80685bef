/*
 * Settings for closing screw holes. Negative values turn the feature off, zero defers to the
 * application settings, and positive values force one of the closing modes.
 */
namespace EvreNor
{
    public enum ImplantCloseHoleMode
    {
        Forbidden = -2,
        DisabledIgnoringApplicationSettings = -1,
        LookAtApplicationSettings = 0,
        /// <summary>
        /// Screw hole/channel will be created closed always
        /// </summary>
        ForceCloseHolesMode1 = 1,
        ForceCloseHolesMode2 = 2,
        ForceCloseHolesMode3 = 3,
        /// <summary>
        /// Each of these is its base mode plus 10; for example, 13 is mode 3 plus 10.
        /// </summary>
        ForceCloseHolesMode1WithAdditionalScrewChannelMesh = 11,
        ForceCloseHolesMode2WithAdditionalScrewChannelMesh = 12,
        ForceCloseHolesMode3WithAdditionalScrewChannelMesh = 13,
        /// <summary>
        /// This alias has value 2, the same as ForceCloseHolesMode2, so the two compare equal and
        /// cannot be told apart at run time.
        /// </summary>
        ForceCloseHolesMode2WithoutAdditionalScrewChannelMesh = ForceCloseHolesMode2,
    }
}
