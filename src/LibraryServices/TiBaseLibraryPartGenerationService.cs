using System;
using System.Diagnostics.CodeAnalysis;
using DentalBaseDotNet;

namespace EvreNor.LibraryServices
{
    /// <remarks>
    /// Description of a TiBase library part (see <see cref="TiBaseLibraryPartGenerationData"/> for specific definitions):
    /// 1. Screw Channel: A channel hole with diameter <see cref="TiBaseLibraryPartGenerationData.ScrewChannelDiameter"/> cut out of the
    /// closed support along the screw channel direction through the bend point.
    /// 2. Bend Point: The point that is <see cref="TiBaseLibraryPartGenerationData.ScrewChannelBendPointHeight"/> along the
    /// <see cref="TiBaseLibraryPartGenerationData.OcclusalAxisInLibraryCoordinates">occlusal axis</see>. If
    /// <see cref="TiBaseLibraryPartGenerationData.ScrewChannelBendPointRadialPosition"/> is non-null and the screw channel
    /// direction is not aligned with the occlusal axis, the bend point is additionally displaced by the radial position
    /// along <see cref="TiBaseLibraryPartGenerationData.SecondAngulationAxisInLibraryCoordinates"/> and by its absolute value
    /// in the direction of the tip of the angulated support.
    /// 3. Default screw channel direction: The
    /// <see cref="TiBaseLibraryPartGenerationData.OcclusalAxisInLibraryCoordinates">OcclusalAxisInLibraryCoordinates</see>, rotated by
    /// <see cref="TiBaseLibraryPartGenerationData.MinimalScrewChannelAngleInDeg">MinimalScrewChannelAngleInDeg</see> if not null, around
    /// the axis given by <see cref="TiBaseLibraryPartGenerationData.OcclusalAxisInLibraryCoordinates">OcclusalAxisInLibraryCoordinates</see>
    /// cross <see cref="TiBaseLibraryPartGenerationData.SecondAngulationAxisInLibraryCoordinates">SecondAngulationAxisInLibraryCoordinates</see>.
    /// 4. The screw channel direction must lie in the plane spanned by the occlusal axis and the second angulation axis.
    /// </remarks>
    public class TiBaseLibraryPartGenerationService : ITiBaseLibraryPartGenerationService
    {
        /// <summary>
        /// Mesh data key under which the default screw channel direction, in local coordinates, is
        /// stored on the generated part.
        /// </summary>
        internal const string ScrewChannelDirectionSetFromCodeName = "ScrewChannelDirectionSetFromCode";
        /// <summary>
        /// Only source parts of this type pass ThrowExceptionIfInvalid(ToothPart).
        /// </summary>
        internal const ToothPartType GenerationSourceToothPartType = ToothPartType.AbutmentSupportWithoutScrewChannelHole;

        /// <summary>
        /// Mesh data key of the Matrix4 that maps library coordinates to the part's local
        /// coordinates. Every generation method requires it on the source part, and it is copied
        /// onto each output part.
        /// </summary>
        internal const string GenerationSourceToothPartTransformationSinceLoadedFromFileKey = "ImplantMatrixOnFileLoad";

        internal IProstheticComponentTypeService ProstheticComponentTypeService { get; }

        internal IAbutmentBottomService AbutmentBottomService { get; }

        /// <summary>
        /// Instantiates a <see cref="TiBaseLibraryPartGenerationService"/> with the given dependencies
        /// </summary>
        public TiBaseLibraryPartGenerationService(IProstheticComponentTypeService prostheticComponentTypeService,
                                                  IAbutmentBottomService abutmentBottomService)
        {
            ProstheticComponentTypeService = prostheticComponentTypeService;
            AbutmentBottomService = abutmentBottomService;
        }

        /// <inheritdoc cref="ITiBaseLibraryPartGenerationService.RepresentsTiBaseWithDynamicScrewChannelAngulation"/>
        public bool RepresentsTiBaseWithDynamicScrewChannelAngulation(ImplantConfig implantConfig)
        {
            // A null category counts as not TiBase.
            ProstheticComponentType? prostheticComponentType = ProstheticComponentTypeService.Categorize(implantConfig);
            if (!prostheticComponentType.HasValue || prostheticComponentType != ProstheticComponentType.TiBase)
                return false;
            // A closed support filename, a diameter and a bend height must all be present.
            if (!HasAtLeastTheMinimalSetOfScrewChannelParameters(implantConfig))
                return false;
            // Any non-null SelectedSupportFilename, even an empty one, disqualifies the config.
            if (implantConfig.SelectedSupportFilename != default)
                return false;

            return true; // observe that the closed support name is used for the check
        }

