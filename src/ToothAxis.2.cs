namespace EvreNor
{
    /// <summary>
    /// Enument for tooth insertation, telescope and occ-axis
    /// </summary>
    public enum ToothAxis
    {
        /// <summary>
        /// Occlusal.
        /// Used for teeth segmentation and at other positions.
        /// </summary>
        OcclusalForSegmentation = 0,
        /// <summary>
        ///  This axis describes the insertion direction, calculated by ApplicationStartHelper
        /// </summary>
        AxisInsertion = 1,
        /// <summary>
        ///  This axis describes the telescope insertion direction, calculated by ApplicationStartHelper
        /// </summary>
        AxisTelescopeInsertion = 2,
        /// <summary>
        ///  This axis describes the telescope direction, calculated by ApplicationStartHelper
        /// </summary>
        AxisTelescope = 3,
        /// <summary>
        ///  This axis describes the occlusal direction, calculated by ApplicationStartHelper
        /// </summary>
        AxisOcclusal = 4,
        /// <summary>
        /// TopAbutment direction for deeper/higher primary axis of complex teeth.
        /// </summary>
        AxisAbutmentTop = 5,
        /// <summary>
        /// This axis describes the implant axis (design using an imported tooth model from a CT scan).
        ///
        /// </summary>
        AxisImplant = 6,
        /// <summary>
        /// This axis describes the UI primary axis/scan orientation (color: DarkOrange).
        /// </summary>
        AxisPrimaryInsertion = 7,
        /// <summary>
        /// This axis describes the insertion direction, based on thimble design.
        /// </summary>
        AxisThimbleCrown = 8,
        /// <summary>
        /// Average insertion axis of all abutment teeth 
        /// </summary>
        AxisAverageInsertion = 9,
        /// <summary>
        /// Average estimated abutment axis of all abutment teeth 
        /// </summary>
        AxisAverageAbutment = 10,
    }
}
