namespace EvreNor.SyriBex
{
    /// <summary>
    /// Unlike ArchType, Lower is 1 and Upper is 2 here, so convert between them by name, not by
    /// number.
    /// </summary>
    public enum OrthoArchTreatmentType
    {
        /// <summary> Compatible with ToothModelBuilder versions before 3.11.6456 </summary>
        Default = 0, //both

        TreatmentOnOnlyLower = 1,
        TreatmentOnOnlyUpper = 2,
        TreatmentOnBothArches = 3,
    }
}
