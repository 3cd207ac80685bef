/*
 * Checks whether an implant configuration describes a TiBase with a dynamically angulated screw
 * channel, gathers the axes and channel sizes from it, and builds new abutment parts from a closed
 * support mesh. RepresentsTiBaseWithDynamicScrewChannelAngulation gates both
 * GetGenerationSourceFilename and ExtractGenerationData, which return null for configurations that
 * do not qualify. Each generation method first validates the source part and the matrix stored
 * under the load-transformation key. It then moves axes between library and mesh coordinates with
 * that matrix and runs a native mesh operation on a temporary copy. The result is wrapped in a new
 * part that keeps the same stored matrix and world matrix.
 */
using Dental;
using Dental.Legacy;
using Dental.Legacy.ImplantLibrary;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.ImplantGlueServices;
using EvreNor.ImplantTypes;
using System;
using System.Diagnostics.CodeAnalysis;

namespace EvreNor.LibraryServices {
  /// <summary>
  /// Generates abutment support and minimum thickness parts for TiBase components with dynamic screw channel angulation.
  /// </summary>
  public class TiBaseLibraryPartGenerationService : ITiBaseLibraryPartGenerationService {
    /// <summary>
    /// Used only to categorize the configuration; it is internal and settable, so another
    /// categorizer can be swapped in.
    /// </summary>
    internal IProstheticComponentTypeService ProstheticComponentTypeService { get; set; }
      = EvreNor.ProstheticComponentTypeService.DefaultInstance;

    public TiBaseLibraryPartGenerationService() { }

    private static TiBaseLibraryPartGenerationService _defaultInstance;

    public static TiBaseLibraryPartGenerationService DefaultInstance
      => _defaultInstance ??= new TiBaseLibraryPartGenerationService();

    /// <summary>
    /// Key under which the default-direction generator records the screw channel direction it used
    /// as mesh data.
    /// </summary>
    private const string ScrewChannelDirectionSetFromCodeName = "ScrewChannelDirectionSetFromCode";
    private const ToothPartType GenerationSourceToothPartType = ToothPartType.AbutmentSupportWithoutScrewChannelHole;
    private const int ScrewChannelBaseTriangleLabel = 69;
    /// <summary>
    /// Every source part must carry a valid matrix under this key, and every generated part gets a
    /// copy of it.
    /// </summary>
    private const string GenerationSourceToothPartTransformationSinceLoadedFromFileKey
      = "ImplantMatrixOnFileLoad";


    /// <summary>
    /// True only when the configuration is categorized as TiBase, has a non-blank closed support
    /// filename plus a channel diameter and bend point height, and has no selected support
    /// filename.
    /// </summary>
    public bool RepresentsTiBaseWithDynamicScrewChannelAngulation(ImplantConfig implantConfig) {
      var type = ProstheticComponentTypeService.Categorize(implantConfig);
      return type == ProstheticComponentType.TiBase
        && HasAtLeastTheMinimalSetOfScrewChannelParameters(implantConfig)
        && implantConfig.SelectedSupportFilename == null;
    }


    public ToothPartType GetGenerationSourceToothPartType() => GenerationSourceToothPartType;


    /// <summary>
    /// Qualification already demands a non-blank closed support filename, so the inner check
    /// repeats that test on the same property.
    /// </summary>
    public string GetGenerationSourceFilename(ImplantConfig implantConfig) {
      if (RepresentsTiBaseWithDynamicScrewChannelAngulation(implantConfig)) {
        if (GetClosedSupportFilenameIfNotNullOrWhiteSpace(implantConfig) is string filename)
          return filename;
      }
      return null;
    }


    public int GetScrewChannelBaseTriangleLabel() => ScrewChannelBaseTriangleLabel;


