/*
 * How many rotation markers to use: all, multiple, default, or a single one.
 */
namespace EvreNor
{
    public enum SurgicalGuideImplantRotationMarkerCount
    {
        All = -2,
        Multiple = -1,
        Default = 0,
        Single = 1,

    }
}
