/*
 * Flag set for full-text keyword matching; the bits are 2 and 4, so All is 6.
 */
using System;

namespace EvreNor
{
    [Flags]
    public enum ImplantLibraryMatchByFullTextKeywordType
    {
        None = 0,
        ImplantPlanning = 1 << 1,
        AbutmentMatching = 1 << 2,
        All = ImplantPlanning | AbutmentMatching
    }
}
