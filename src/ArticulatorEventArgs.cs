/*
 * Event data carrying which articulator movement type an event reports.
 */
#region Using Directives

using System;

#endregion

namespace EvreNor;

[Serializable]
public class ArticulatorEventArgs : EventArgs
{
	#region Fields

	public ArticulatorMovementType Type;

	#endregion

	#region Construction

	public ArticulatorEventArgs(ArticulatorMovementType type)
	{
		Type = type;
	}

	#endregion
}
