/*
 * Bottom milling setting for surgical guides: disabled, enabled, or always.
 */
namespace EvreNor
{
    public enum SurgicalGuideBottomMillingMode
    {
        Disabled = 0,
        Enabled = 1,
        Always = 2
    }
}
