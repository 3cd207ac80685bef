namespace EvreNor
{
    public enum ToothAlignmentSimulateExtraction
    {
        /// <summary>
        /// Default is zero, and the two nonzero values differ in when the tooth is extracted.
        /// </summary>
        Default = 0,
        // e.g. third molars
        ExtractToothBeforeTreatment = 1,
        ExtractToothDuringTreatment = 2, // special feature of GO Std and above, when a tooth doesnt fit anymore, it will ask the user
    }
}
