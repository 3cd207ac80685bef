/*
 * Directions relative to a tooth; opposite directions have opposite signs, such as Mesial 1 and
 * Distal -1.
 */
using System;

namespace EvreNor
{
    [Serializable]
    public enum ToothDir
    {
        Lingual = -2,
        Distal = -1,
        Unknown = 0,
        Mesial = 1,
        Buccal = 2
    }
}