        /// <inheritdoc cref="ITiBaseLibraryPartGenerationService.GetGenerationSourceToothPartType"/>
        public ToothPartType GetGenerationSourceToothPartType()
        {
            return GenerationSourceToothPartType;
        }

        /// <inheritdoc cref="ITiBaseLibraryPartGenerationService.GetGenerationSourceFilename"/>
        public string GetGenerationSourceFilename(ImplantConfig implantConfig)
        {
            string closedSupportFilename;
            // The closed support name is read only after the full check has passed, so null means
            // either not dynamic or no usable closed support name.
            if (RepresentsTiBaseWithDynamicScrewChannelAngulation(implantConfig)
                && ((closedSupportFilename = GetClosedSupportFilenameIfNotNullOrWhiteSpace(implantConfig)) != null))
                return closedSupportFilename;
            return null;
        }

        /// <inheritdoc cref="ITiBaseLibraryPartGenerationService.ExtractGenerationData"/>
        public TiBaseLibraryPartGenerationData ExtractGenerationData(ImplantConfig implantConfig)
        {
            if (!RepresentsTiBaseWithDynamicScrewChannelAngulation(implantConfig))
                return null;
            // non-null values are guaranteed by the check in HasAtLeastTheMinimalSetOfScrewChannelParameters
            int supportOrientation = implantConfig.SelectedLibraryEntry.SupportOrientation;
            var subTypeConfig = implantConfig.SelectedSubTypeOrTypeOrLibraryEntry as ImplantSubtypeConfig;
            // A config that is not a subtype gives null here, and "== true" treats that as not
            // specified.
            if (subTypeConfig?.SupportOrientationSpecified == true)
                supportOrientation = subTypeConfig.SupportOrientation;
            // Only a negative support orientation marks inward normals. Zero and positive values
            // count as outward.
            return new TiBaseLibraryPartGenerationData(
                occlusalAxisInLibraryCoordinates: implantConfig.SelectedAxisOcclusal.GetNormalized(),
                secondAngulationAxisInLibraryCoordinates: GetSecondAlignmentAxis(implantConfig),
                screwChannelDiameter: implantConfig.SelectedAngulatedScrewChannelDiameter.Value,
                screwChannelBendPointHeight: implantConfig.SelectedAngulatedScrewChannelBendPointHeight.Value,
                screwChannelBendPointRadialPosition: implantConfig.SelectedAngulatedScrewChannelBendPointRadialPosition,
                minimalScrewChannelAngleInDeg: implantConfig.SelectedAxisScrewChannelMinUserAngle,
                areGenerationSourceToothPartNormalsPointingInwards: supportOrientation < 0);
        }

