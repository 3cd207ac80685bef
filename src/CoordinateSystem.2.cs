namespace EvreNor
{
    /// <summary>
    /// Only OpticalModelScan states its orientation; the other members give no rotation of their
    /// own, so derive none from their names.
    /// </summary>
    public enum CoordinateSystem
    {
        /// <summary>
        /// Standard-Koordinatensystem für Scan-Daten aus dem Labor. 90° um die X-Achse gedreht bzgl. tatsächlicher Kauebene und Artikulator.
        /// </summary>
        OpticalModelScan,
        ImplantMeasurement,
        IntraoralScan,
        DICOM,
        IntraoralImplantMeasurement,
    }
}
