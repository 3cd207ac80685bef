/*
 * Chooses which angle drives extra block-out after the cement gap: the dedicated value, the crown
 * block-out value, their maximum or a fallback, or no block-out at all (-1).
 */
namespace EvreNor;

public enum AdditionalBlockOutAfterCementGapMode
{
    DontBlockOutCementGapAtAll = -1,
    OnlyLookAtAdditionalBlockOutAngleAfterCementGapValue = 0,
    MaximumAdditionalBlockOutAngleAfterCementGapValueAndCrownBlockoutValue = 1,
    UseAdditionalBlockOutAngleAfterCementGapValueIfValidOtherwiseCrownBlockoutValue = 2,
    OnlyUseCrownBlockoutValue = 3,
    OnlyUseCrownBlockoutValueAndMillingCompensation = 4,
}