        /// <inheritdoc cref="ITiBaseLibraryPartGenerationService.GenerateAbutmentSupportWithScrewChannelHoleInDefaultDirection">ITiBaseLibraryPartGenerationService.GenerateAbutmentSupportWithScrewChannelHoleInDefaultDirection</inheritdoc>
        public ToothPart GenerateAbutmentSupportWithScrewChannelHoleInDefaultDirection(ToothPart generationSourceToothPart, 
                                                                                       bool invertTriangleOrientationIfNecessary,
                                                                                       TiBaseLibraryPartGenerationData data)
        {
            ThrowExceptionIfInvalid(generationSourceToothPart);
            ThrowExceptionIfInvalid(data);
            // Validation must come first. It guarantees the matrix exists for the cast inside
            // GetSupportAppliedTransformationSinceLoaded.
            Matrix4 appliedTransformation = GetSupportAppliedTransformationSinceLoaded(generationSourceToothPart);
            Vec3 defaultScrewChannelDirectionInLibraryCoordinates = ComputeDefaultScrewChannelDirectionInLibraryCoordinates(data);
            // The direction is renormalized after transforming because the applied transformation
            // is not required to preserve length.
            Vec3 defaultScrewChannelDirectionInLocalCoordinates = appliedTransformation.MultDirMatrix(defaultScrewChannelDirectionInLibraryCoordinates).GetNormalized();
            ToothPart screwChannelPart = GenerateAbutmentSupportWithScrewChannelHole(generationSourceToothPart,
                                                                                     defaultScrewChannelDirectionInLocalCoordinates,
                                                                                     data);
            // The call above already inverted an inward-pointing mesh once. Inverting again
            // returns to the source orientation. Example: inwards=true and invert=false gives two
            // flips (the source orientation). inwards=true and invert=true gives one flip.
            if (!invertTriangleOrientationIfNecessary && data.AreGenerationSourceToothPartNormalsPointingInwards)
                screwChannelPart.InvertMeshOrientation();
            // The direction is stored in local coordinates, the same frame passed to the cut.
            screwChannelPart.SetMeshData_Direction(ScrewChannelDirectionSetFromCodeName,
                                                   defaultScrewChannelDirectionInLocalCoordinates,
                                                   true, // we want the direction to be applied to the implant if it exists
                                                   false); // direction doesn't need to be in pixel coordinates
            return screwChannelPart;
        }

        /// <inheritdoc cref="ITiBaseLibraryPartGenerationService.GenerateAbutmentSupportWithScrewChannelHole">ITiBaseLibraryPartGenerationService.GenerateAbutmentSupportWithScrewChannelHole</inheritdoc>
        public ToothPart GenerateAbutmentSupportWithScrewChannelHole(ToothPart generationSourceToothPart, Vec3 screwChannelDirectionInLocalCoordinates, TiBaseLibraryPartGenerationData data)
        {
            ThrowExceptionIfInvalid(generationSourceToothPart);
            // Rejects NaN, infinite and near-zero directions before Normalize, which could not
            // give a unit vector from them.
            ThrowExceptionIfInvalid(screwChannelDirectionInLocalCoordinates);
            ThrowExceptionIfInvalid(data);
            // extract all data
            screwChannelDirectionInLocalCoordinates.Normalize();
            Matrix4 appliedTransformation = GetSupportAppliedTransformationSinceLoaded(generationSourceToothPart);
            Vec3 occlusalDirectionInLocalCoordinates = appliedTransformation.MultDirMatrix(data.OcclusalAxisInLibraryCoordinates).GetNormalized();
            Vec3 secondAlignmentDirectionInLocalCoordinates = appliedTransformation.MultDirMatrix(data.SecondAngulationAxisInLibraryCoordinates).GetNormalized();
            // The plane check runs in local coordinates on normalized vectors, so the AreAligned
            // tolerances apply to unit vectors.
            ThrowExceptionIfScrewChannelDirectionIsNotInAngulationPlane(occlusalDirectionInLocalCoordinates,
                                                                        secondAlignmentDirectionInLocalCoordinates,
                                                                        screwChannelDirectionInLocalCoordinates,
                                                                        generationSourceToothPart.Tooth);
            // The cut runs on a temporary copy, so the source part's mesh is never modified.
            ToothPart screwChannelPart = GenerateToothPartBasedOnClosedSupport(generationSourceToothPart, closedSupport =>
            {
                // computation should be done in library coordinates
                Vec3  screwChannelCenterInLocalCoordinates = ComputeScrewChannelCenterInLibraryCoordinates(data, 
                                                                                                           appliedTransformation.Inverse().MultDirMatrix(screwChannelDirectionInLocalCoordinates).GetNormalized());
                // computed screw channel is transformed to local coordinates
                screwChannelCenterInLocalCoordinates = appliedTransformation * screwChannelCenterInLocalCoordinates;
                // The radius is half the diameter. For example, a diameter of 2.5 gives 1.25f. The
                // cutter receives the negated channel direction.
                return AbutmentBottomService.CutScrewChannelOutOfTiBaseSupport(closedSupport,
                                                                               -screwChannelDirectionInLocalCoordinates,
                                                                               screwChannelCenterInLocalCoordinates,
                                                                               (float) data.ScrewChannelDiameter * 0.5f);
            }, ToothPartType.AbutmentSupport);
            // The output inherits the source's inward orientation, so it is flipped here once.
            if (data.AreGenerationSourceToothPartNormalsPointingInwards)
                screwChannelPart.InvertMeshOrientation();
            return screwChannelPart;
        }

