/*
 * Bridge bottom generation policy, from forbidden to enforced, with connector variants.
 */
namespace EvreNor
{
    public enum ProstheticBridgeBottomGeneration
    {
        Forbidden = -2,
        DisabledByDefault = -1,
        Default = 0,
        EnabledByDefault = 1,
        Enforced = 2,

        /// <summary>
        /// These resolve to 11 and 21.
        /// </summary>
        EnabledByDefaultWithToothToToothConnectors = EnabledByDefault + 10,
        EnforcedWithToothToToothConnectors = EnabledByDefault + 20,
    }
}
