using System;
using DentalBaseDotNet;
using DentalConfig.MathUtils;

namespace EvreNor.Services
{
    /// <summary>
    /// Provides storage, load and removal of model data important to load existing dentures into an articulator.
    /// </summary>
    public class DenturePlacementCoordinatesMetaDataService : IDenturePlacementCoordinatesMetaDataService
    {
        //storing and loading of original model axes
        private const string m_Name_IncisalPoint = "DenturePlacementCoordinatesMetaDataService.IncisalPoint";
        /// <summary>
        /// These key strings name the stored mesh data. Changing any of them leaves data saved
        /// earlier unreadable by Load.
        /// </summary>
        private const string m_Name_OcclusalPlaneNormal = "DenturePlacementCoordinatesMetaDataService.OcclusalPlaneNormal";
        private const string m_Name_MedianPlaneNormal = "DenturePlacementCoordinatesMetaDataService.MedianPlaneNormal";
        private const string m_Name_ArticulatorFolderName = "DenturePlacementCoordinatesMetaDataService.ArticulatorFolderName";

        private static readonly DenturePlacementCoordinatesMetaDataService m_DefaultInstance = new DenturePlacementCoordinatesMetaDataService();

        /// <summary>
        /// Instance of this class. Use this and pass it as IDenturePlacementCoordinatesMetaDataService instance.
        /// </summary>
        public static DenturePlacementCoordinatesMetaDataService DefaultInstance
        {
            get { return m_DefaultInstance; }
        }

        /// <summary>
        /// Private constructor, so DefaultInstance is the only instance.
        /// </summary>
        private DenturePlacementCoordinatesMetaDataService() { }

        /// <summary>
        /// Stores new entry in toothPartForStorage meta data.
        /// Saves points on planes to map them from original to new scene via registration.
        /// </summary>
        /// <param name="toothPartForStorage">A compatible ToothPart.</param>
        /// <param name="incisalPoint">May NOT be NaN!</param>
        /// <param name="occPlane">Occlusal plane orientation. May NOT be NaN!</param>
        /// <param name="medianPlane">Median plane orientation. May NOT be NaN!</param>
        /// <param name="articulatorFolderName">If the scene is moved into an articulator folder that is moved as-a-whole for SaveScene, pass the folder name to allow finding the correct folder when loading.</param>
        /// <exception cref="ArgumentException">Thrown if the incisal point is NaN or Infinity or a plane is invalid.</exception>
        /// <exception cref="DenturePlacementCoordinatesMetaDataInvalidException">Thrown if the coordinate system is invalid, i.e. the planes are not orthogonal or the incisal point is not on both planes.</exception>
        public void Save(ToothPart toothPartForStorage, Vec3 incisalPoint, CPlane occPlane, CPlane medianPlane, string articulatorFolderName = null)
        {
            if (toothPartForStorage == null) throw new ArgumentNullException(nameof(toothPartForStorage));

            // Input checks come first, so NaN, infinite or invalid planes raise ArgumentException
            // before the geometry test runs.
            if (incisalPoint.isNaN_Or_Infinity || !occPlane.IsValid || !medianPlane.IsValid)
            {
                throw new ArgumentException("OcclusalPlane meta data corrupted");
            }

            // Example: normals (0,0,1) and (1,0,0) give a dot product of 0 and pass.
            bool hasIntendedCoordSys = occPlane.Normal.Dot(medianPlane.Normal).IsAlmostZero();
            // A point on both planes is left unchanged by the two projections. With orthogonal
            // normals the second projection keeps the point on the first plane.
            Vec3 localPoint = occPlane.projectPoint(incisalPoint);
            localPoint = medianPlane.projectPoint(localPoint);
            // The tolerance is absolute, in model units. A point 0.001 off a plane gives a
            // distance of 0.001 and fails.
            bool isPointOnPlane = incisalPoint.distanceTo(localPoint) < 0.0001;
            if (!hasIntendedCoordSys || !isPointOnPlane)
            {
                throw new DenturePlacementCoordinatesMetaDataInvalidException("data is invalid. Either incisal point is not on both planes or planes are not orthogonal");
            }

            // Nothing is written unless every check passes, so a failed Save leaves earlier data
            // intact.
            toothPartForStorage.SetMeshData_Point(m_Name_IncisalPoint, incisalPoint);
            toothPartForStorage.SetMeshData_Direction(m_Name_OcclusalPlaneNormal, occPlane.Normal);
            toothPartForStorage.SetMeshData_Direction(m_Name_MedianPlaneNormal, medianPlane.Normal);
	        // A null folder name is stored as given.
	        toothPartForStorage.SetMeshData_String(m_Name_ArticulatorFolderName, articulatorFolderName);
        }

        /// <summary>
        /// Loads stored entry in toothPartForStorage meta data.
        /// </summary>
        /// <param name="toothPartForStorage">A compatible ToothPart.</param>
        /// <returns>A valid dentur original coords entry or null if none was found or in case of corrupted data.</returns>
        public DenturePlacementCoordinatesMetaData Load(ToothPart toothPartForStorage)
        {
            if (toothPartForStorage == null) throw new ArgumentNullException(nameof(toothPartForStorage));

            // Any missing, NaN or infinite value makes Load return null instead of throwing.
            Vec3? incisalPoint = toothPartForStorage.GetMeshData_Point(m_Name_IncisalPoint);
            Vec3? metaDataOccPlaneNormal = toothPartForStorage.GetMeshData_Direction(m_Name_OcclusalPlaneNormal);
            Vec3? metaDataMedianPlaneNormal = toothPartForStorage.GetMeshData_Direction(m_Name_MedianPlaneNormal);
            string articulatorFolderName = toothPartForStorage.GetMeshData_String(m_Name_ArticulatorFolderName);

            if (incisalPoint == null || metaDataOccPlaneNormal == null || metaDataMedianPlaneNormal == null || incisalPoint.Value.isNaN_Or_Infinity || metaDataOccPlaneNormal.Value.isNaN_Or_Infinity || metaDataMedianPlaneNormal.Value.isNaN_Or_Infinity)
                return null;

            // Only orthogonality is rechecked here; the point-on-plane test runs only in Save.
            if (!metaDataOccPlaneNormal.Value.Dot(metaDataMedianPlaneNormal.Value).IsAlmostZero())
            {
                //Corrupted MetaData
                return null;
            }

            return new DenturePlacementCoordinatesMetaData(incisalPoint.Value, metaDataOccPlaneNormal.Value, metaDataMedianPlaneNormal.Value, articulatorFolderName);
        }

        /// <summary>
        /// Remove entry from toothPartForStorage meta data.
        /// </summary>
	    public void RemoveMetaData(ToothPart toothPartForStorage)
	    {
            if (toothPartForStorage == null) throw new ArgumentNullException(nameof(toothPartForStorage));

            // Clears all four keys written by Save.
            toothPartForStorage.SetMeshData_Int(m_Name_IncisalPoint, null);
		    toothPartForStorage.SetMeshData_Int(m_Name_OcclusalPlaneNormal, null);
		    toothPartForStorage.SetMeshData_Int(m_Name_MedianPlaneNormal, null);
            toothPartForStorage.SetMeshData_Int(m_Name_ArticulatorFolderName, null);
	    }
    }
}