        private static string GetClosedSupportFilenameIfNotNullOrWhiteSpace(ImplantConfig implantConfig)
        {
            // Null, empty and whitespace-only names are all treated as absent.
            if (!string.IsNullOrWhiteSpace(implantConfig.SelectedClosedSupportFilename))
                return implantConfig.SelectedClosedSupportFilename;
            return null;
        }

        private static bool HasAtLeastTheMinimalSetOfScrewChannelParameters(ImplantConfig implantConfig)
        {
            // The diameter and height are nullable, and default is null here. A value of 0.0
            // therefore still counts as present.
            return GetClosedSupportFilenameIfNotNullOrWhiteSpace(implantConfig) != default
                && implantConfig.SelectedAngulatedScrewChannelDiameter != default
                && implantConfig.SelectedAngulatedScrewChannelBendPointHeight != default;
        }

        /// <summary>
        /// Both arguments are expected to be unit vectors, compared with single-precision
        /// tolerance. Opposite vectors are not considered aligned.
        /// </summary>
        private static bool AreAligned(Vec3 unitVector, Vec3 otherUnitVector)
        {
            return unitVector.isAlmostEqual_SinglePrecision(otherUnitVector);
        }

        /// <summary>
        /// Provides the <see cref="TiBaseLibraryPartGenerationData.SecondAngulationAxisInLibraryCoordinates">alignment axis</see> used by the
        /// <see cref="TiBaseLibraryPartGenerationService"/>
        /// </summary>
        private static Vec3 GetSecondAlignmentAxis(ImplantConfig implantConfig)
        {
            var occlusalAxisInLibraryCoordinates = implantConfig.SelectedAxisOcclusal.GetNormalized();
            var asymmetricAxisInLibraryCoordinates = implantConfig.SelectedAxisAsymmetric.GetNormalized();
            // The screw channel axis is optional. Null falls through to the asymmetric axis below.
            var screwChannelAxisInLibraryCoordinates = implantConfig.SelectedAxisScrewChannel?.GetNormalized();
            // if the selected restoration doesn't have a screw channel axis, then the asymmetric axis is the one
            // to use. Asymmetric must be different from occlusal, so is already normalized in relation to the
            // occlusal axis
            if (screwChannelAxisInLibraryCoordinates == null
                || AreAligned(screwChannelAxisInLibraryCoordinates.Value, occlusalAxisInLibraryCoordinates))
                return asymmetricAxisInLibraryCoordinates;
            // if the restoration has a screw channel axis, then use the projection of the screw channel axis onto
            // the plane defined by the occlusal axis as this plane represents the plane in which the screw channel
            // should be bent around
            return screwChannelAxisInLibraryCoordinates.Value.ProjectThisVectorOnPlaneWithGivenNormal(occlusalAxisInLibraryCoordinates).GetNormalized();
        }

        private static void ThrowExceptionIfInvalid(ToothPart generationSourceToothPart)
        {
            if (generationSourceToothPart == default)
                throw new ArgumentNullException(nameof(generationSourceToothPart));
            // A TriangleCount equal to default means zero triangles.
            if (generationSourceToothPart.PartType != ToothPartType.AbutmentSupportWithoutScrewChannelHole 
                || generationSourceToothPart.TriangleCount == default)
                throw new ArgumentException($"{nameof(generationSourceToothPart)} is not of type {ToothPartType.AbutmentSupportWithoutScrewChannelHole} " +
                                            $"or has no triangles");
            const string key = GenerationSourceToothPartTransformationSinceLoadedFromFileKey;
            Matrix4? matrix = generationSourceToothPart.GetMeshData_Matrix4(key);
            if (matrix == null)
                throw new ArgumentNullException(key);
            // An all-zero or non-finite matrix is rejected because it is later inverted and used
            // to map coordinates.
            if (matrix.Value.isNaN_Or_Infinity || matrix.Value.isZero)
                throw new ArgumentException(key + " is not a valid matrix");
        }

