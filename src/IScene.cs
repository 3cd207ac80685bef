using System.Windows.Forms;
using DentalBaseDotNet;

namespace EvreNor
{
	/// <summary>
	/// Defines a user interface control which contains a viewer.
	/// </summary>
	public interface IScene : System.ComponentModel.IComponent, System.Windows.Forms.IDropTarget, System.ComponentModel.ISynchronizeInvoke, System.Windows.Forms.IWin32Window
    {
		//
		// Summary:
		//     Gets or sets a string value containing the text associated with this control.
		//
		// Returns:
		//     The text associated with this control.
		string Text { get; set; }

		//
		// Summary:
		//     Gets or sets a value indicating whether the control has input focus.
		//
		// Returns:
		//     true if the control has focus; otherwise, false.
		bool Focused { get; }

		/// <summary>
		/// Scene implements this explicitly and returns the base control's container, which is null
		/// while the component has no site.
		/// </summary>
		System.ComponentModel.IContainer Container { get; }

		/// <summary>
		/// Also implemented explicitly by Scene, forwarding to the base control.
		/// </summary>
		AccessibleObject AccessibilityObject { get; }
    }
}