    /// <summary>
    /// The Value reads of diameter and bend point height cannot hit a missing value here, because
    /// qualification checked HasValue for both.
    /// </summary>
    public TiBaseLibraryPartGenerationData ExtractGenerationData(ImplantConfig implantConfig) {
      if (!RepresentsTiBaseWithDynamicScrewChannelAngulation(implantConfig))
        return null;

      int orientation = implantConfig.SelectedLibraryEntry.SupportOrientation;
      // A subtype's orientation overrides the library entry's only when the subtype marks it as
      // specified; a negative final orientation becomes the boolean passed last.
      if (implantConfig.SelectedSubTypeOrTypeOrLibraryEntry is ImplantSubtypeConfig subtypeConfig
          && subtypeConfig.SupportOrientationSpecified) {
        orientation = subtypeConfig.SupportOrientation;
      }

      return new TiBaseLibraryPartGenerationData(
        implantConfig.SelectedAxisOcclusal.GetNormalized(),
        GetSecondAlignmentAxis(implantConfig),
        implantConfig.SelectedAngulatedScrewChannelDiameter.Value,
        implantConfig.SelectedAngulatedScrewChannelBendPointHeight.Value,
        implantConfig.SelectedAngulatedScrewChannelBendPointRadialPosition,
        implantConfig.SelectedAxisScrewChannelMinUserAngle,
        orientation < 0
      );
    }


    /// <summary>
    /// Computes the default direction in library coordinates, maps it into mesh coordinates with
    /// the stored matrix, cuts the channel, and records the direction as mesh data.
    /// </summary>
    public ToothPart GenerateAbutmentSupportWithScrewChannelHoleInDefaultDirection(ToothPart generationSourceToothPart, bool invertTriangleOrientationIfNecessary, TiBaseLibraryPartGenerationData data) {
      ThrowExceptionIfInvalid(generationSourceToothPart);
      ThrowExceptionIfInvalid(data);

      var supportAppliedTransformationSinceLoaded = GetSupportAppliedTransformationSinceLoaded(generationSourceToothPart);

      Vec3 screwChannelDirection = ComputeDefaultScrewChannelDirectionInLibraryCoordinates(data);
      screwChannelDirection = supportAppliedTransformationSinceLoaded.MultDirMatrix(screwChannelDirection).GetNormalized();

      var abutmentSupporWithScrewChannel = GenerateAbutmentSupportWithScrewChannelHole(generationSourceToothPart, screwChannelDirection, data);
      // The called method already inverts the mesh when the source normals point inwards, so
      // inverting again here restores the source orientation. For example, with inward normals and
      // the parameter false, the mesh is flipped twice and ends as it started.
      if (!invertTriangleOrientationIfNecessary && data.AreGenerationSourceToothPartNormalsPointingInwards)
        abutmentSupporWithScrewChannel.InvertMeshOrientation();

      abutmentSupporWithScrewChannel.SetMeshData_Direction(
        ScrewChannelDirectionSetFromCodeName, screwChannelDirection, autoregister: true, chainMatrixCoordinateSystem: false
      );
      return abutmentSupporWithScrewChannel;
    }


    [SuppressMessage("Style", "IDE0042:Variable-Deklaration vereinfachen", Justification = "it is required to do it this way since we need to have a instance to THIS method")]
    public ToothPart GenerateAbutmentSupportWithScrewChannelHole(ToothPart generationSourceToothPart, Vec3 screwChannelDirectionInLocalCoordinates, TiBaseLibraryPartGenerationData data) {
      ThrowExceptionIfInvalid(generationSourceToothPart);
      ThrowExceptionIfInvalid(screwChannelDirectionInLocalCoordinates);
      ThrowExceptionIfInvalid(data);

      // Normalizing is required because AreAligned compares unit vectors and the cut receives this
      // vector directly.
      screwChannelDirectionInLocalCoordinates.Normalize();

      var appliedTransformation = GetSupportAppliedTransformationSinceLoaded(generationSourceToothPart);
      // MUST be applied since ComputeScrewChannelCenterInLibraryCoordinates works with vectors relatively to base
      var occlusalAxis = appliedTransformation.MultDirMatrix(data.OcclusalAxisInLibraryCoordinates).GetNormalized();
      // The second axis is mapped the same way as the occlusal axis, so the plane check runs
      // entirely in mesh coordinates.
      var secondAngulationAxis = appliedTransformation.MultDirMatrix(data.SecondAngulationAxisInLibraryCoordinates).GetNormalized();

      ThrowExceptionIfScrewChannelDirectionIsNotInAngulationPlane(occlusalAxis, secondAngulationAxis, screwChannelDirectionInLocalCoordinates);

      // The channel center is computed in library coordinates, because it uses the library axes
      // from data. It is then mapped back with the full matrix as a point, so translation applies.
      // The cut receives the negated direction and half the diameter as radius; for example,
      // diameter 2.5 gives radius 1.25.
      var abutmentSupporWithScrewChannel = GenerateToothPartBasedOnClosedSupport(generationSourceToothPart, closedSupport => {
        // We need to APPLY the inverted transformation on the direction which is generated from the user in the visualization
        var screwChannelDirectionInLibraryCoordinates = appliedTransformation.Inverse().MultDirMatrix(screwChannelDirectionInLocalCoordinates).GetNormalized();

        var screwChannelCenter = ComputeScrewChannelCenterInLibraryCoordinates(data, screwChannelDirectionInLibraryCoordinates);
        screwChannelCenter = appliedTransformation * screwChannelCenter;

        return AbutmentBottomDotNet.CutScrewChannelOutOfTiBaseSupportFlatBoundary(
          closedSupport, -screwChannelDirectionInLocalCoordinates,
          screwChannelCenter, (float)(0.5 * data.ScrewChannelDiameter),
          ScrewChannelBaseTriangleLabel);
      }, ToothPartType.AbutmentSupport);
      // The cut output is inverted when the source normals point inwards; callers that pass
      // through the default-direction method may flip it back.
      if (data.AreGenerationSourceToothPartNormalsPointingInwards)
        abutmentSupporWithScrewChannel.InvertMeshOrientation();

      return abutmentSupporWithScrewChannel;
    }


