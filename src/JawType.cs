/*
 * Jaw flags stored as a short; Both is Lower | Upper, that is 1 | 2 = 3.
 */
using System;

namespace EvreNor
{
    [Serializable]
    [Flags]
    public enum JawType : short
    {
        None = 0,
        Lower = 1,
        Upper = 2,
        Both = 3
    }
}
