namespace EvreNor
{
    /// <summary>
    /// ersetzt bools RemainingCroppedThickness, ReducedMinimumThickness, ReducedBelowMinimumThickness
    /// </summary>
    public enum MinThicknessSpecialHandling
    {
        /// <summary>
        /// The values are bit masks (1, 2, 4), so combinations stay distinct.
        /// </summary>
        Normal = 0,
        CutToScandata = 1,                                                      //A-B
        ReducedToMinimum = 2,                                                   //B-max
        ReducedBelowMinimum = 4,                                                //A-max
        /// <summary>
        /// CutBelowMinimum is 1 | 4 = 5 and ReduceAndCutBelowMinimum is 2 | 4 = 6.
        /// </summary>
        CutBelowMinimum = (CutToScandata | ReducedBelowMinimum),    //min-max
        ReduceAndCutBelowMinimum = (ReducedToMinimum | ReducedBelowMinimum),    //A-min
    }
}
