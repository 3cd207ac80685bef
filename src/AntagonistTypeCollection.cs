using System;
using System.Collections.Generic;
namespace EvreNor
{
	/// <summary>
	/// Contains the AntagonistType
	/// </summary>
	[Serializable]
	public class AntagonistTypeCollection : List<AntagonistType>
	{
		/// <summary>
		/// Returns the AntagonistTypes from the Articulators
		/// </summary>
		public static AntagonistTypeCollection Articulators
		{
			// Only these five articulator types count as articulators; other AntagonistType values
			// are left out.
			get
			{
				// A new list is built on every read, so callers may add or remove entries without
				// changing what later reads return.
				return new AntagonistTypeCollection
				{
					AntagonistType.ArticulatorPforzheim,
					AntagonistType.ArticulatorPforzheimLegacy,
					AntagonistType.ArticulatorKoblach,
                    AntagonistType.ArticulatorMunich,
                    AntagonistType.ArticulatorBiberach
                };
			}
		}
	}
}
