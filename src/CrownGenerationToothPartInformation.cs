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
