/*
 * Exposes an implementer's helper viewer objects as a single list.
 */
using System.Collections.Generic;
using DentalBaseDotNet;

namespace EvreNor.SmileDesign.Helpers
{
	public interface IAllMyHelperViewerObjects
	{
	    List<ViewerObject> AllMyHelperViewerObjects { get; }
	}
}