        private static void ThrowExceptionIfInvalid(Vec3 screwChannelDirectionInLibraryCoordinates)
        {
            if (screwChannelDirectionInLibraryCoordinates.isNaN_Or_Infinity || screwChannelDirectionInLibraryCoordinates.isAlmostZero())
                throw new ArgumentException($"{nameof(screwChannelDirectionInLibraryCoordinates)} is not a valid vector");
        }

        private static void ThrowExceptionIfScrewChannelDirectionIsNotInAngulationPlane(Vec3 occlusalAxis, 
                                                                                        Vec3 secondAlignmentAxis,
                                                                                        Vec3 screwChannelDirection,
                                                                                        Tooth tooth)
        {
            // A direction equal to either axis lies in the plane trivially. Along the occlusal
            // axis, the cross product below would also be zero.
            if (AreAligned(occlusalAxis, screwChannelDirection) || AreAligned(secondAlignmentAxis, screwChannelDirection))
                return;
            // the screw channel should lie in the same plane as the occlusal and angulation axis
            Vec3 planeNormalOfOcclusalAndAngulationPlane = occlusalAxis.Cross(secondAlignmentAxis).GetNormalized();
            Vec3 planeNormalOfOcclusalAndScrewChannelPlane = occlusalAxis.Cross(screwChannelDirection).GetNormalized();
            if (!planeNormalOfOcclusalAndAngulationPlane.isAlmostEqual_SinglePrecision(planeNormalOfOcclusalAndScrewChannelPlane))
                throw new TiBaseLibraryPartGenerationServiceScrewChannelOutOfAngulationPlaneException(nameof(screwChannelDirection), tooth);
        }

        private static void ThrowExceptionIfInvalid(TiBaseLibraryPartGenerationData data)
        {
            if (data == default)
                throw new ArgumentNullException(nameof(data));
        }

        /// <summary>
        /// The cast throws if the key is missing. Every caller validates the source part first.
        /// </summary>
        private static Matrix4 GetSupportAppliedTransformationSinceLoaded(ToothPart generationSourceToothPart)
        {
            return (Matrix4)generationSourceToothPart.GetMeshData_Matrix4(GenerationSourceToothPartTransformationSinceLoadedFromFileKey);
        }

        /// <summary>
        /// Refer to the documentation in the class
        /// </summary>
        private static Vec3 ComputeScrewChannelCenterInLibraryCoordinates(TiBaseLibraryPartGenerationData data,
                                                                          Vec3 screwChannelDirection)
        {
            // Example: occlusal (0,0,1), height 3, second axis (1,0,0), radial 0.5. Start at
            // (0,0,3). Adding 0.5·(1,0,0) gives (0.5,0,3). (a×o)×a = (0,0,1), so adding |0.5|
            // along it gives (0.5,0,3.5). With a radial of -0.5 the result is (-0.5,0,3.5).
            Vec3 occlusalAxisInLibraryCoordinates = data.OcclusalAxisInLibraryCoordinates;
            double screwChannelBendPointHeightInLibraryCoordinates = data.ScrewChannelBendPointHeight;
            double? screwChannelBendPointRadialPositionInLibraryCoordinates = data.ScrewChannelBendPointRadialPosition;
            // default behavior where the bend point is defined by the height and the intersection of the
            // occlusal axis and the emergence surface of the abutment crown
            Vec3 bendPointRelativeToAlignmentTubeInLibraryCoordinates = occlusalAxisInLibraryCoordinates * screwChannelBendPointHeightInLibraryCoordinates;
            // screwChannelBendPointRadialPositionInLibraryCoordinates is non-null if and only if the angle between
            // occlusalAxis and secondAngulationAxis is non-zero. 
            if (screwChannelBendPointRadialPositionInLibraryCoordinates != null && !AreAligned(screwChannelDirection, occlusalAxisInLibraryCoordinates))
            {
                Vec3 secondAngulationAxisInLibraryCoordinates = data.SecondAngulationAxisInLibraryCoordinates;
                // when using the above check, both occlusalAxis and secondAngulationAxis are normalized
                bendPointRelativeToAlignmentTubeInLibraryCoordinates += secondAngulationAxisInLibraryCoordinates * (double)screwChannelBendPointRadialPositionInLibraryCoordinates;
                // when performing the following operation the directon of the second angulation axis is determined
                // such that it does not extend in it's non-displaced direction, but such that it is always
                // displaced in the direction of the tip of the angulated support
                Vec3 normalizedNegatedSecondAngulationAxisInLibraryCoordinates = secondAngulationAxisInLibraryCoordinates.Cross(occlusalAxisInLibraryCoordinates).Cross(secondAngulationAxisInLibraryCoordinates);
                // For unit vectors, (a×o)×a equals the component of o orthogonal to a. This second
                // offset always uses the absolute radial value.
                Vec3 normalizedSecondAngulationAxisInLibraryCoordinates = normalizedNegatedSecondAngulationAxisInLibraryCoordinates.GetNormalized();
                bendPointRelativeToAlignmentTubeInLibraryCoordinates += normalizedSecondAngulationAxisInLibraryCoordinates * Math.Abs((double)screwChannelBendPointRadialPositionInLibraryCoordinates);
            }
            return bendPointRelativeToAlignmentTubeInLibraryCoordinates;
        }

