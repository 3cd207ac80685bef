using System.Collections.Generic;
using DentalBaseDotNet;

namespace EvreNor.LibraryServices;

/// <summary>
/// Derives sleeve window geometry from a closed contour and the occlusal axis.
/// </summary>
public interface ISleeveWindowService
{
    /// <summary>
    /// Computes the vector corresponding to (ISleeveWindow).ExtrusionDirection
    /// </summary>
    Vec3 ComputeExtrusionDirection(IEnumerable<Vec3> closedContour, Vec3 occlusalAxis);
}
