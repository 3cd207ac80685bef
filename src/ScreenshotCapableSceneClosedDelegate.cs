/*
 * Notification that a screenshot-capable scene was closed.
 */
namespace EvreNor
{
    public delegate void ScreenshotCapableSceneClosedDelegate(Scene scene);
}
