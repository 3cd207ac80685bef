namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders
{
    /// <summary>
    /// BriviNor NIRI converter class for loading images for version ScanFormat-2D-ScanPackageMetadata.json_1.4
    ///
    /// Version 1.4 uses a different style of roi, but since it is not used by the code, the version 1.3 code can be reused
    /// </summary>
    public static class ScanDataLoaderRthV1_4
    {
        /// <summary>
        /// LoadData
        /// </summary>
        public static ScanDataLoadResult LoadData(ScanDataLoaderProperties loaderProperties)
        {
            // Version 1.4 files are read through the 1.3 model, so the required region of interest
            // and the matrix checks apply to them unchanged.
            return ScanDataLoaderRthV1_3.LoadData(loaderProperties);
        }
    }
}
