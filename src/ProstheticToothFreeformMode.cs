/*
 * Freeform setting for prosthetic teeth: forbidden, default, or all.
 */
namespace EvreNor
{
    public enum ProstheticToothFreeformMode
    {
        Forbidden = -1,
        Default = 0,
        All = 1,
    }
}
