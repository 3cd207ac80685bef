/*
 * Smile-design-only setting; besides off and on, Inform is 2 and DisableMethod is -2.
 */
namespace EvreNor
{
    public enum SmileDesignOnlyMode
    {
        Disabled = -1,
        Default = 0,
        Enabled = 1,
        Inform = 2,
        DisableMethod = -2,
    }
}
