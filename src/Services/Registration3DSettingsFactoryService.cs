/*
 * Creates DentalBaseDotNet Registration3DSettings from four raw values or from a
 * Registration3DSettingsConfig. Both overloads pass iterations, stop error, max distance and
 * overlap factor in that order, so matching inputs give equivalent settings.
 */
using DentalBaseDotNet;

namespace EvreNor.Services
{
    public class Registration3DSettingsFactoryService : IRegistration3DSettingsFactoryService
    {
        /// <summary>
        /// see constructor of DentalBaseDotNet.Registration3DSettings
        /// </summary>
        public Registration3DSettings CreateRegistration3DSettings(int nIterations, double stopError, double maxDistance, double overlapFactor)
        {
            return new Registration3DSettings(nIterations, stopError, maxDistance, overlapFactor);
        }

        /// <summary>
        /// Being a struct, configuration can't be null; a default value passes zeros for all four.
        /// </summary>
        public Registration3DSettings CreateRegistration3DSettings(Registration3DSettingsConfig configuration)
        {
            return new Registration3DSettings(configuration.NIterations, configuration.StopError, configuration.MaxDistance, configuration.OverlapFactor);
        }
    }
}
