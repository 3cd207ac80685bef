namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders
{
    /// <summary>
    /// BriviNor NIRI converter class for loading images for version 1.2
    ///
    /// Version 1.2 just like version 1.1 uses scan_to_cam_tx instead of camera_to_world, but the whole naming changed from wonky case to snake_case, so the version 1.1 code can be reused
    /// </summary>
    public static class ScanDataLoaderRthV1_2
    {
        /// <summary>
        /// LoadData
        /// </summary>
        public static ScanDataLoadResult LoadData(ScanDataLoaderProperties loaderProperties)
        {
            // Any change to the 1.1 checks, defaults or matrices also changes how 1.2 files load,
            // because both go through that loader.
            return ScanDataLoaderRthV1_1.LoadData(loaderProperties);
        }
    }
}
