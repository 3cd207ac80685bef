/*
 * Notification that a screenshot-capable scene opened, passing its WPF control.
 */
using System.Windows;

namespace EvreNor
{
    public delegate void ScreenshotCapableSceneOpenedDelegate(Scene scene, FrameworkElement control);
}
