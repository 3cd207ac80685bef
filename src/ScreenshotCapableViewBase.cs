/*
 * Wraps a Scene, a Jaw and an optional WPF element so a screenshot of the jaw can be taken on
 * request. GetScreenshot forwards to the scene's persistent screenshot generation and returns null
 * when the scene or jaw is null. MakeScreenshot calls it with storing enabled and discards the
 * result.
 */
#nullable enable

using DentalConfig;
using System.Windows;

namespace EvreNor
{
  /// <summary>
  /// Contains a Scene and a Jaw and creates screenshots of them
  /// </summary>
  public class ScreenshotCapableViewBase : IScreenshotCapableView
  {
    private Scene _scene;
    private FrameworkElement? _control;
    private Jaw _jaw;

    public ScreenshotCapableViewBase(Scene scene, Jaw jaw, FrameworkElement? control = null)
    {
      _scene = scene;
      _jaw = jaw;
      _control = control;
    }

    public Scene SceneSecondary => _scene;
    public FrameworkElement? WpfControl => _control;

    public void MakeScreenshot(ScreenshotsSettings settings)
    {
      GetScreenshot(settings, addScreenshotInScreenshotsData: true);
    }

    public ScreenshotItemInformation? GetScreenshot(ScreenshotsSettings? settings = null, bool addScreenshotInScreenshotsData = false)
    {
      if (_scene != null && _jaw != null) return _scene.GenerateScreenshotPersistent(_jaw, settings, addScreenshotInScreenshotsData);
      else return null;
    }
  }
}