    /// <summary>
    /// Unlike the channel cut, the inward-normals flag goes to the native call instead of inverting
    /// the result afterwards.
    /// </summary>
    public ToothPart GenerateMinimumThicknessMeshWithoutScrewChannelBase(ToothPart generationSourceToothPart, double minimumThickness, TiBaseLibraryPartGenerationData data) {
      ThrowExceptionIfInvalid(generationSourceToothPart);
      ThrowExceptionIfInvalid(minimumThickness);
      ThrowExceptionIfInvalid(data);

      var appliedTransformation = GetSupportAppliedTransformationSinceLoaded(generationSourceToothPart);
      // The occlusal axis is converted because the native call works on a copy of the source mesh
      // in that mesh's own coordinates.
      var occlusalAxisInMeshCoordinates = appliedTransformation.MultDirMatrix(data.OcclusalAxisInLibraryCoordinates).GetNormalized();

      return GenerateToothPartBasedOnClosedSupport(generationSourceToothPart, closedSupport => {
        return AbutmentBottomDotNet.GenerateMinimumThicknessMeshOnTiBaseSupport(
          closedSupport, (float)minimumThickness, occlusalAxisInMeshCoordinates, data.AreGenerationSourceToothPartNormalsPointingInwards);
      }, ToothPartType.AbutmentMinThickness);
    }


    private static string GetClosedSupportFilenameIfNotNullOrWhiteSpace(ImplantConfig implantConfig) {
      if (!String.IsNullOrWhiteSpace(implantConfig.SelectedClosedSupportFilename))
        return implantConfig.SelectedClosedSupportFilename;
      return null;
    }


    /// <summary>
    /// The radial bend point position and the minimal angle are optional, so they are not part of
    /// this check.
    /// </summary>
    private static bool HasAtLeastTheMinimalSetOfScrewChannelParameters(ImplantConfig implantConfig) {
      return
        GetClosedSupportFilenameIfNotNullOrWhiteSpace(implantConfig) != null
        && implantConfig.SelectedAngulatedScrewChannelDiameter.HasValue
        && implantConfig.SelectedAngulatedScrewChannelBendPointHeight.HasValue
      ;
    }


    /// <summary>
    /// Both inputs are expected to be normalized. Opposite unit vectors do not count as aligned.
    /// </summary>
    private static bool AreAligned(Vec3 unitVector, Vec3 otherUnitVector) {
      return unitVector.isAlmostEqual_SinglePrecision(otherUnitVector);
    }


