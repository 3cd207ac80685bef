using System;

namespace EvreNor
{
    /// <summary>
    /// Values 2 and 3 both mean finished; they differ only in whether implant placement was
    /// preliminary or final.
    /// </summary>
    [Serializable]
    public enum InspectionModeState
    {
        NotStarted = 0,
        Started = 1,
        /// <summary>
        /// Combined meaning!
        /// </summary>
        FinishedWithPreliminaryImplantPlacement = 2,
        /// <summary>
        /// Combined meaning!
        /// </summary>
        FinishedWithFinalImplantPlacement = 3,
    }
}
