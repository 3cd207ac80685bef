using System;
using DentalBaseDotNet;

namespace EvreNor.Services
{
    /// <summary>
    /// Provides storage and loading of estimated tooth axes in model meta data.
    /// </summary>
    public class EstimatedForwardAxisMetaDataService : IEstimatedForwardAxisMetaDataService
    {
        //storing and loading of estimated model axes
        private const string m_Name_EstimatedForwardAxis = "EstimatedForwardAxisMetaDataService.EstimatedForwardAxis";
        /// <summary>
        /// These are stored key names. Changing either makes axes saved earlier unreadable.
        /// </summary>
        private const string m_Name_GivenUpAxis = "EstimatedForwardAxisMetaDataService.givenUpAxis";

        private static readonly EstimatedForwardAxisMetaDataService m_DefaultInstance = new EstimatedForwardAxisMetaDataService();

        /// <summary>
        /// Instance of this class. Use this and pass it as IEstimatedForwardAxisMetaDataService instance.
        /// </summary>
        public static EstimatedForwardAxisMetaDataService DefaultInstance
        {
            get { return m_DefaultInstance; }
        }

        /// <summary>
        /// Private constructor, so DefaultInstance is the only instance.
        /// </summary>
        private EstimatedForwardAxisMetaDataService() { }
        
	 /// <summary>
        /// Stores new entry in toothPartForStorage meta data.
        /// </summary>
        /// <param name="estimatedAxes">Estimated right or left forward axis and up axis of the tooth, for arches or preparations.</param>
        public void Save(EstimatedAxesMetaData estimatedAxes, ToothPart toothPartForStorage)
        {   
            if (toothPartForStorage == null) throw new ArgumentNullException(nameof(toothPartForStorage));
            
            // The up axis must be finite and the forward axis non-zero. A null estimatedAxes is
            // reported as ArgumentException, not ArgumentNullException.
            if (estimatedAxes == null || estimatedAxes.UpAxis.isNaN_Or_Infinity || estimatedAxes.ForwardAxis.isZeroVector)
            {
                throw new ArgumentException("estimatedAxes is invalid.");
            }

            // Both directions are written only after the checks pass.
            toothPartForStorage.SetMeshData_Direction(m_Name_EstimatedForwardAxis, estimatedAxes.ForwardAxis);
            toothPartForStorage.SetMeshData_Direction(m_Name_GivenUpAxis, estimatedAxes.UpAxis);
        }

        public EstimatedAxesMetaData Load(ToothPart toothPartForStorage)
        {
            if (toothPartForStorage == null) throw new ArgumentNullException(nameof(toothPartForStorage));

            Vec3? estimatedForwardAxis = toothPartForStorage.GetMeshData_Direction(m_Name_EstimatedForwardAxis);
            Vec3? givenUpAxis = toothPartForStorage.GetMeshData_Direction(m_Name_GivenUpAxis);

            // Returns null unless both keys are present. Stored values are returned without
            // repeating the Save checks.
            if (estimatedForwardAxis == null || givenUpAxis == null)
                return null;
            return new EstimatedAxesMetaData(estimatedForwardAxis.Value, givenUpAxis.Value);
        }
    }
}
