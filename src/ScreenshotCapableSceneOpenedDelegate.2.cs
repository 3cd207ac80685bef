using System.Windows;

namespace EvreNor
{
    /// <summary>
    /// Occurs when a <see cref="EvreNor.Scene"/> instance has been opened/assigned and has been prepared to take screenshots.
    /// </summary>
    public delegate void ScreenshotCapableSceneOpenedDelegate(Scene scene, FrameworkElement control);
}
