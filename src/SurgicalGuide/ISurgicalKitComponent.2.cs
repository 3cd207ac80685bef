using System.Collections.Generic;
using System.Drawing;

namespace EvreNor.SurgicalGuide
{
	/// <summary>
	/// Describe an surgical kit item object.
	/// </summary>
	public interface ISurgicalKitComponent
	{
		/// <summary>
		/// Describe the surgical kit
		/// </summary>
		string KitName { get; }

		string KitKeyword { get; }

		IEnumerable<string> TagList { get; }

        Color? ReferenceColor { get; }

        /// <summary>
        /// The "Specified" flags go with the nullable colours and say whether a value was actually
        /// given.
        /// </summary>
        bool ReferenceColorSpecified { get; }

        // for color gradient
        Color? ReferenceColor2 { get; }

        /// <summary>
        /// Only meaningful together with ReferenceColor, as the second stop of a gradient.
        /// </summary>
        bool ReferenceColor2Specified { get; }

        /// <summary>
        /// Trigger when an item contained in a surgical kit is changed.
        /// </summary>
        /// <param name="backingComponent"></param>
        /// <param name="backupTooth"></param>
        void UpdateComponent(ISurgicalKitComponent backingComponent, Tooth backupTooth);

        void PositionComponent();
	}
}
