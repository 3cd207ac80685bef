/*
 * 64-bit flag set of reasons a tooth changed; reasons combine with bitwise OR.
 */
using System;

namespace EvreNor
{
	[Flags]
    public enum ToothChangedReason : long
    {
        /// <summary>
        /// Because this is zero, HasFlag(Unspecified) is true for every value, so test it with
        /// equality.
        /// </summary>
        Unspecified					= 0L,
        PartAdded					= (1L << 0),
        PartRemoved					= (1L << 1),
        PartTypeChanged				= (1L << 2),
        ToothNumberChanged			= (1L << 3),
        ProcessorUsedChanged		= (1L << 4),
        GroupNameChanged			= (1L << 5),
        RebuildAllGroupTreesAndUIsSoon = (1L << 6),
    }
}
