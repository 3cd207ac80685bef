/*
 * A handler blocks saving by filling the ref string with a translated reason.
 */
namespace EvreNor
{
    public delegate void OnCheckSaveScenePossibilityEventHandler(object sender, ref string ifNotAllowedReturnNonZeroTranslatedReasonMessage, bool preliminaryCheckWithoutRealAction);
}