        private static Vec3 ComputeDefaultScrewChannelDirectionInLibraryCoordinates(TiBaseLibraryPartGenerationData data)
        {
            Vec3 occlusalAxisInLibraryCoordinates = data.OcclusalAxisInLibraryCoordinates;
            double? minScrewChannelAngleInDeg = data.MinimalScrewChannelAngleInDeg;
            if (minScrewChannelAngleInDeg != null)
            {
                // The rotation axis is perpendicular to both axes, so the rotated direction stays
                // in the plane they span. Rotation preserves the unit length of the occlusal axis.
                Vec3 rotationAxenInLibraryCoordinates = occlusalAxisInLibraryCoordinates.Cross(data.SecondAngulationAxisInLibraryCoordinates);
                double minScrewChannelAngleInRad = Conversions.DegToRad((double)minScrewChannelAngleInDeg);
                return Matrix4.Rotation(rotationAxenInLibraryCoordinates, minScrewChannelAngleInRad).MultDirMatrix(occlusalAxisInLibraryCoordinates);
            }
            return occlusalAxisInLibraryCoordinates;
        }

        private static ToothPart GenerateToothPartBasedOnClosedSupport(ToothPart generationSourceToothPart,
                                                                       Func<ToothPart, RetVal> generateToothPart,
                                                                       ToothPartType toothPartType)
        {
            Scene scene = generationSourceToothPart.Scene;
            // A failing cut throws RetValDotNetException before any output part is created.
            var closedSupport = new ToothPart(scene);
            closedSupport.CopyMeshFrom(generationSourceToothPart);
            RetVal result = generateToothPart(closedSupport);
            if (result != RetVal.OK)
                throw new RetValDotNetException(result);
            var outputToothPart = new ToothPart(toothPartType, scene);
            outputToothPart.CopyMeshFrom(closedSupport);
            outputToothPart.IsAddedToViewer = true;
            // deliberately do NOT apply the generationSourceToothPart.MatrixToWorld as this results in the right transform of the part
            // if generationSourceToothPart.MatrixToWorld matrix is set to the new part and NOT by baking the matrix into the
            // new toothparts (which results in baked vertices). This is because the planning implant must have the MatrixToWorld
            // transform applied so that it may behave as intended when added to the entire tooth scene. When the planning implant
            // has the sourceToothPart.MatrixToWorld transform applied, it should be snapping to the exact same location and orientation
            // as it was generated from
            Matrix4? nullableAppliedTransformation = GetSupportAppliedTransformationSinceLoaded(generationSourceToothPart);
            // The output carries the same transformation key, so library-to-local mapping still
            // works on the generated part.
            outputToothPart.SetMeshData_Matrix4(GenerationSourceToothPartTransformationSinceLoadedFromFileKey, nullableAppliedTransformation);
            outputToothPart.MatrixToWorld = generationSourceToothPart.MatrixToWorld;
            // The temporary copy is disposed only after its mesh has been copied into the output.
            closedSupport.Dispose();
            return outputToothPart;
        }
    }
}
