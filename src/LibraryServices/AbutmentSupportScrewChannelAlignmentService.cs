/*
 * Decides whether an abutment support with an angulated screw channel must be turned about its
 * occlusal axis, and computes that turn. GenerateAlignmentData packs the prosthetic type, the
 * connection geometry, the local occlusal axis, a second alignment axis derived from the implant
 * config, and the support transformation into an immutable struct. Every other public method works
 * only from that struct. The compute methods do no validation of their own, so invalid data are
 * caught and reported only in IsAlignmentRequired. The channel's signed angle about the occlusal
 * axis, measured from the second alignment axis, drives both the corrected channel direction and
 * the support rotation, which is snapped to lock positions for engaging connections.
 */
using System;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Services.UI;

namespace EvreNor.LibraryServices;

// immutable struct containing all the relevant data for alignment processes, which require the (local) screw channel direction
public readonly struct AbutmentSupportScrewChannelAlignmentData
{
    public AbutmentSupportScrewChannelAlignmentData(ProstheticComponentType prostheticComponentType, ConnectionGeometryType connectionGeometryType,
        Vec3 occlusalAxisInLocalCoordinates, Vec3 secondAlignmentAxisInLocalCoordinates,
        Vec3 screwChannelDirectionInLocalCoordinates, int rotationLockCount, Matrix4 abutmentSupportTransformation)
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
    /// <summary>
    /// Normalized occlusal axis in local coordinates, or Vec3.NaN when GenerateAlignmentData got no
    /// abutment support.
    /// </summary>
    public Vec3 OcclusalAxisInLocalCoordinates { get; }
    /// <summary>
    /// Unit axis in local coordinates, or Vec3.NaN when DetermineSecondAlignmentAxis could not
    /// derive one.
    /// </summary>
    public Vec3 SecondAlignmentAxisInLocalCoordinates { get; }
    public Vec3 ScrewChannelDirectionInLocalCoordinates { get; }
    /// <summary>
    /// Number of equivalent rotational positions of the connection; 1 for non-rotating connections
    /// or when none is selected.
    /// </summary>
    public int RotationLockCount { get; }
    /// <summary>
    /// Maps library coordinates to local ones, since its inverse is used to return to library
    /// coordinates; Matrix4.Zero without a support, identity when the support stores no load
    /// matrix.
    /// </summary>
    public Matrix4 AbutmentSupportTransformation { get; }
}

// stateless service, which generate and analyze abutment support (Tooth instance) and library data (Strucuts) with respect to their screw channel,
// such as angulation, angular position or required rotations
public class AbutmentSupportScrewChannelAlignmentService : IAbutmentSupportScrewChannelAlignmentService
{
    internal IUIMessagingService UIMessagingService { get; }
    internal IProstheticComponentTypeService ProstheticComponentTypeService { get; }
    internal ITiBaseLibraryPartGenerationService TiBaseLibraryPartGenerationService { get; }

    public AbutmentSupportScrewChannelAlignmentService(IProstheticComponentTypeService prostheticComponentTypeService,
        ITiBaseLibraryPartGenerationService tiBaseLibraryPartGenerationService, IUIMessagingService uIMessagingService)
    {
        ProstheticComponentTypeService = prostheticComponentTypeService;
        TiBaseLibraryPartGenerationService = tiBaseLibraryPartGenerationService;
        UIMessagingService = uIMessagingService;
    }

    public AbutmentSupportScrewChannelAlignmentData GenerateAlignmentData(ToothPart abutmentSupport,
        Vec3 localScrewChannelDirection, ImplantConfig implantConfig)
    {
        // A null support is not an error here: it yields the Zero matrix and NaN axis sentinels,
        // which AreDataValid rejects later.
        var abutmentSupportNotTransformed = abutmentSupport == null;
        // Missing categorization or geometry falls back to Undefined and NonRotating, so such data
        // never need alignment and never rotate.
        var prostheticComponentType = ProstheticComponentTypeService.Categorize(implantConfig) ?? ProstheticComponentType.Undefined;
        var connectionGeometryType = ProstheticComponentTypeService.GetConnectionGeometryType(implantConfig) ?? ConnectionGeometryType.NonRotating;
        var abutmentSupportTransformation = abutmentSupportNotTransformed ? Matrix4.Zero :
            abutmentSupport.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Identity;
        // The world occlusal axis is brought into local coordinates with the support's inverse
        // world matrix; as a direction, only its rotational part applies.
        var occlusalAxisInLocalCoordinates = abutmentSupportNotTransformed ? Vec3.NaN :
            abutmentSupport.MatrixFromWorld.MultDirMatrix(abutmentSupport.AxisOcclusal).GetNormalized();
        // Must run after the transformation is known, because the axis is mapped with it; a Zero
        // matrix makes it return NaN.
        var secondAlignmentAxis = DetermineSecondAlignmentAxis(implantConfig, abutmentSupportTransformation);
        var rotationLockCount = connectionGeometryType == ConnectionGeometryType.NonRotating ? 1 : implantConfig.SelectedRotationLockCount ?? 1;
        var data = new AbutmentSupportScrewChannelAlignmentData(prostheticComponentType, connectionGeometryType, occlusalAxisInLocalCoordinates,
            secondAlignmentAxis, localScrewChannelDirection, rotationLockCount, abutmentSupportTransformation);
        return data;
    }

