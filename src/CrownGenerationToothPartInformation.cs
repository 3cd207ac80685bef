using System.Runtime.CompilerServices;
using DentalConfig.Bootstrap;

namespace EvreNor;

/// <summary>
/// Lock state of crowns delivered by crown generation; a locked crown may only be written encrypted.
/// </summary>
public partial class CrownGenerationToothPartInformation : ICrownGenerationToothPartInformationService
{
    private static readonly ConditionalWeakTable<ToothPart, object> _lockedCrowns = new ConditionalWeakTable<ToothPart, object>();
    private static readonly object Locked = true;
    private static readonly object Unlocked = false;

    /// <summary>
    /// Null when nothing is known about the part (not a generated crown).
    /// </summary>
    public static bool? IsLockedCrown(ToothPart part)
    {
        if (part == null)
            return null;
        lock (_lockedCrowns)
        {
            return _lockedCrowns.TryGetValue(part, out var state) ? (bool)state : null;
        }
    }

    public static void SetLockedCrown(ToothPart part, bool? isLocked)
    {
        if (part == null)
            return;
        lock (_lockedCrowns)
        {
            _lockedCrowns.Remove(part);
            if (isLocked.HasValue)
                _lockedCrowns.Add(part, isLocked.Value ? Locked : Unlocked);
        }
    }
}
