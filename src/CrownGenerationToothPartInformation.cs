// Plain stand-in: the lock state of generated crowns comes with the crowns that crown generation delivers (encrypted meshes),
// which this tree does not hold, so IsLockedCrown always answers null (unknown). ToothPart's save and production-export checks
// read null as not locked (`?? false`); the interface is only registered in EvreNorBootstrapModule, no member is called through it.
using DentalConfig.Bootstrap;

namespace EvreNor;

/// <summary>
/// Lock state of crowns delivered by crown generation; a locked crown may only be written encrypted.
/// </summary>
public partial class CrownGenerationToothPartInformation : ICrownGenerationToothPartInformationService
{
    /// <summary>
    /// Null when nothing is known about the part (not a generated crown).
    /// </summary>
    public static bool? IsLockedCrown(ToothPart part) => null;
}
