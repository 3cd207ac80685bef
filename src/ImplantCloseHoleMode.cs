/*
 * Values below zero forbid or disable hole closing, and zero defers to application settings.
 * Values 11 to 13 equal modes 1 to 3 plus 10, each adding a screw channel mesh.
 */
namespace EvreNor
{
    public enum ImplantCloseHoleMode
    {
        Forbidden = -2,
        DisabledIgnoringApplicationSettings = -1,
        LookAtApplicationSettings = 0,
        ForceCloseHolesMode1 = 1,
        ForceCloseHolesMode2 = 2,
        ForceCloseHolesMode3 = 3,
        ForceCloseHolesMode1WithAdditionalScrewChannelMesh = 11,
        ForceCloseHolesMode2WithAdditionalScrewChannelMesh = 12,
        ForceCloseHolesMode3WithAdditionalScrewChannelMesh = 13,
    }
}
