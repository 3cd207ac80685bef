using System;
namespace EvreNor {
	/// <summary>
	/// Specifies the event that is broadcasted when tolerances change.
	/// </summary>
	[Serializable]
	public class ToleranceChangedEventArgs {
		/// <summary>
		/// The old value of the tolerance.
		/// </summary>
		public double OldValue;
	}
}
