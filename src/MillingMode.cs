/*
 * Three-level milling setting: disabled, enabled, or always.
 */
namespace EvreNor
{
    public enum MillingMode
    {
        Disabled = 0,
        Enabled = 1,
        Always = 2,
    }
}
