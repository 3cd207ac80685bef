/*
 * Marker count setting; negative values mean all or multiple, zero is default, and one is single.
 */
using System;


namespace EvreNor
{
    public enum SurgicalGuideImplantRotationMarkerCount
    {
        All = -2,
        Multiple = -1,
        Default = 0,
        Single = 1
    }
}
