/*
 * Parameterless notification that a display name override changed.
 */
namespace EvreNor
{
    public delegate void OnNameOverrideForDisplayChangedEventHandler();
}