    /// <summary>
    /// True only for a TiBase with an angulated channel, a derivable second axis and a channel not
    /// already on the alignment half-plane; invalid data give false after a trace assertion.
    /// </summary>
    public bool IsAlignmentRequired(AbutmentSupportScrewChannelAlignmentData data)
    {
        // the abutment support or implant config might not have a defined screw channel
        if (!AreDataValid(data)) return false;

        return data.ProstheticComponentType == ProstheticComponentType.TiBase &&
            // axial screw channel
            IsScrewChannelAngulated(data.OcclusalAxisInLocalCoordinates, data.ScrewChannelDirectionInLocalCoordinates) &&
            // other valid alignment configurations would be possible, which we do not support here
            IsVectorValid(data.SecondAlignmentAxisInLocalCoordinates) &&
            // already at next possible alignment position
            !IsScrewChannelDirectionInAlignmentPlane(data.OcclusalAxisInLocalCoordinates,
                data.SecondAlignmentAxisInLocalCoordinates, data.ScrewChannelDirectionInLocalCoordinates);
    }

    /// <summary>
    /// Removes the channel's angular offset from the second alignment axis while keeping its tilt;
    /// with inLibraryCoordinates the result is mapped back through the inverse support
    /// transformation.
    /// </summary>
    public Vec3 ComputeScrewChannelDirectionContainedInAlignmentPlane(AbutmentSupportScrewChannelAlignmentData data, bool inLibraryCoordinates)
    {
        var toLibraryCoordinates = inLibraryCoordinates ? data.AbutmentSupportTransformation.Inverse() : Matrix4.Identity;
        var screwChannelDirectionInLocalCoordinates = ComputeScrewChannelDirectionContainedInAlignmentPlane(data.OcclusalAxisInLocalCoordinates,
            data.SecondAlignmentAxisInLocalCoordinates, data.ScrewChannelDirectionInLocalCoordinates, data.AbutmentSupportTransformation);
        return toLibraryCoordinates.MultDirMatrix(screwChannelDirectionInLocalCoordinates);
    }

    /// <summary>
    /// Non-rotating supports stay put, engaging ones turn to the nearest lock position, any other
    /// geometry turns by the full current angle. The support uses the positive angle, whereas the
    /// channel direction is corrected with the negated one.
    /// </summary>
    public Matrix4 ComputeAlignmentTransformationForAbutmentSupport(AbutmentSupportScrewChannelAlignmentData data)
    {
        return data.ConnectionGeometryType switch
        {
            ConnectionGeometryType.NonRotating => Matrix4.Identity,
            ConnectionGeometryType.Engaging => ComputeRotationToNextEngagingPosition(data.OcclusalAxisInLocalCoordinates,
                data.SecondAlignmentAxisInLocalCoordinates, data.ScrewChannelDirectionInLocalCoordinates,
                data.AbutmentSupportTransformation, data.RotationLockCount),
            _ => ComputeRotationToScrewChannelDirection(data.OcclusalAxisInLocalCoordinates, data.SecondAlignmentAxisInLocalCoordinates,
                data.ScrewChannelDirectionInLocalCoordinates, data.AbutmentSupportTransformation)
        };
    }

