using DentalBaseDotNet;
using DentalConfig.MathUtils;

namespace EvreNor.Services
{
    /// <summary>
    /// Stores data that allow to place To-Be teeth to the position of original teeth. It includes the axes of the articulator used in the original order.
    /// </summary>
    public class DenturePlacementCoordinatesMetaData 
    {
        /// <summary>
        /// Create entry that stores points and plane normals to define a 3D cartesian coordinate system
        /// </summary>
        /// <param name="incisalPoint">Tooth is mirrored at incisalPoints</param>
        /// <param name="occlusalPlaneNormal">Normal of occlusal plane for mirroring</param>
        /// <param name="medianPlaneNormal">Normal of frontal plane for mirroring</param>
        /// <param name="articulatorFolderName">An articulator folder that the scene was moved into prior to "Save Scene". Null if scene was saved without articulator open.</param>
        public DenturePlacementCoordinatesMetaData(Vec3 incisalPoint, Vec3 occlusalPlaneNormal, Vec3 medianPlaneNormal, string articulatorFolderName)
        {
            // No checks are done here; the service validates on Save and Load. Vec3 is a value
            // type, so the stored vectors are copies.
            IncisalPoint = incisalPoint;
            OcclusalPlaneNormal = occlusalPlaneNormal;
            MedianPlaneNormal = medianPlaneNormal;
            // Null when the scene was saved without an articulator; Save stores it unchanged.
            ArticulatorFolderName = articulatorFolderName;
        }

        /// <summary>
        /// Permamnent teeth are mirrored at incisalPoints
        /// </summary>
        public Vec3 IncisalPoint { get; set; }
        /// <summary>
        /// Normal of occlusal plane for mirroring
        /// </summary>
        public Vec3 OcclusalPlaneNormal { get; set; }

        /// <summary>
        /// Normal of frontal plane for mirroring
        /// </summary>
        public Vec3 MedianPlaneNormal { get; set; }

        /// <summary>
        /// If not null, the Denture entry is in an articulator folder that moved together with the ArticulatorViewer on "Save Sene".
        /// </summary>
        public string ArticulatorFolderName { get; set; }
    }
}
