using DentalConfig;
using DentalConfig.ScreenShots;
using System.Windows;

namespace EvreNor
{
    /// <summary>
    /// Interface for screenshot capable views
    /// </summary>
    public interface IScreenshotCapableView
    {
        /// <summary>
        /// Unlike GetScreenshot, this returns nothing, so any result must be kept by the
        /// implementation.
        /// </summary>
        void MakeScreenshot(ScreenshotsSettings settings);
        /// <summary>
        /// Make screenshots instance (with all needed views and angles) and (if addScreenshotInScreenshotsData == true) add it to the scene current screenshots data
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="addScreenshotInScreenshotsData"></param>
        /// <returns></returns>
        ScreenshotItemInformation GetScreenshot(ScreenshotsSettings settings = null, bool addScreenshotInScreenshotsData = false);
        /// <summary>
        /// A second scene next to the main one; there is no main scene member here.
        /// </summary>
        Scene SceneSecondary { get; }
        /// <summary>
        /// Gets the wpf control.
        /// </summary>
        /// <value>
        /// The wpf control.
        /// </value>
        FrameworkElement WpfControl { get; }
    }
}
