/*
 * Serializable inspection progress, from not started to finished with a preliminary or final
 * implant placement.
 */
using System;

namespace EvreNor
{
    [Serializable]
    public enum InspectionModeState
    {
        NotStarted = 0,
        Started = 1,
        FinishedWithPreliminaryImplantPlacement = 2,
        FinishedWithFinalImplantPlacement = 3
    }
}
