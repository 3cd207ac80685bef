using IntraoralSetups.Interfaces.ArchModification;
using System.Windows;

namespace EvreNor
{
	/// <summary>
	/// Provides necessary information of the screenshot capable view, which will be passed to Dental CAD. 
	/// Only use it with constructor that containing parameter title and icon resource, if it's needed for button in Dental CAD .
	/// </summary>
	public class ScreenshotCapableViewInfo
	{
		/// <summary>
		/// Screenshot capable view that provides screenshot functionality.
		/// </summary>
		public IScreenshotCapableView ScreenshotCapableView { get; }

		/// <summary>
		/// The title that will be shown on button in Dental CAD.
		/// </summary>
		public string Title { get; }

		/// <summary>
		/// The icon resource that will be shown on button in Dental CAD.
		/// </summary>
		public string IconSource { get; }

		/// <summary>
		/// Return boolean value to indicate the given screenshot capable view is designed for button interaction.
		/// </summary>
		public bool IsViewForButton => !(string.IsNullOrEmpty(Title) || string.IsNullOrEmpty(IconSource));

		/// <summary>
		/// Constructor for screenshot capable view that provides more information, such as Title, IconSource or other. 
		/// </summary>
		/// <param name="title"></param>
		/// <param name="iconSource"></param>
		/// <param name="view"></param>
		public ScreenshotCapableViewInfo(string title, string iconSource, IScreenshotCapableView view)
		{
			ScreenshotCapableView = view;
			Title = title;
			IconSource = iconSource;
		}

		/// <summary>
		/// Constructor for screenshot capable view that only provides screenshot functionality.
		/// </summary>
		/// <param name="view"></param>
		public ScreenshotCapableViewInfo(IScreenshotCapableView view)
		{
			// Title and IconSource stay null here, so IsViewForButton is false.
			ScreenshotCapableView = view;
		}
	}
}
