/*
 * Check callback; handlers set two ref flags: whether adding parts is forbidden, and whether to
 * notify.
 */
namespace EvreNor
{
    public delegate void SceneDoesNotAllowAddingPartsRightNowCheckDelegate(Scene scene, Jaw jaw, ref bool forbiddenToAddPartsRightNow, ref bool forbiddenCaseShouldShowNotification);
}
