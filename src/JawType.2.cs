/*
 * Short-based jaw flags; Both is Lower | Upper, which is value 3.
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
        Both = Lower | Upper,
    };

}
