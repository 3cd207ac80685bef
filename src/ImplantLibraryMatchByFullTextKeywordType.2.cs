/*
 * Bit flags choosing where full-text keyword matching of implant libraries applies.
 */
using System;

namespace EvreNor
{
    [Flags]
    public enum ImplantLibraryMatchByFullTextKeywordType
    {
        None = 0,

        ImplantPlanning = 2,
        AbutmentMatching = 4,

        All = (ImplantPlanning | AbutmentMatching),
    }
}
