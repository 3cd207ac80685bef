namespace EvreNor
{
    public enum MinThicknessSpecialHandling
    {
        /// <summary>
        /// These are bit-like values 1, 2 and 4 with no [Flags] attribute, so only the listed
        /// combinations are named.
        /// </summary>
        Normal = 0,
        CutToScandata = 1,
        ReducedToMinimum = 2,
        ReducedBelowMinimum = 4,
        /// <summary>
        /// Cut part that on other part is near min thickness limits (that could be reduced normally) but has too much space to scan
        /// ReducedBelowMinimum + CutToScandata
        /// </summary>
        CutBelowMinimum = 1 + 4,
        /// <summary>
        /// Cut part that on other part is near min thickness limits (that could be reduced normally) but has too much space to scan
        /// ReducedToMinimum + ReducedBelowMinimum
        /// </summary>
        ReduceAndCutBelowMinimum = 2 + 4,
    }
}
