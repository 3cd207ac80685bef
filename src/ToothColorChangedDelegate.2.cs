/*
 * Callback shape that takes the tooth whose color is reported as changed.
 */
namespace EvreNor
{
    public delegate void ToothColorChangedDelegate(Tooth t);
}
