/*
 * Notification that a tooth's color changed, passing that tooth.
 */
namespace EvreNor
{
    public delegate void ToothColorChangedDelegate(Tooth t);
}
