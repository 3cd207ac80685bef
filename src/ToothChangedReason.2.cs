/*
 * Long-based flags naming why a tooth changed. Each reason takes its own bit, so reasons combine,
 * for example PartAdded | PartRemoved = 3.
 */
using System;

namespace EvreNor
{
    [Flags]
    public enum ToothChangedReason : long
    {
        Unspecified = 0,

        PartAdded = (1L << 0),
        PartRemoved = (1L << 1),
        PartTypeChanged = (1L << 2),
        ToothNumberChanged = (1L << 3),
        ProcessorUsedChanged = (1L << 4),
        GroupNameChanged = (1L << 5),
        RebuildAllGroupTreesAndUIsSoon = (1L << 6),
        PartTermsUpdatedEncapsulatedPartsToothNumber = (1L << 7),
    }
}
