/*
 * Tooth directions as opposing signed pairs: distal and mesial are -1 and 1, lingual and buccal
 * are -2 and 2.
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
