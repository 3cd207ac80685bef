using IntraoralSetups.Interfaces.ArchModification;
using System.Windows;

namespace EvreNor
{
	/// <summary>
	/// Implementation of the IScreenshotCapableView interface, used as base for the screenshot functionality of scene slides. 
	/// </summary>
	public class ScreenshotCapableViewBase : IScreenshotCapableView
	{
		private Scene _scene;
		private FrameworkElement _control;
		private Jaw _jaw;

		/// <summary>
		/// The control is optional; screenshots need only the scene and the jaw.
		/// </summary>
		public ScreenshotCapableViewBase(Scene scene, Jaw jaw, FrameworkElement control = null)
		{
			_scene = scene;
			_jaw = jaw;
			_control = control;
		}

		/// <summary>
		/// Returns the secondary scene attached to the screenshot capable slide.
		/// </summary>
		public Scene SceneSecondary
		{
			get { return _scene; }
		}

		/// <summary>
		/// Returns the WPF control attached to this screenshot view provider.
		/// </summary>
		public FrameworkElement WpfControl
		{ 
			get { return _control; }
		}

		/// <summary>
		/// Creates a screenshot of the current scene object and adds it to the central screenshots data object.
		/// </summary>
		/// <param name="settings"></param>
		public void MakeScreenshot(ScreenshotsSettings settings)
		{
			// Adds the result to the central screenshots data and discards the return value.
			GetScreenshot(settings, true);
		}

		/// <summary>
		/// Creates a screenshot of the current scene object, either adding it to the central screenshots data object or not.
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="addScreenshotInScreenshotsData"></param>
		/// <returns></returns>
		public ScreenshotItemInformation GetScreenshot(ScreenshotsSettings settings = null, bool addScreenshotInScreenshotsData = false)
		{
			// Returns null when the scene or jaw is missing instead of throwing.
			if (_scene is not null && _jaw is not null)
				return _scene.GenerateScreenshotPersistent(_jaw, settings, addScreenshotInScreenshotsData);

			return null;
		}
	}
}