    /// <summary>
    /// Rejects the sentinels set by GenerateAlignmentData (Vec3.NaN, and Matrix4.Zero through
    /// IsMatrixValid), as well as infinities and zero vectors.
    /// </summary>
    private static bool IsVectorValid(Vec3 vector) => !vector.isNaN_Or_Infinity && !vector.isZeroVector;
    private static bool IsMatrixValid(Matrix4 matrix) => !matrix.isNaN_Or_Infinity && !matrix.isZero;

    /// <summary>
    /// Derives the axis from the implant config in library coordinates and maps it into local
    /// coordinates; Vec3.NaN means no usable axis.
    /// </summary>
    private Vec3 DetermineSecondAlignmentAxis(ImplantConfig implantConfig, Matrix4 abutmentSupportTransformation)
    {
        // we can do better if implantConfig has been checked for validity (since, e.g. a dynamic angulation range also requires a range of screw channel inclinations which excludes the occlusal axis)
        if (implantConfig is not { IsValid: true } || !IsVectorValid(implantConfig.SelectedAxisOcclusal) || !IsMatrixValid(abutmentSupportTransformation)) return Vec3.NaN;

        var screwChannelAxis = implantConfig.SelectedAxisScrewChannel ?? Vec3.NaN;
        var occlusalAxis = implantConfig.SelectedAxisOcclusal;

        // axis for axial screw channel should not be used for the determination of the second alignment axis
        if (IsVectorValid(screwChannelAxis) && !IsScrewChannelAngulated(occlusalAxis, screwChannelAxis))
        {
            // An axial channel axis would project to the zero vector on the occlusal plane, so it
            // is dropped and the dynamic-angulation fallback may apply instead.
            screwChannelAxis = Vec3.NaN;
        }

        // Dynamic angulation is checked only when no usable channel axis exists; then the
        // asymmetric axis stands in.
        var tiBaseWithDynamicScrewChannelAngulation = !IsVectorValid(screwChannelAxis) && TiBaseLibraryPartGenerationService.RepresentsTiBaseWithDynamicScrewChannelAngulation(implantConfig);
        var axisToProjectInAlignmentPlane = tiBaseWithDynamicScrewChannelAngulation ? implantConfig.SelectedAxisAsymmetric : screwChannelAxis;
        if (!IsVectorValid(axisToProjectInAlignmentPlane)) return Vec3.NaN;

        // the second alignment axis should be orthogonal to the occlusal axis. If screw channel angulation is possible, use this to determine highest precision.
        if (!tiBaseWithDynamicScrewChannelAngulation)
        {
            // Projection strips the occlusal component: occlusal (0,0,1) and channel (1,0,1) give
            // (1,0,0) after normalizing. The asymmetric axis is used as it is.
            axisToProjectInAlignmentPlane = axisToProjectInAlignmentPlane.ProjectThisVectorOnPlaneWithGivenNormal(occlusalAxis).GetNormalized();
        }

        // Maps the direction from library into local coordinates and normalizes it again in case
        // the matrix scales.
        return abutmentSupportTransformation.MultDirMatrix(axisToProjectInAlignmentPlane).GetNormalized();
    }

    private bool AreDataValid(AbutmentSupportScrewChannelAlignmentData data)
    {
        // The second axis is not checked here; IsAlignmentRequired tests it separately, so a
        // missing one returns false without an assertion.
        var valid = IsVectorValid(data.ScrewChannelDirectionInLocalCoordinates) && IsVectorValid(data.OcclusalAxisInLocalCoordinates) && IsMatrixValid(data.AbutmentSupportTransformation);
        if (!valid)
        {
            const string message = $"Some data passed to {nameof(AbutmentSupportScrewChannelAlignmentService)}.{nameof(IsAlignmentRequired)} are invalid";
            UIMessagingService.TraceAssert(message);
        }
        return valid;
    }

    /// <summary>
    /// Compares with single-precision tolerance, so any other direction counts as angulated,
    /// including the exact opposite of the occlusal axis.
    /// </summary>
    private static bool IsScrewChannelAngulated(Vec3 occlusalAxis, Vec3 screwChannelDirection) => !occlusalAxis.isEqual_SinglePrecision(screwChannelDirection);

