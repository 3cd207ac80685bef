/*
 * Milling setting with three levels: off, on, and always on.
 */
namespace EvreNor
{
    public enum MillingMode
    {
        Disabled = 0,
        Enabled = 1,
        Always = 2
    }
}
