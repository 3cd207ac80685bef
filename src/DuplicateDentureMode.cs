/*
 * Three-state setting with explicit values: -1 disabled, 0 default, 1 enabled.
 */
namespace EvreNor
{
    public enum DuplicateDentureMode
    {
        Disabled = -1,
        Default = 0,
        Enabled = 1,
    }
}
