/*
 * Serializable set of tooth planes, with None as the zero default.
 */
using System;

namespace EvreNor.SyriBex
{
    [Serializable]
    public enum ToothPlaneType
    {
        None = 0,
        BuccalLingual = 1,
        MesialDistal = 2,
        IntrusionExtrusion = 3
    }
}
