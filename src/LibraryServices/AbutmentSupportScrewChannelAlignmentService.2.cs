/*
 * Decides whether and how a Ti-base abutment support must be turned about its occlusal axis so
 * that an angulated screw channel lies in the plane of the support's second alignment axis.
 * GenerateAlignmentData gathers the component and connection categories, the support's stored
 * transformation, its local occlusal axis and the second alignment axis into an immutable
 * snapshot, and the public methods then read only that snapshot. IsAlignmentRequired gates the
 * work, ComputeAlignmentTransformationForAbutmentSupport picks the support rotation by connection
 * type, and ComputeScrewChannelDirectionContainedInAlignmentPlane turns the channel onto the
 * plane. Every rotation is built from one angle: the signed angle from the second alignment axis
 * to the channel projected onto the occlusal plane.
 */
using DentalBaseDotNet;
using DentalConfig.Services;
using DentalConfig.Services.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor.LibraryServices
{
    /// <summary>
    /// Immutable snapshot built by GenerateAlignmentData; a default instance has zero vectors and a
    /// zero matrix, which AreDataValid rejects.
    /// </summary>
    public readonly struct AbutmentSupportScrewChannelAlignmentData
    {
        public AbutmentSupportScrewChannelAlignmentData(
            ProstheticComponentType prostheticComponentType,
            ConnectionGeometryType connectionGeometryType,
            Vec3 occlusalAxisInLocalCoordinates,
            Vec3 secondAlignmentAxisInLocalCoordinates,
            Vec3 screwChannelDirectionInLocalCoordinates,
            int rotationLockCount,
            Matrix4 abutmentSupportTransformation)
        {
            ProstheticComponentType = prostheticComponentType;
            ConnectionGeometryType = connectionGeometryType;
            OcclusalAxisInLocalCoordinates = occlusalAxisInLocalCoordinates;
            SecondAlignmentAxisInLocalCoordinates = secondAlignmentAxisInLocalCoordinates;
            ScrewChannelDirectionInLocalCoordinates = screwChannelDirectionInLocalCoordinates;
            RotationLockCount = rotationLockCount;
            AbutmentSupportTransformation = abutmentSupportTransformation;
        }

        public ProstheticComponentType ProstheticComponentType { get; }

        public ConnectionGeometryType ConnectionGeometryType { get; }

        public Vec3 OcclusalAxisInLocalCoordinates { get; }

        public Vec3 SecondAlignmentAxisInLocalCoordinates { get; }

        public Vec3 ScrewChannelDirectionInLocalCoordinates { get; }

        /// <summary>
        /// Number of angular positions the connection can lock into; forced to 1 for non-rotating
        /// connections, otherwise taken from the configuration with 1 as fallback.
        /// </summary>
        public int RotationLockCount { get; }
    
        /// <summary>
        /// Transformation read from the support's mesh data; Matrix4.Zero when no support was
        /// given, which makes the snapshot invalid.
        /// </summary>
        public Matrix4 AbutmentSupportTransformation { get; }
    }

    public class AbutmentSupportScrewChannelAlignmentService : IAbutmentSupportScrewChannelAlignmentService
    {
        /// <summary>
        /// Internal setters allow replacing these collaborators; each starts as a shared default
        /// instance.
        /// </summary>
        internal IUIMessagingService UIMessagingService { get; set; } = new UIWindowsMessagingService();

        internal IProstheticComponentTypeService ProstheticComponentTypeService { get; set; }
            = EvreNor.ProstheticComponentTypeService.DefaultInstance;

        internal ITiBaseLibraryPartGenerationService TiBaseLibraryPartGenerationService { get; set; }
            = EvreNor.LibraryServices.TiBaseLibraryPartGenerationService.DefaultInstance;

        private static AbutmentSupportScrewChannelAlignmentService _defaultInstance;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static AbutmentSupportScrewChannelAlignmentService DefaultInstance => _defaultInstance ??= new AbutmentSupportScrewChannelAlignmentService();

        public AbutmentSupportScrewChannelAlignmentService()
        { }

        public AbutmentSupportScrewChannelAlignmentData GenerateAlignmentData(
            ToothPart abutmentSupport,
            Vec3 localScrewChannelDirection,
            ImplantConfig implantConfig)
        {
            var abutmentSupportIsNull = abutmentSupport is null;

            // Missing categories fall back to Undefined and NonRotating, so an uncategorized
            // configuration never counts as TiBase and yields an identity support rotation.
            var prostheticComponentType = ProstheticComponentTypeService.Categorize(implantConfig).GetValueOrDefault(ProstheticComponentType.Undefined);
            var connectionType = ProstheticComponentTypeService.GetConnectionGeometryType(implantConfig).GetValueOrDefault(ConnectionGeometryType.NonRotating);

            // Without a support the transformation is Zero, so DetermineSecondAlignmentAxis
            // returns NaN and AreDataValid rejects the snapshot; a support without the stored
            // matrix falls back to Identity.
            var abutmentSupportTransformation = abutmentSupportIsNull ? Matrix4.Zero : abutmentSupport.GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault(Matrix4.Identity);
            // Brings the world occlusal axis into the support's local frame by applying
            // MatrixFromWorld as a direction, then normalizes it.
            var localOcclusalAxis = abutmentSupportIsNull ? Vec3.NaN : abutmentSupport.MatrixFromWorld.MultDirMatrix(abutmentSupport.AxisOcclusal).GetNormalized();

            var alignmentInformation = DetermineSecondAlignmentAxis(implantConfig, abutmentSupportTransformation);

            var rotationLockCount = connectionType == ConnectionGeometryType.NonRotating ? 1 : implantConfig.SelectedRotationLockCount.GetValueOrDefault(1);

            return new AbutmentSupportScrewChannelAlignmentData(prostheticComponentType,
                connectionType,
                localOcclusalAxis,
                alignmentInformation,
                localScrewChannelDirection,
                rotationLockCount,
                abutmentSupportTransformation);
        }

        /// <summary>
        /// Alignment is needed only for a valid TiBase snapshot whose channel differs from the
        /// occlusal axis, whose second axis is usable, and whose channel is not already on the
        /// second axis's side of the alignment plane. AreDataValid runs first and is the only check
        /// that raises a trace assertion, so a snapshot lacking a usable second axis returns false
        /// silently.
        /// </summary>
        public bool IsAlignmentRequired(AbutmentSupportScrewChannelAlignmentData data)
        {
            return AreDataValid(data)
                && data.ProstheticComponentType == ProstheticComponentType.TiBase
                && IsScrewChannelAngulated(data.OcclusalAxisInLocalCoordinates, data.ScrewChannelDirectionInLocalCoordinates)
                && IsVectorValid(data.SecondAlignmentAxisInLocalCoordinates)
                && !IsScrewChannelDirectionInAlignmentPlane(data.OcclusalAxisInLocalCoordinates, data.SecondAlignmentAxisInLocalCoordinates, data.ScrewChannelDirectionInLocalCoordinates);
        }

        /// <summary>
        /// Rotates the channel by the negative of its current angular position about the occlusal
        /// axis, which lands it in the alignment plane on the second axis's side; the result stays
        /// in local coordinates unless inLibraryCoordinates maps it back through the inverse
        /// support transformation.
        /// </summary>
        public Vec3 ComputeScrewChannelDirectionContainedInAlignmentPlane(AbutmentSupportScrewChannelAlignmentData data, bool inLibraryCoordinates)
        {
            var transformation = inLibraryCoordinates ? data.AbutmentSupportTransformation.Inverse() : Matrix4.Identity;
            var alignedScrewChannelDirectionInLibraryCoordinates = ComputeScrewChannelDirectionContainedInAlignmentPlane(
                data.OcclusalAxisInLocalCoordinates,
                data.SecondAlignmentAxisInLocalCoordinates,
                data.ScrewChannelDirectionInLocalCoordinates,
                data.AbutmentSupportTransformation);

            return transformation.MultDirMatrix(alignedScrewChannelDirectionInLibraryCoordinates);
        }

        /// <summary>
        /// Identity for NonRotating, the angle snapped to the nearest lock position for Engaging,
        /// and the full current angle for any other connection type. The angle is applied
        /// positively, opposite to the rotation of the channel direction, and pivots about the
        /// support's position.
        /// </summary>
        public Matrix4 ComputeAlignmentTransformationForAbutmentSupport(
            AbutmentSupportScrewChannelAlignmentData data)
        {
            var connectionType = data.ConnectionGeometryType;
            if (connectionType == ConnectionGeometryType.NonRotating)
            {
                return Matrix4.Identity;
            }

            if (connectionType == ConnectionGeometryType.Engaging)
            {
                return ComputeRotationToNextEngagingPosition(
                    data.OcclusalAxisInLocalCoordinates,
                    data.SecondAlignmentAxisInLocalCoordinates,
                    data.ScrewChannelDirectionInLocalCoordinates, 
                    data.AbutmentSupportTransformation,
                    data.RotationLockCount);
            }

            return ComputeRotationToScrewChannelDirection(
                data.OcclusalAxisInLocalCoordinates,
                data.SecondAlignmentAxisInLocalCoordinates,
                data.ScrewChannelDirectionInLocalCoordinates,
                data.AbutmentSupportTransformation);
        }

        private static bool IsVectorValid(Vec3 vector) => !vector.isNaN_Or_Infinity && !vector.isZeroVector;

        private static bool IsMatrixValid(Matrix4 matrix) => !matrix.isNaN_Or_Infinity && !matrix.isZero;

        /// <summary>
        /// Returns the second alignment axis mapped through the support transformation, or NaN when
        /// the configuration or transformation is unusable. When no usable screw-channel axis
        /// remains and the generation service reports a Ti-base with dynamic angulation, the
        /// asymmetric axis is used instead and, unlike the screw-channel axis, is not projected
        /// onto the occlusal plane.
        /// </summary>
        private Vec3 DetermineSecondAlignmentAxis(
            ImplantConfig implantConfig,
            Matrix4 abutmentSupportTransformation)
        {
            // Input validation
            if (implantConfig is null ||
                !implantConfig.IsValid ||
                !IsVectorValid(implantConfig.SelectedAxisOcclusal) ||
                !IsMatrixValid(abutmentSupportTransformation))
            {
                return Vec3.NaN;
            }

            // Preparations
            var secondAlignmentAxis = implantConfig.SelectedAxisScrewChannel.GetValueOrDefault(Vec3.NaN);
            var occlusalAxis = implantConfig.SelectedAxisOcclusal;

            // A screw-channel axis equal to the occlusal axis gives no direction around it, so it
            // is treated as missing.
            if (IsVectorValid(secondAlignmentAxis) && !IsScrewChannelAngulated(occlusalAxis, secondAlignmentAxis))
            {
                secondAlignmentAxis = Vec3.NaN;
            }

            var representsDynamicAngulationTiBase = !IsVectorValid(secondAlignmentAxis) && TiBaseLibraryPartGenerationService.RepresentsTiBaseWithDynamicScrewChannelAngulation(implantConfig);
            var localAlignmentAxis = representsDynamicAngulationTiBase ? implantConfig.SelectedAxisAsymmetric : secondAlignmentAxis;

            if (!IsVectorValid(localAlignmentAxis))
            {
                return Vec3.NaN;
            }

            // Compute axis:
            // (a) Is already valid and normalized then everything is OK
            // (b) Otherwise: Determine local direction on occlusal plane
            //     Project onto to the occlusal plane
            //     Normalize vectors
            // (c) Transform from local coordinate system to world

            if (!representsDynamicAngulationTiBase)
            {
                // Projection removes the component along the occlusal axis so the axis lies in the
                // plane of rotation, then it is rescaled to unit length.
                localAlignmentAxis = localAlignmentAxis.ProjectThisVectorOnPlaneWithGivenNormal(occlusalAxis).GetNormalized();
            }

            return abutmentSupportTransformation.MultDirMatrix(localAlignmentAxis).GetNormalized();
        }

        /// <summary>
        /// Checks the channel, occlusal axis and transformation, but not the second axis, and
        /// raises a trace assertion through the messaging service when any of them is NaN, infinite
        /// or zero.
        /// </summary>
        private bool AreDataValid(AbutmentSupportScrewChannelAlignmentData data)
        {
            var dataIsValid = IsVectorValid(data.ScrewChannelDirectionInLocalCoordinates)
                   && IsVectorValid(data.OcclusalAxisInLocalCoordinates)
                   && IsMatrixValid(data.AbutmentSupportTransformation);

            if (!dataIsValid)
            {
                string message = $"Some data passed to {nameof(AbutmentSupportScrewChannelAlignmentService)}.{nameof(IsAlignmentRequired)} are invalid";
                UIMessagingService.TraceAssert(message);
            }
            return dataIsValid;
        }

        /// <summary>
        /// Any difference at single-precision tolerance counts as angulated, including a channel
        /// pointing opposite to the occlusal axis.
        /// </summary>
        private static bool IsScrewChannelAngulated(Vec3 occlusalAxis, Vec3 screwChannelDirection) 
            => !occlusalAxis.isEqual_SinglePrecision(screwChannelDirection);

        /// <summary>
        /// Compares the unit normals of the plane spanned by occlusal and second axis and of the
        /// plane spanned by occlusal axis and channel. Matching normals mean the channel lies in
        /// the alignment plane on the second axis's side; a channel on the opposite side yields the
        /// negated normal and is reported as not aligned.
        /// </summary>
        private static bool IsScrewChannelDirectionInAlignmentPlane(Vec3 occlusalAxis, Vec3 secondAlignmentAxis, Vec3 screwChannelDirection)
        {
            Vec3 screwChannelDirectionInScrewChannelPlane = occlusalAxis.Cross(secondAlignmentAxis).GetNormalized();
            Vec3 screwChannelDirectionNormalized = occlusalAxis.Cross(screwChannelDirection).GetNormalized();

            return screwChannelDirectionInScrewChannelPlane.isEqual_SinglePrecision(screwChannelDirectionNormalized);
        }

        /// <summary>
        /// Signed angle, right-handed about the occlusal axis, from the second alignment axis to
        /// the channel's projection onto the occlusal plane; zero means already aligned.
        /// </summary>
        private static double ComputeCurrentScrewChannelAngularPosition(
            Vec3 occlusalAxis,
            Vec3 secondAlignmentAxis,
            Vec3 screwChannelDirection)
        {
            var screwChannelDirectionInScrewChannelPlane = screwChannelDirection.ProjectThisVectorOnPlaneWithGivenNormal(occlusalAxis);

            return secondAlignmentAxis.CalculateInnerAngleRightHandedSigned(
                screwChannelDirectionInScrewChannelPlane, occlusalAxis);
        }

        private static Matrix4 ComputeRotationMatrixAroundOcclusalAxis(Vec3 occlusalAxis, Matrix4 abutmentSupportTransformation, double angleInRad)
        {
            // Multiplying the origin yields the support's position, so the rotation axis passes
            // through the support instead of the coordinate origin.
            var positionOfAbutmentSupport = abutmentSupportTransformation * Vec3.Zero;
            return Matrix4.Rotation(occlusalAxis, angleInRad, positionOfAbutmentSupport);
        }

        private static Vec3 ComputeScrewChannelDirectionContainedInAlignmentPlane(
            Vec3 occlusalAxis,
            Vec3 secondAlignmentAxis,
            Vec3 screwChannelDirection,
            Matrix4 abutmentSupportTransformation)
        {
            var currentAngularPosition = ComputeCurrentScrewChannelAngularPosition(occlusalAxis, secondAlignmentAxis, screwChannelDirection);

            var rotationMatrix = ComputeRotationMatrixAroundOcclusalAxis(occlusalAxis, abutmentSupportTransformation, angleInRad: -currentAngularPosition);

            // Applied as a direction, so only the rotational part acts on the channel vector.
            return rotationMatrix.MultDirMatrix(screwChannelDirection);
        }

        private static Matrix4 ComputeRotationToScrewChannelDirection(
            Vec3 occlusalAxis,
            Vec3 secondAlignmentAxis,
            Vec3 screwChannelDirection,
            Matrix4 abutmentSupportTransformation)
        {
            var currentAngularPosition = ComputeCurrentScrewChannelAngularPosition(occlusalAxis, secondAlignmentAxis, screwChannelDirection);

            return ComputeRotationMatrixAroundOcclusalAxis(occlusalAxis, abutmentSupportTransformation, angleInRad: currentAngularPosition);
        }

        private static double ComputeAngularPositionOfNextEngagingPosition(
            Vec3 occlusalAxis,
            Vec3 secondAlignmentAxis,
            Vec3 screwChannelDirection,
            int rotationLockCount)
        {
            var currentAngularPosition = ComputeCurrentScrewChannelAngularPosition(occlusalAxis, secondAlignmentAxis, screwChannelDirection);
            var angleBetweenEngagingPositions = (2.0 * Math.PI) / rotationLockCount;

            // Rounds to the nearest lock position in either direction. Example: with 6 lock
            // positions the step is 2π/6 ≈ 1.047 rad; a current angle of 0.9 rad gives 0.9/1.047 ≈
            // 0.86, which rounds to 1, so the target is 1.047 rad. Exact midpoints round to the
            // even multiple.
            return Math.Round(currentAngularPosition / angleBetweenEngagingPositions) * angleBetweenEngagingPositions;
        }

        private static Matrix4 ComputeRotationToNextEngagingPosition(
            Vec3 occlusalAxis,
            Vec3 secondAlignmentAxis,
            Vec3 screwChannelDirection,
            Matrix4 abutmentSupportTransformation,
            int rotationLockCount)
        {
            var angularPositionNextEngagingPosition = ComputeAngularPositionOfNextEngagingPosition(
                occlusalAxis,
                secondAlignmentAxis,
                screwChannelDirection,
                rotationLockCount);

            return ComputeRotationMatrixAroundOcclusalAxis(occlusalAxis, abutmentSupportTransformation, angularPositionNextEngagingPosition);
        }
    }
}
