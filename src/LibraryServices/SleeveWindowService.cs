/*
 * Chooses the direction in which a sleeve window is extruded from a closed contour. The contour's
 * mean point is projected onto the plane normal to the occlusal axis and snapped to the nearest
 * signed coordinate axis. Inputs are first checked with Vec3ValidationService, and invalid input
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using EnumerableExtensions;
using Math = System.Math;

namespace EvreNor.LibraryServices
{
    public class SleeveWindowService : ISleeveWindowService
    {

        internal IVec3ValidationService Vec3ValidationService { get; }

        public SleeveWindowService(IVec3ValidationService vec3ValidationService)
        {
            Vec3ValidationService = vec3ValidationService;
        }
        
        /// <summary>
        /// Validation runs first, so the count used for the mean is never 0. The result depends on
        /// where the contour lies relative to the origin, because the center is taken as a vector
        /// from the origin.
        /// </summary>
        public Vec3 ComputeExtrusionDirection(IEnumerable<Vec3> closedContour, Vec3 occlusalAxis)
        {
            ThrowIfNullOrEmpty(closedContour);
            ThrowIfInvalidPointsFoundIn(closedContour);
            ThrowIfInvalid(occlusalAxis);
            
            Vec3 vectorFromOriginToContourCenter = ComputeOriginToContourCenter(closedContour);

            // project on occlusal plane
            vectorFromOriginToContourCenter = vectorFromOriginToContourCenter.ProjectThisVectorOnPlaneWithGivenNormal(occlusalAxis);

            // find nearest standard axis
            return ComputeNearestStandardAxis(vectorFromOriginToContourCenter);
        }

        /// <summary>
        /// Throws ArgumentNullException for an empty contour as well as for a null one.
        /// </summary>
        private static void ThrowIfNullOrEmpty(IEnumerable<Vec3> closedContour)
        {
            if (closedContour.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(closedContour));
        }

        private void ThrowIfInvalid(Vec3 occlusalAxis)
        {
            if (Vec3ValidationService.ValidateAsDirection(occlusalAxis) != Vec3ValidationResult.ValidVec3)
                throw new ArgumentException($"{occlusalAxis} is not a valid direction", nameof(occlusalAxis));
        }

        private void ThrowIfInvalidPointsFoundIn(IEnumerable<Vec3> closedContour)
        {
            if (closedContour.Any(point => Vec3ValidationService.ValidateAsPoint(point) != Vec3ValidationResult.ValidVec3))
                throw new ArgumentException($"{nameof(closedContour)} contains invalid points", nameof(closedContour));
        }

        /// <summary>
        /// This is the plain mean of the points, not an area-weighted centroid.
        /// </summary>
        private static Vec3 ComputeOriginToContourCenter(IEnumerable<Vec3> closedContour)
        {
            return closedContour.Aggregate(Vec3.Zero, (a, b) => a + b) / closedContour.Count();
        }

        /// <summary>
        /// Keeps the component with the largest magnitude together with its sign, so (0.2, -0.9,
        /// 0.1) gives -Y and (3, -1, 0) gives +X. On a tie, including the zero vector, the negative
        /// branch is taken.
        /// </summary>
        private static Vec3 ComputeNearestStandardAxis(Vec3 vector)
        {
            var maxAbs = Math.Abs(vector.Max);
            var minAbs = Math.Abs(vector.Min);

            return maxAbs > minAbs ? Vec3.Axis(vector.MaxCoord) : -Vec3.Axis(vector.MinCoord);
        }

    }
}