    /// <summary>
    /// If a screw channel axis exists and differs from the occlusal axis, its part perpendicular to
    /// the occlusal axis is used. For example, occlusal (0,0,1) and channel (0.707,0,0.707) project
    /// to (0.707,0,0), which normalizes to (1,0,0). Otherwise the normalized asymmetric axis is
    /// used.
    /// </summary>
    private static Vec3 GetSecondAlignmentAxis(ImplantConfig implantConfig) {
      Vec3 occlusalAxis = implantConfig.SelectedAxisOcclusal.GetNormalized();
      Vec3 secondAlignmentAxis;

      Vec3 asymetricAxis = implantConfig.SelectedAxisAsymmetric.GetNormalized();

      Vec3? screwChannelAxis = implantConfig.SelectedAxisScrewChannel?.GetNormalized();
      if (screwChannelAxis is not null && !AreAligned(screwChannelAxis.Value, occlusalAxis)) {
        secondAlignmentAxis = screwChannelAxis.Value.ProjectThisVectorOnPlaneWithGivenNormal(occlusalAxis);
        return secondAlignmentAxis.GetNormalized();
      }

      // For TiBase_Angulation use old behaviour, because SGI always assumed it
      return asymetricAxis;
    }


    /// <summary>
    /// GetSupportAppliedTransformationSinceLoaded reads the stored matrix with Value, relying on
    /// this check that it exists.
    /// </summary>
    private static void ThrowExceptionIfInvalid(ToothPart generationSourceToothPart) {
      if (generationSourceToothPart == null)
        throw new ArgumentNullException(nameof(generationSourceToothPart));
      if (generationSourceToothPart.PartType != GenerationSourceToothPartType
        || generationSourceToothPart.TriangleCount == 0) {
        throw new ArgumentException(
          $"{nameof(generationSourceToothPart)} is not of type {GenerationSourceToothPartType} " +
          $"or has no triangles");
      }

      var matrixKey = GenerationSourceToothPartTransformationSinceLoadedFromFileKey;
      // A missing matrix is reported as ArgumentNullException with the key as its parameter name;
      // a matrix that is NaN, infinite or all zero is rejected as well.
      var matrix = generationSourceToothPart.GetMeshData_Matrix4(matrixKey);
      if (matrix == null)
        throw new ArgumentNullException(matrixKey);
      if (matrix.Value.isNaN_Or_Infinity || matrix.Value.isZero) {
        throw new ArgumentException($"{matrixKey} is not a valid matrix");
      }
    }


    /// <summary>
    /// NaN, infinite or near-zero vectors are rejected because they cannot be normalized.
    /// </summary>
    private static void ThrowExceptionIfInvalid(Vec3 screwChannelDirectionInLibraryCoordinates) {
      if (screwChannelDirectionInLibraryCoordinates.isNaN_Or_Infinity || screwChannelDirectionInLibraryCoordinates.isAlmostZero())
        throw new ArgumentException($"{nameof(screwChannelDirectionInLibraryCoordinates)} is not a valid vector");
    }


    /// <summary>
    /// user angulated screw channel MUST BE inside the plane spanned by the
    /// occlusal and second angulation axis
    /// </summary>
    private static void ThrowExceptionIfScrewChannelDirectionIsNotInAngulationPlane(
        Vec3 occlusalAxis, Vec3 secondAlignmentAxis, Vec3 screwChannelDirection
    ) {
      if (AreAligned(occlusalAxis, screwChannelDirection) || AreAligned(secondAlignmentAxis, screwChannelDirection))
        return; // Can not be not in angulation plane since vector is in it

      // Both normals are unit vectors, so they match only on the same side of the occlusal axis.
      // With occlusal z and second axis x, the normal is y. Direction (1,0,1) gives normal y and
      // passes, while (-1,0,1) gives -y and throws.
      var planeNormalSmall = occlusalAxis.Cross(secondAlignmentAxis).GetNormalized();
      var planeNormalBig = occlusalAxis.Cross(screwChannelDirection).GetNormalized();
      if (!planeNormalSmall.isAlmostEqual_SinglePrecision(planeNormalBig))
        throw new ArgumentOutOfRangeException(nameof(screwChannelDirection));
    }


    /// <summary>
    /// Zero is rejected along with negative values.
    /// </summary>
    private static void ThrowExceptionIfInvalid(double minimumThickness) {
      if (minimumThickness <= 0.0)
        throw new ArgumentOutOfRangeException(nameof(minimumThickness));
    }


    private static void ThrowExceptionIfInvalid(TiBaseLibraryPartGenerationData data) {
      if (data == null)
        throw new ArgumentNullException(nameof(data));
    }


