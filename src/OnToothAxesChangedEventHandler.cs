/*
 * Notification that a tooth's axes changed, passing that tooth.
 */
namespace EvreNor
{
    public delegate void OnToothAxesChangedEventHandler(Tooth t);
}
