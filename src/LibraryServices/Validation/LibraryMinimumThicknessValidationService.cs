/*
 * Checks that a minimum-thickness mesh has exactly one open boundary and that its normals come out
 * consistent and not flipped once that boundary is extruded against the occlusal direction and
 * holes are fan-closed. The extrusion and hole closing act on a new ViewerObject filled by
 * CopyMeshFrom, not on the passed mesh. Bad arguments throw; every other outcome is a
 * LibraryMinimumThicknessValidationResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;

namespace EvreNor.LibraryServices.Validation
{
    public class LibraryMinimumThicknessValidationService : ILibraryMinimumThicknessValidationService
    {
        internal IVec3ValidationService Vec3ValidationService { get; }

        public LibraryMinimumThicknessValidationService(IVec3ValidationService vec3ValidationService)
        {
            Vec3ValidationService = vec3ValidationService;
        }

        /// <inheritdoc cref="ILibraryMinimumThicknessValidationService.ValidateMinimumThicknessMesh"/>
        /// <remarks>
        /// <see cref="ViewerObject.Viewer"/> must be initialized or an error will be thrown in
        /// <see cref="MeshFactoryDotNet.find_all_boundaries"/>
        /// </remarks>
        public LibraryMinimumThicknessValidationResult ValidateMinimumThicknessMesh(ViewerObject minThicknessMesh,
                                                                                    Vec3 occlusalDirection)
        {
            ThrowIfNullOrEmpty(minThicknessMesh);
            ThrowIfInvalid(occlusalDirection);

            // Get all mesh boundaries of the minThicknessMesh and check they are exactly 1. If there are
            // several, then return TooManyBoundaries. If there is zero, then there is a missing boundary.
            var extrudedMesh = new ViewerObject(minThicknessMesh.Viewer);
            extrudedMesh.CopyMeshFrom(minThicknessMesh);
            Vec3 gingivalDirection = -occlusalDirection;
            MeshWay validBoundary = null;
            try
            {
                var boundaries = new List<MeshWay>();
                MeshFactoryDotNet.find_all_boundaries(extrudedMesh, boundaries, default, default);
                // SingleOrDefault gives null when no boundary is found and throws
                // InvalidOperationException for two or more, which the catch below maps to
                // TooManyBoundaries.
                validBoundary = boundaries.SingleOrDefault();
                if (validBoundary == null)
                    return LibraryMinimumThicknessValidationResult.MissingBoundary;
            }
            catch (InvalidOperationException)
            {
                return LibraryMinimumThicknessValidationResult.TooManyBoundaries;
            }
            // The single boundary is extruded toward the gingival side, opposite the occlusal
            // direction, and holes left in the copy are then closed by fans before validation.
            MeshFactoryDotNet.extrudeBoundary(
                extrudedMesh,
                validBoundary,
                gingivalDirection,
                1,
                2,
                default,
                null,
                new MeshWay());
            MeshFactoryDotNet.closeHolesByFans(extrudedMesh, int.MaxValue, float.MaxValue, default, default);
            MeshFactoryDotNet.MeshErrorFlags meshErrorFlagsToCheck = MeshFactoryDotNet.MeshErrorFlags.UnconsistentNormals | MeshFactoryDotNet.MeshErrorFlags.FlippedNormals;
            int outMeshErrorFlags = default;
            // Only the two normal-related flags are requested; check_validity returning true means
            // Valid at once.
            if (MeshFactoryDotNet.check_validity(extrudedMesh, ref outMeshErrorFlags, (int)meshErrorFlagsToCheck))
                return LibraryMinimumThicknessValidationResult.Valid;
            // When both flags are set, InconsistentNormals is returned because it is tested first;
            // a failed check carrying neither flag still ends as Valid.
            var result = (MeshFactoryDotNet.MeshErrorFlags)outMeshErrorFlags;
            if (result.HasFlag(MeshFactoryDotNet.MeshErrorFlags.UnconsistentNormals))
            {
                return LibraryMinimumThicknessValidationResult.InconsistentNormals;
            }
            if (result.HasFlag(MeshFactoryDotNet.MeshErrorFlags.FlippedNormals))
                return LibraryMinimumThicknessValidationResult.InsideOut;
            return LibraryMinimumThicknessValidationResult.Valid;
        }

        /// <summary>
        /// A null mesh and a mesh with zero vertices both throw ArgumentNullException.
        /// </summary>
        private static void ThrowIfNullOrEmpty(ViewerObject minThicknessMesh)
        {
            ArgumentNullException.ThrowIfNull(minThicknessMesh, nameof(minThicknessMesh));
            if (minThicknessMesh.VertexCount == 0)
                throw new ArgumentNullException(nameof(minThicknessMesh), $"The passed mesh does not have any vertices");
        }

        /// <summary>
        /// Any result other than ValidVec3 throws; with Vec3ValidationService that means a
        /// non-finite, near-zero or non-unit direction at tolerance 0.0001.
        /// </summary>
        private void ThrowIfInvalid(Vec3 occlusalDirection)
        {
            if (Vec3ValidationService.ValidateAsDirection(occlusalDirection) != Vec3ValidationResult.ValidVec3)
                throw new ArgumentException("The passed occlusal axis is invalid", nameof(occlusalDirection));
        }
    }
}
