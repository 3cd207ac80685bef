using DentalBaseDotNet;

namespace EvreNor.Services
{
    /// <summary>
    /// Wrapper for the static implementations of Registration3D
    /// </summary>
    public class Registration3DService : IRegistration3DService
    {
        /// <summary>
        /// See DentalBaseDotNet.Registration3D.BestFitRegistration
        /// </summary>
        public double BestFitRegistration(ViewerObject staticMerged, ViewerObject movingMerged, ref Matrix4 registerMatrix, Registration3DSettings rs, AsyncOperationWatchDog watchDog)
        {
            // Forwards the call unchanged. registerMatrix is passed by ref, so the matrix the
            // static call writes reaches the caller.
            return Registration3D.BestFitRegistration(staticMerged, movingMerged, ref registerMatrix, rs, watchDog);
        }
    }
}
