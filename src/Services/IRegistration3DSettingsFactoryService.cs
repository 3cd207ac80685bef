using DentalBaseDotNet;

namespace EvreNor.Services;

public interface IRegistration3DSettingsFactoryService
{
    /// <summary>
    /// Builds settings from explicit ICP values instead of a stored configuration.
    /// </summary>
    Registration3DSettings CreateRegistration3DSettings(int nIterations, double stopError, double maxDistance, double overlapFactor);

    /// <summary>
    /// Creates a Registration3DSettings instance using supplied ICP iterations configuration
    /// </summary>
    Registration3DSettings CreateRegistration3DSettings(Registration3DSettingsConfig configuration);
}
