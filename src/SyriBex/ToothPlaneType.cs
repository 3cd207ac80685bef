/*
 * Names the tooth plane kinds. None is 0, the default, and the type is serializable.
 */
#pragma warning disable 1591

using System;

namespace EvreNor.SyriBex
{
    [Serializable]
    public enum ToothPlaneType
    {
        None = 0,
        BuccalLingual = 1,
        MesialDistal = 2,
        IntrusionExtrusion = 3,
    }
}
#pragma warning restore 1591