    private static Matrix4 GetSupportAppliedTransformationSinceLoaded(ToothPart generationSourceToothPart) {
      // generation source X coords are mirrored...
      // but since we never transform the generation source tooth part,
      // we don't need to care.
      return generationSourceToothPart.GetMeshData_Matrix4(GenerationSourceToothPartTransformationSinceLoadedFromFileKey).Value;
    }


    /// <summary>
    /// Starts at height times the occlusal axis, so height 3 with no radial position gives
    /// 3·occlusal. With a radial position r, and a direction not aligned with the occlusal axis, it
    /// adds r times the second axis. It then adds |r| along the occlusal component perpendicular to
    /// the direction. For occlusal z, second x, direction x, height 3 and r 1, that yields (1,0,4).
    /// </summary>
    private static Vec3 ComputeScrewChannelCenterInLibraryCoordinates(TiBaseLibraryPartGenerationData data, Vec3 screwChannelDirection) {
      Vec3 pos = data.OcclusalAxisInLibraryCoordinates;
      double posHeight = data.ScrewChannelBendPointHeight;
      double? posRadial = data.ScrewChannelBendPointRadialPosition;

      Vec3 result = pos * posHeight;

      if (posRadial is not null && !AreAligned(screwChannelDirection, pos)) {
        result += (data.SecondAngulationAxisInLibraryCoordinates * posRadial.Value);

        Vec3 normalOfSecondAlignmentAxisAndOcclusalAxisInAngPlane = screwChannelDirection.Cross(pos).Cross(screwChannelDirection).GetNormalized();
        result += normalOfSecondAlignmentAxisAndOcclusalAxisInAngPlane * Math.Abs(posRadial.Value);
      }

      return result;
    }


    /// <summary>
    /// The occlusal axis is rotated about the normal of the angulation plane by the minimal angle,
    /// so the result stays in that plane; an angle of 0 also returns the occlusal axis.
    /// </summary>
    private static Vec3 ComputeDefaultScrewChannelDirectionInLibraryCoordinates(
        TiBaseLibraryPartGenerationData data) {
      Vec3 defaultDirection = data.OcclusalAxisInLibraryCoordinates;

      double? minAngleDegOpt = data.MinimalScrewChannelAngleInDeg;

      if (minAngleDegOpt is not null) {
        Vec3 rotationAxis = defaultDirection.Cross(data.SecondAngulationAxisInLibraryCoordinates);
        double rotAngleRad = minAngleDegOpt.Value.DegToRad();
        return Matrix4.Rotation(rotationAxis, rotAngleRad).MultDirMatrix(defaultDirection);
      }

      // No minimal angle from the user, so the defaultDirection is the occlusal axis
      return defaultDirection;
    }


    /// <summary>
    /// The generator edits a temporary copy of the source mesh. A non-OK result throws
    /// RetValDotNetException. On success the mesh is copied into a new part of the requested type
    /// that is shown in the viewer and inherits the source's stored matrix and world matrix.
    /// </summary>
    private static ToothPart GenerateToothPartBasedOnClosedSupport(ToothPart generationSourceToothPart, Func<ToothPart, RetVal> generateToothPart, ToothPartType toothPartType) {
      var scene = generationSourceToothPart.Scene;
      var toothPartTempCopy = new ToothPart(scene);
      toothPartTempCopy.CopyMeshFrom(generationSourceToothPart);

      RetVal result = generateToothPart(toothPartTempCopy);
      if (result != RetVal.RetVal_OK)
        throw new RetValDotNetException(result);

      var generatedToothPart = new ToothPart(toothPartType, scene);
      generatedToothPart.CopyMeshFrom(toothPartTempCopy);
      generatedToothPart.IsAddedToViewer = true;

      var supportAppliedTransformationSinceLoaded = GetSupportAppliedTransformationSinceLoaded(generationSourceToothPart);
      // Preserve the information
      generatedToothPart.SetMeshData_Matrix4(GenerationSourceToothPartTransformationSinceLoadedFromFileKey, supportAppliedTransformationSinceLoaded);
      generatedToothPart.MatrixToWorld = generationSourceToothPart.MatrixToWorld;

      // CopyMeshFrom() makes a full copy - so the old one can be disposed
      toothPartTempCopy.Dispose();

      return generatedToothPart;
    }

  }
}
