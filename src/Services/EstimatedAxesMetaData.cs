using DentalBaseDotNet;

namespace EvreNor.Services
{
    /// <summary>
    /// For models which belong to single tooth preparations and full arches structures. Holds the estimated forward and upward directions.
    /// </summary>
    public class EstimatedAxesMetaData
    {
        /// <summary>
        /// Create entry that stores the estimated forward axis and the up axis.
        /// </summary>
        public EstimatedAxesMetaData(Vec3 forwardAxis, Vec3 upAxis)
        {
            // No validation is done here. EstimatedForwardAxisMetaDataService.Save rejects a zero
            // forward axis or a non-finite up axis.
            ForwardAxis = forwardAxis;
            UpAxis = upAxis;
        }

        /// <summary>
        /// Tooth right or  left forward axis estimated for arches or for preparations.
        /// </summary>
        public Vec3 ForwardAxis { get; set; }
        /// <summary>
        /// The up direction paired with ForwardAxis; it must be finite to be saved.
        /// </summary>
        public Vec3 UpAxis { get; set; }
    }
}
