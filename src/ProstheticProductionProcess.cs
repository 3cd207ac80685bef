namespace EvreNor
{
    public enum ProstheticProductionProcess
    {
        Invalid = -1, // without abutment, e.g. should be called by services e.g. FileImportExportService.LoadSceneAsync, maps to null in xml
        // NOTE: When we add more Setting Modes, also add them as Filter to search for all implementations in ProstheticProductionProcessTemplateService.GetIndividualProductSearchFilterForCRWrapping
        Default = 0,
        /// <summary>
        /// Standard (1) is an explicit choice, distinct from Default (0); Invalid is what a null in
        /// XML reads as.
        /// </summary>
        Standard = 1,
        Oversize = 2,
        WithProductionBlank = 3
    }
}