    private static bool IsScrewChannelDirectionInAlignmentPlane(Vec3 occlusalAxis, Vec3 secondAlignmentAxis, Vec3 screwChannelDirection)
    {
        // Both normals come from crossing with the occlusal axis, so they match only when the
        // channel lies on the same side as the second axis. Occlusal (0,0,1) and second (1,0,0)
        // give (0,1,0); channel (1,0,1) also gives (0,1,0), but (-1,0,1) gives (0,-1,0) and still
        // needs alignment.
        var normalOfAlignmentPlane = occlusalAxis.Cross(secondAlignmentAxis).GetNormalized();
        var normalOfScrewChannelPlane = occlusalAxis.Cross(screwChannelDirection).GetNormalized();
        return normalOfAlignmentPlane.isEqual_SinglePrecision(normalOfScrewChannelPlane);
    }

    private static double ComputeCurrentScrewChannelAngularPosition(Vec3 occlusalAxis, Vec3 secondAlignmentAxis, Vec3 screwChannelDirection)
    {
        // the screw channel direction could have an anteroposterior tilt so we project it into the occlusal plane
        var screwChannelDirectionProjected = screwChannelDirection.ProjectThisVectorOnPlaneWithGivenNormal(occlusalAxis);
        // Signed angle about the occlusal axis from the second alignment axis to the projected
        // channel; every rotation method starts from this offset.
        return secondAlignmentAxis.CalculateInnerAngleRightHandedSigned(screwChannelDirectionProjected, occlusalAxis);
    }

    private static Matrix4 ComputeRotationMatrixAroundOcclusalAxis(Vec3 occlusalAxis, Matrix4 abutmentSupportTransformation, double angleInRad)
    {
        // Applying the support transformation to the origin gives the support's translated origin,
        // so the rotation axis passes through the support rather than the world origin.
        var controlPoint = abutmentSupportTransformation * Vec3.Zero;
        return Matrix4.Rotation(occlusalAxis, angleInRad, controlPoint);
    }

    private static Vec3 ComputeScrewChannelDirectionContainedInAlignmentPlane(Vec3 occlusalAxis, Vec3 secondAlignmentAxis,
        Vec3 screwChannelDirection, Matrix4 abutmentSupportTransformation)
    {
        var currentAngularPosition = ComputeCurrentScrewChannelAngularPosition(occlusalAxis, secondAlignmentAxis, screwChannelDirection);
        // Rotating by the negated angle cancels the offset; MultDirMatrix ignores the pivot's
        // translation, so only the rotation reaches the direction.
        return ComputeRotationMatrixAroundOcclusalAxis(occlusalAxis, abutmentSupportTransformation, -currentAngularPosition)
            .MultDirMatrix(screwChannelDirection);
    }

    private static Matrix4 ComputeRotationToScrewChannelDirection(Vec3 occlusalAxis,
        Vec3 secondAlignmentAxis, Vec3 screwChannelDirection, Matrix4 abutmentSupportTransformation)
    {
        var currentAngularPosition = ComputeCurrentScrewChannelAngularPosition(occlusalAxis, secondAlignmentAxis, screwChannelDirection);
        return ComputeRotationMatrixAroundOcclusalAxis(occlusalAxis, abutmentSupportTransformation, currentAngularPosition);
    }

    private static double ComputeAngularPositionOfNextEngagingPosition(Vec3 occlusalAxis, Vec3 secondAlignmentAxis, Vec3 screwChannelDirection, int rotationLockCount)
    {
        var currentAngularPosition = ComputeCurrentScrewChannelAngularPosition(occlusalAxis, secondAlignmentAxis, screwChannelDirection);
        var angularDifference = 2 * Math.PI / rotationLockCount;
        // Rounds to the nearest lock multiple, which can lie behind the current position. With 6
        // locks the step is 60°: at 100° the ratio 1.67 rounds to 2, giving 120°. With one lock,
        // an angle within ±180° rounds to 0, giving no rotation. Math.Round sends exact halves to
        // the even multiple, and a lock count of 0 gives an infinite step and a NaN angle.
        return Math.Round(currentAngularPosition / angularDifference) * angularDifference;
    }

    private static Matrix4 ComputeRotationToNextEngagingPosition(Vec3 occlusalAxis, Vec3 secondAlignmentAxis,
        Vec3 screwChannelDirection, Matrix4 abutmentSupportTransformation, int rotationLockCount)
    {
        var angularPositionOfNextEngagingPosition = ComputeAngularPositionOfNextEngagingPosition(occlusalAxis, secondAlignmentAxis, screwChannelDirection, rotationLockCount);
        return ComputeRotationMatrixAroundOcclusalAxis(occlusalAxis, abutmentSupportTransformation, angularPositionOfNextEngagingPosition);
    }
}
