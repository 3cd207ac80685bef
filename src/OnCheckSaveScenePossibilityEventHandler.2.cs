/*
 * Save-check callback; handlers can write a reason into the ref string, and the bool marks a
 * preliminary check.
 */
using DentalConfig;

namespace EvreNor
{
    public delegate void OnCheckSaveScenePossibilityEventHandler(object sender, ref string ifNotAllowedReturnNonZeroTranslatedReasonMessage, bool preliminaryCheckWithoutRealAction);
}
