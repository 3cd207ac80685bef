/*
 * Exposes a mutable List of helper ViewerObjects through a getter-only property.
 */
using DentalBaseDotNet;
using System.Collections.Generic;

namespace EvreNor.SmileDesign.Helpers;

public interface IAllMyHelperViewerObjects
{
    List<ViewerObject> AllMyHelperViewerObjects { get; }
}
