/*
 * Contract for views that capture screenshots of their scene, either directly or as returned item
 * information, and expose their WPF control.
 */
using DentalBaseDotNet;

namespace EvreNor
{
    public interface IScreenshotCapableView
    {
        void MakeScreenshot(ScreenshotsSettings settings);
        ScreenshotItemInformation GetScreenshot(ScreenshotsSettings settings = null, bool addScreenshotInScreenshotsData = false);
        Scene SceneSecondary { get; }
        System.Windows.FrameworkElement WpfControl {get; }
    }
}
