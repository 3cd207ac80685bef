namespace EvreNor
{
    /// <summary>
    /// Forbidden is the only negative value, and Enforce is the highest.
    /// </summary>
    public enum ProstheticToothEnforceNestingMode
    {
        Forbidden = -1, // in Data
        Default = 0,
        DependingOnBasalAdaptation = 1, // somewhere like RecalculateArtificialNestingCurvePath(bool trusteedNestingWanted)
        Enforce = 2 // especially for ProductionBlank
    }
}
