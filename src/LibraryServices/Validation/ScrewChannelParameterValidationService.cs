/*
 * Checks the screw channel settings of an implant configuration and collects translated issues
 * into a ValidateResult. Validate is the entry point: it rejects screw channel settings on
 * non-CAD-prosthetic entries, runs basic angle-range and axis checks that return a set of defect
 * flags, and then, only for a TiBase entry with a closed support file, runs the dynamic angulation
 * checks. Those later checks load the closed support mesh into the scene, compare its face
 * orientation with the library's support orientation, and try generating the support at the lower
 * and upper angle bounds. The defect flags carry state between the stages so that a bad axis or
 * angle range suppresses follow-on checks that would only repeat the same error.
 */
namespace EvreNor.LibraryServices.Validation;

using DentalBaseDotNet;
using static DentalBaseDotNet.MeshFactoryDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.Services.FileSystem;
using DentalConfig.Services.FileSystem.Model;
using DentalConfig.TypeExtensions;
using DentalConfig.MathUtils;
using EvreNor.Services;
using System;
using System.Collections.Generic;
using System.Linq;

internal class ScrewChannelParameterValidationService : IScrewChannelParameterValidationService
{
    /// <summary>
    /// Mask of the defects found by the basic checks; if any of these bits is set, the
    /// axis-versus-bounds comparison and the support generation trial are skipped.
    /// </summary>
    private const DefectParameters BasicScrewChannelParameters = DefectParameters.OcclusalAxis | DefectParameters.ScrewChannelAxis | DefectParameters.UserDefinedAngleRange;

    /// <summary>
    /// Every message key below is this root plus a suffix and is resolved through the translation
    /// provider, either directly or as a format template in GenerateErrorMessage.
    /// </summary>
    private const string TranslationRootKey = "ValidateResult.ScrewChannelParameters";
    internal const string ScrewChannelParameterSpecifiedInNotCADProstheticKey = TranslationRootKey + ".ScrewChannelParameterSpecifiedInNotCADProsthetic";
    internal const string SupportAndClosedSupportSpecifiedKey = TranslationRootKey + ".SupportAndClosedSupportSpecified";
    internal const string UserDefinedAngleRangeNaNOrInfiniteOrStrictlyNegativeKey = TranslationRootKey + ".UserDefinedAngleRangeNaNOrInfiniteOrStrictlyNegative";
    internal const string MinGreaterThanMaxUserAngleKey = TranslationRootKey + ".MinGreaterThanMaxUserAngle";
    internal const string ScrewChannelAxisOutOfRangeKey = TranslationRootKey + ".ScrewChannelAxisOutOfRange";
    internal const string ScrewChannelAndOcclusalAxesAlignedKey = TranslationRootKey + ".ScrewChannelAndOcclusalAxesAligned";
    internal const string ClosedSupportAndSupportOrientationInconsistentKey = TranslationRootKey + ".ClosedSupportAndSupportOrientationInconsistent";
    internal const string ScrewChannelParameterForDynamicAngulationSpecifiedButNoClosedSupportKey = TranslationRootKey + ".ScrewChannelParameterForDynamicAngulationSpecifiedButNoClosedSupport";
    internal const string ClosedSupportSpecifiedWithNonTiBaseLibraryKey = TranslationRootKey + ".ClosedSupportSpecifiedWithNonTiBaseLibrary";
    internal const string MissingParameterForMinimalDynamicAngulationKey = TranslationRootKey + ".MissingParameterForMinimalDynamicAngulation";
    /// <summary>
    /// Used for a diameter that is NaN, infinite, zero or negative.
    /// </summary>
    internal const string ScrewChannelDiameterNotNumberOrInfiniteOrNegativeKey = TranslationRootKey + ".NegativeScrewChannelDiameter";
    internal const string ScrewChannelBendPointHeightNotNumberOrInfiniteKey = TranslationRootKey + ".ScrewChannelBendPointHeightOffsetNotNumberOrInfinite";
    internal const string ScrewChannelBendPointRadialPositionNotNumberOrInfiniteKey = TranslationRootKey + ".ScrewChannelBendPointRadialPositionNotNumberOrInfinite";
    internal const string SupportCannotBeGeneratedAtAngleLimitKey = TranslationRootKey + ".SupportCannotBeGeneratedAtAngleLimit";
    internal const string ScrewChannelAxisSpecifiedWithoutUserDefinedScrewChannelAngleUpperBoundKey = TranslationRootKey + ".ScrewChannelAxisSpecifiedWithoutUserDefinedScrewChannelAngleUpperBound";
    internal const string UserDefinedScrewChannelAngleRangeSmallerThan5DegreesKey = TranslationRootKey + ".UserDefinedScrewChannelAngleRangeSmallerThan5Degrees";
    internal const string UserDefinedScrewChannelAngleRangeSmallerThan1DegreeKey = TranslationRootKey + ".UserDefinedScrewChannelAngleRangeSmallerThan1Degree";

    /// <summary>
    /// Slack in degrees for the bound comparisons. For example, with a lower bound of 30 an axis
    /// angle of 29.9995 still passes, because 30 &gt; 29.9995 + 0.001 is false.
    /// </summary>
    private const double AngleTolerance = 0.001;

    /// <summary>
    /// Injected collaborators; none of them is null-checked here, so a null only surfaces when the
    /// code path that uses it runs.
    /// </summary>
    private IFileSystemService fileSystemService;
    private ILibraryMeshService libraryMeshService;
    private ITiBaseLibraryPartGenerationService tiBaseLibraryPartGenerationService;
    private IToothPartFactoryService toothPartFactoryService;
    private ITranslationProvider translationService;
    private IVec3ValidationService vec3ValidationService;

    public ScrewChannelParameterValidationService(IFileSystemService FileSystemService,
                                                  ILibraryMeshService LibraryMeshService,
                                                  ITiBaseLibraryPartGenerationService TiBaseLibraryPartGenerationService,
                                                  IToothPartFactoryService ToothPartFactoryService,
                                                  ITranslationProvider TranslationService,
                                                  IVec3ValidationService Vec3ValidationService)
    {
        this.fileSystemService = FileSystemService;
        this.libraryMeshService = LibraryMeshService;
        this.tiBaseLibraryPartGenerationService = TiBaseLibraryPartGenerationService;
        this.toothPartFactoryService = ToothPartFactoryService;
        this.translationService = TranslationService;
        this.vec3ValidationService = Vec3ValidationService;
    }

    /// <summary>
    /// Issues are appended in check order, and several branches return as soon as a blocking error
    /// is recorded. A null or invalid config throws instead of producing issues. The scene may be
    /// null, which disables mesh loading and support generation but still lets the parameter-level
    /// checks run.
    /// </summary>
    public ValidateResult Validate(ImplantConfig implantConfig, IScene scene)
    {
        ArgumentNullException.ThrowIfNull(implantConfig, nameof(implantConfig));
        // The later checks read SelectedLibraryEntry and the selected axes without further guards,
        // so an invalid config is rejected up front with an ArgumentException.
        ThrowIfInvalid(implantConfig);

        ValidateResult result = new ValidateResult();
        IReadOnlyCollection<string> implantConfigSpecifiedScrewChannelParameterKeys = GetSpecifiedScrewChannelParameterNames(implantConfig);

        // A non-CAD-prosthetic entry with no screw channel setting has nothing to validate, so an
        // empty result is returned.
        if (IsNotCADProsthetic(implantConfig) && implantConfigSpecifiedScrewChannelParameterKeys.Count == 0)
        {
            return result;
        }

        // Any screw channel setting on a non-CAD-prosthetic entry is a single error listing the
        // display names of all offending parameters, and no further check runs.
        if (IsNotCADProsthetic(implantConfig) && implantConfigSpecifiedScrewChannelParameterKeys.Count > 0)
        {
            string errorMessage = GenerateErrorMessage(ScrewChannelParameterSpecifiedInNotCADProstheticKey,
                                                       implantConfigSpecifiedScrewChannelParameterKeys.Select(ToDisplayName));
            AddIssueToResult(result, implantConfig, errorMessage);
            return result;
        }

        // Runs before the closed-support branching so that angle and axis problems are reported
        // for every CAD prosthetic entry, whether or not a closed support is given.
        DefectParameters defectParameters = ValidateBasicScrewChannelParameters(implantConfig, result);

        IReadOnlyCollection<string> dynamicAngulationParameterKeys = GetSpecifiedScrewChannelParameterNamesForDynamicAngulation(implantConfig);
        // Diameter or bend point settings only make sense with a closed support file; without one
        // they are reported together and validation stops.
        if (!IsConnectionGeometryWithoutScrewChannelHoleSpecified(implantConfig) && dynamicAngulationParameterKeys.Count > 0)
        {
            string errorMessage = GenerateErrorMessage(ScrewChannelParameterForDynamicAngulationSpecifiedButNoClosedSupportKey,
                                                       dynamicAngulationParameterKeys.Select(ToDisplayName));
            AddIssueToResult(result, implantConfig, errorMessage);
            return result;
        }

        // Giving both a support file and a closed support file is reported, but validation
        // continues, because the remaining closed-support checks still apply.
        if (IsConnectionGeometryWithoutScrewChannelHoleSpecified(implantConfig) && IsConnectionGeometrySpecified(implantConfig))
        {
            AddIssueToResult(result, implantConfig, translationService[SupportAndClosedSupportSpecifiedKey]);
        }

        // A closed support is only accepted for TiBase entries; for any other entry this error
        // ends validation.
        if (IsConnectionGeometryWithoutScrewChannelHoleSpecified(implantConfig) && !IsTiBase(implantConfig))
        {
            AddIssueToResult(result, implantConfig, translationService[ClosedSupportSpecifiedWithNonTiBaseLibraryKey]);
            return result;
        }

        // Without a closed support there is no dynamic angulation to check, so the basic checks
        // above are all that apply.
        if (!IsConnectionGeometryWithoutScrewChannelHoleSpecified(implantConfig))
        {
            return result;
        }

        ValidateScrewChannelParametersForTiBasesWithDynamicAngulation(implantConfig, defectParameters, scene, result);

        return result;
    }

    /// <summary>
    /// Relies only on ImplantConfig.IsValid; the message embeds the config's string form.
    /// </summary>
    private static void ThrowIfInvalid(ImplantConfig implantConfig)
    {
        if (implantConfig.IsValid)
        {
            return;
        }

        throw new ArgumentException($"{implantConfig} is not valid", nameof(implantConfig));
    }

    /// <summary>
    /// Collects the names in a fixed order: min angle, max angle, axis, closed support, then the
    /// dynamic angulation names. The names double as translation key prefixes for ToDisplayName, so
    /// they must match the resource keys. An empty list means no screw channel setting is present.
    /// </summary>
    private static IReadOnlyCollection<string> GetSpecifiedScrewChannelParameterNames(ImplantConfig implantConfig)
    {
        List<string> specifiedParameterNames = new List<string>();
        if (IsUserDefinedAngleLowerBoundSpecified(implantConfig))
        {
            specifiedParameterNames.Add("AxisScrewChannelMinUserAngle");
        }

        if (IsUserDefinedAngleUpperBoundSpecified(implantConfig))
        {
            specifiedParameterNames.Add("AxisScrewChannelMaxUserAngle");
        }

        if (IsScrewChannelAxisSpecified(implantConfig))
        {
            specifiedParameterNames.Add("AxisScrewChannel");
        }

        if (IsConnectionGeometryWithoutScrewChannelHoleSpecified(implantConfig))
        {
            specifiedParameterNames.Add("ClosedSupportFilename");
        }

        specifiedParameterNames.AddRange(GetSpecifiedScrewChannelParameterNamesForDynamicAngulation(implantConfig));

        return specifiedParameterNames;
    }

    /// <summary>
    /// Returns the defect flags that later stages use to skip dependent checks. Only the
    /// angle-range problems and the out-of-bounds axis add issues here; invalid direction vectors
    /// only set flags.
    /// </summary>
    private DefectParameters ValidateBasicScrewChannelParameters(ImplantConfig implantConfig, ValidateResult result)
    {
        DefectParameters defectParameters = DefectParameters.None;

        // A bad lower or upper bound yields one shared issue, even if both are bad.
        if (IsUserDefinedAngleLowerBoundSpecifiedAndNaNOrInfiniteOrStrictlyNegative(implantConfig) ||
            IsUserDefinedAngleUpperBoundSpecifiedAndNaNOrInfiniteOrStrictlyNegative(implantConfig))
        {
            AddIssueToResult(result, implantConfig, translationService[UserDefinedAngleRangeNaNOrInfiniteOrStrictlyNegativeKey]);
            defectParameters |= DefectParameters.UserDefinedAngleRange;
        }

        // The span check is skipped when a bound is already defective, because subtracting a NaN
        // or infinite value would give a misleading quality.
        AngleRangeQuality angleQuality = AngleRangeQuality.Good;
        if (!defectParameters.HasFlag(DefectParameters.UserDefinedAngleRange))
        {
            angleQuality = EvaluateAngleRangeQuality(implantConfig);
        }

        // MaxLessThanMin and spans under 1 degree are errors; spans from 1 up to 5 degrees are
        // warnings. Every non-Good quality marks the range defective, warning included.
        if (angleQuality != AngleRangeQuality.Good)
        {
            AddIssueToResult(result, implantConfig, GetTranslationKeyForAngleQualityRange(angleQuality), GetSeverityForAngleQualityRange(angleQuality));
            defectParameters |= DefectParameters.UserDefinedAngleRange;
        }

        // The axis is only checked when present; a missing axis is handled later as a missing
        // dynamic angulation parameter.
        if (IsScrewChannelAxisSpecified(implantConfig) &&
            vec3ValidationService.ValidateAsDirection(GetScrewChannelAxis(implantConfig)) != Vec3ValidationResult.ValidVec3)
        {
            defectParameters |= DefectParameters.ScrewChannelAxis;
        }

        // The occlusal axis is always checked, as it is not optional here.
        if (vec3ValidationService.ValidateAsDirection(GetOcclusalAxis(implantConfig)) != Vec3ValidationResult.ValidVec3)
        {
            defectParameters |= DefectParameters.OcclusalAxis;
        }

        // Only compared when the range and both axes are sound. For example, bounds 10 to 20 with
        // an axis at 25 degrees from the occlusal axis give an error and flag the axis as
        // defective.
        if ((defectParameters & BasicScrewChannelParameters) == DefectParameters.None && IsAngleBetweenScrewChannelAndOcclusalAxesOutOfUserDefinedAngleBounds(implantConfig))
        {
            AddIssueToResult(result, implantConfig, translationService[ScrewChannelAxisOutOfRangeKey]);
            defectParameters |= DefectParameters.ScrewChannelAxis;
        }

        // An axis without an upper bound is only a warning at this stage; for a closed support it
        // later becomes a missing parameter error.
        if (IsScrewChannelAxisSpecified(implantConfig) && !IsUserDefinedAngleUpperBoundSpecified(implantConfig))
        {
            AddIssueToResult(result, implantConfig, translationService[ScrewChannelAxisSpecifiedWithoutUserDefinedScrewChannelAngleUpperBoundKey], ValidateResult.Severity.Warning);
        }

        return defectParameters;
    }

    /// <summary>
    /// Runs only for TiBase entries with a closed support file. problematicParametersFound gathers
    /// every defect from this stage and the basic stage; it decides whether the costly support
    /// generation trial is attempted.
    /// </summary>
    private void ValidateScrewChannelParametersForTiBasesWithDynamicAngulation(ImplantConfig implantConfig, DefectParameters defectParameters, IScene scene, ValidateResult result)
    {
        // Any defect from the basic checks already rules out the generation trial.
        bool problematicParametersFound = (defectParameters & BasicScrewChannelParameters) != DefectParameters.None;

        // Null when there is no scene or when loading the closed support file throws.
        ToothPart connectionGeometryWithoutScrewChannelHoleToothPart = GetConnectionGeometryWithoutScrewChannelHoleToothPart(implantConfig, scene);
        // The orientation check needs a valid occlusal axis, because the loaded tooth part is
        // given that axis before its mesh is closed.
        if (!defectParameters.HasFlag(DefectParameters.OcclusalAxis) &&
            connectionGeometryWithoutScrewChannelHoleToothPart != null &&
            !PointConnectionGeometryWithoutScrewChannelHoleNormalsInDirectionIndicatedBySupportOrientation(implantConfig, connectionGeometryWithoutScrewChannelHoleToothPart))
        {
            AddIssueToResult(result, implantConfig, translationService[ClosedSupportAndSupportOrientationInconsistentKey]);
            problematicParametersFound = true;
        }

        // Alignment is only tested with two valid direction vectors; parallel or opposite axes
        // leave no plane in which to angulate the channel.
        if (!defectParameters.HasFlag(DefectParameters.ScrewChannelAxis) &&
            !defectParameters.HasFlag(DefectParameters.OcclusalAxis) &&
            IsScrewChannelAxisSpecified(implantConfig) &&
            AreScrewChannelAndOcclusalAxesAligned(implantConfig))
        {
            AddIssueToResult(result, implantConfig, translationService[ScrewChannelAndOcclusalAxesAlignedKey]);
            problematicParametersFound = true;
        }

        if (IsScrewChannelDiameterSpecified(implantConfig) && IsScrewChannelDiameterNotANumberOrInfiniteOrNegative(implantConfig))
        {
            AddIssueToResult(result, implantConfig, translationService[ScrewChannelDiameterNotNumberOrInfiniteOrNegativeKey]);
            problematicParametersFound = true;
        }

        // A bend point height may be zero or negative; only NaN and infinity are rejected.
        if (IsBendPointHeightSpecified(implantConfig) && IsNaNOrInfinite(GetBendPointHeight(implantConfig)))
        {
            AddIssueToResult(result, implantConfig, translationService[ScrewChannelBendPointHeightNotNumberOrInfiniteKey]);
            problematicParametersFound = true;
        }

        if (IsBendPointRadialPositionSpecified(implantConfig) && IsNaNOrInfinite(GetBendPointRadialPosition(implantConfig)))
        {
            AddIssueToResult(result, implantConfig, translationService[ScrewChannelBendPointRadialPositionNotNumberOrInfiniteKey]);
            problematicParametersFound = true;
        }

        // Axis, upper angle bound, diameter and bend point height are required for dynamic
        // angulation; when any are absent, the missing names are reported together and the
        // generation trial is skipped.
        IReadOnlyCollection<string> missingDynamicAngulationParameterKeys = GetMissingScrewChannelParameterNamesForDynamicAngulation(implantConfig);
        if (missingDynamicAngulationParameterKeys.Count > 0)
        {
            string errorMessage = GenerateErrorMessage(MissingParameterForMinimalDynamicAngulationKey,
                                                       missingDynamicAngulationParameterKeys.Select(ToDisplayName));
            AddIssueToResult(result, implantConfig, errorMessage);
            return;
        }

        // Defaults to empty so that the report below stays silent when the trial does not run.
        IReadOnlyCollection<double> anglesForWhichConnectionGeometryCannotBeGenerated = Array.Empty<double>();
        // The trial needs the scene and the loaded mesh, no earlier defect, and no separate
        // support file, since a given support file is used instead of a generated one.
        if (scene != null &&
            connectionGeometryWithoutScrewChannelHoleToothPart != null &&
            !problematicParametersFound &&
            missingDynamicAngulationParameterKeys.Count == 0 &&
            !IsConnectionGeometrySpecified(implantConfig))
        {
            anglesForWhichConnectionGeometryCannotBeGenerated = GetAnglesForWhichConnectionGeometryCannotBeGenerated(implantConfig, connectionGeometryWithoutScrewChannelHoleToothPart);
        }

        // Lists each failing bound angle, e.g. both bounds when neither can be generated.
        if (anglesForWhichConnectionGeometryCannotBeGenerated.Count > 0)
        {
            string errorMessage = GenerateErrorMessage(SupportCannotBeGeneratedAtAngleLimitKey, anglesForWhichConnectionGeometryCannotBeGenerated.Select(ToDisplayAngle));
            AddIssueToResult(result, implantConfig, errorMessage);
        }
    }

    private static bool IsNaNOrInfinite(double value)
    {
        return double.IsNaN(value) || double.IsInfinity(value);
    }

    /// <summary>
    /// Zero passes this test, so a bound of exactly 0 degrees is accepted.
    /// </summary>
    private static bool IsNaNOrInfiniteOrStrictlyNegative(double value)
    {
        return IsNaNOrInfinite(value) || value < 0.0;
    }

    private static bool IsUserDefinedAngleLowerBoundSpecifiedAndNaNOrInfiniteOrStrictlyNegative(ImplantConfig implantConfig)
    {
        return IsUserDefinedAngleLowerBoundSpecified(implantConfig) && IsNaNOrInfiniteOrStrictlyNegative(GetUserDefinedAngleLowerBound(implantConfig));
    }

    private static bool IsUserDefinedAngleUpperBoundSpecifiedAndNaNOrInfiniteOrStrictlyNegative(ImplantConfig implantConfig)
    {
        return IsUserDefinedAngleUpperBoundSpecified(implantConfig) && IsNaNOrInfiniteOrStrictlyNegative(GetUserDefinedAngleUpperBound(implantConfig));
    }

    /// <summary>
    /// Spans are in degrees and only assessed when both bounds exist. Examples: 10 to 8 gives
    /// MaxLessThanMin; 10 to 10.5 gives MaxMinWithin1Degree; 10 to 13 gives MaxMinWithin5Degrees;
    /// 10 to 15 is Good, since exactly 5 is not below 5, and likewise a span of exactly 1 falls in
    /// the 5-degree band.
    /// </summary>
    private static AngleRangeQuality EvaluateAngleRangeQuality(ImplantConfig implantConfig)
    {
        if (!IsUserDefinedAngleLowerBoundSpecified(implantConfig) || !IsUserDefinedAngleUpperBoundSpecified(implantConfig))
        {
            return AngleRangeQuality.Good;
        }

        double angleDifference = GetUserDefinedAngleUpperBound(implantConfig) - GetUserDefinedAngleLowerBound(implantConfig);
        if (angleDifference < 0)
        {
            return AngleRangeQuality.MaxLessThanMin;
        }

        if (angleDifference < 1)
        {
            return AngleRangeQuality.MaxMinWithin1Degree;
        }

        if (angleDifference < 5)
        {
            return AngleRangeQuality.MaxMinWithin5Degrees;
        }

        return AngleRangeQuality.Good;
    }

    /// <summary>
    /// Returns the translated message for the quality, not the key; Good is not a valid input and
    /// throws.
    /// </summary>
    private string GetTranslationKeyForAngleQualityRange(AngleRangeQuality quality)
    {
        return quality switch
        {
            AngleRangeQuality.MaxLessThanMin => translationService[MinGreaterThanMaxUserAngleKey],
            AngleRangeQuality.MaxMinWithin5Degrees => translationService[UserDefinedScrewChannelAngleRangeSmallerThan5DegreesKey],
            AngleRangeQuality.MaxMinWithin1Degree => translationService[UserDefinedScrewChannelAngleRangeSmallerThan1DegreeKey],
            _ => throw new InvalidOperationException("An unknow user defined screw channel angle quality or good quality was passed as an error")
        };
    }

    /// <summary>
    /// Must stay paired with the message mapping above; Good throws here too.
    /// </summary>
    private ValidateResult.Severity GetSeverityForAngleQualityRange(AngleRangeQuality quality)
    {
        return quality switch
        {
            AngleRangeQuality.MaxLessThanMin => ValidateResult.Severity.Error,
            AngleRangeQuality.MaxMinWithin5Degrees => ValidateResult.Severity.Warning,
            AngleRangeQuality.MaxMinWithin1Degree => ValidateResult.Severity.Error,
            _ => throw new InvalidOperationException("An unknow user defined screw channel angle quality or good quality was passed as an error")
        };
    }

    /// <summary>
    /// The angle is the inner angle in degrees between the screw channel axis and the occlusal
    /// axis, compared against whichever bounds are set; a missing bound never counts as exceeded.
    /// </summary>
    private static bool IsAngleBetweenScrewChannelAndOcclusalAxesOutOfUserDefinedAngleBounds(ImplantConfig implantConfig)
    {
        if (!IsScrewChannelAxisSpecified(implantConfig))
        {
            return false;
        }

        double angle = GetScrewChannelAxis(implantConfig).CalculateInnerAngleInDegree(implantConfig.SelectedAxisOcclusal);
        return IsAngleLessThanUserMinAngleLimit(angle, implantConfig) || IsAngleGreaterThanUserMaxAngleLimit(angle, implantConfig);
    }

    /// <summary>
    /// True only when the lower bound exceeds the angle by more than AngleTolerance.
    /// </summary>
    private static bool IsAngleLessThanUserMinAngleLimit(double angle, ImplantConfig implantConfig)
    {
        return IsUserDefinedAngleLowerBoundSpecified(implantConfig) && GetUserDefinedAngleLowerBound(implantConfig) > angle + AngleTolerance;
    }

    /// <summary>
    /// True only when the angle exceeds the upper bound by more than AngleTolerance.
    /// </summary>
    private static bool IsAngleGreaterThanUserMaxAngleLimit(double angle, ImplantConfig implantConfig)
    {
        return IsUserDefinedAngleUpperBoundSpecified(implantConfig) && GetUserDefinedAngleUpperBound(implantConfig) < angle - AngleTolerance;
    }

    /// <summary>
    /// Reports only the parameters that are present; order is diameter, bend point height, bend
    /// point radial position.
    /// </summary>
    private static IReadOnlyCollection<string> GetSpecifiedScrewChannelParameterNamesForDynamicAngulation(ImplantConfig implantConfig)
    {
        List<string> specifiedParameterNames = new List<string>();
        if (IsScrewChannelDiameterSpecified(implantConfig))
        {
            specifiedParameterNames.Add("AngulatedScrewChannelDiameter");
        }

        if (IsBendPointHeightSpecified(implantConfig))
        {
            specifiedParameterNames.Add("AngulatedScrewChannelBendPointHeight");
        }

        if (IsBendPointRadialPositionSpecified(implantConfig))
        {
            specifiedParameterNames.Add("AngulatedScrewChannelBendPointRadialPosition");
        }

        return specifiedParameterNames;
    }

    /// <summary>
    /// TiBase here means the selected entry has an interface.
    /// </summary>
    private static bool IsTiBase(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedIsWithInterface;
    }

    /// <summary>
    /// A cross product near zero means the axes are parallel or opposite; the test uses
    /// single-precision tolerance, so nearly aligned axes also count.
    /// </summary>
    private static bool AreScrewChannelAndOcclusalAxesAligned(ImplantConfig implantConfig)
    {
        Vec3 crossVec = GetScrewChannelAxis(implantConfig).Cross(GetOcclusalAxis(implantConfig));
        return crossVec.isAlmostZero_SinglePrecision();
    }

    /// <summary>
    /// Unlike the angle bounds, a diameter of exactly zero is rejected.
    /// </summary>
    private static bool IsScrewChannelDiameterNotANumberOrInfiniteOrNegative(ImplantConfig implantConfig)
    {
        double screwChannelDiameter = GetScrewChannelDiameter(implantConfig);
        return IsNaNOrInfinite(screwChannelDiameter) || screwChannelDiameter <= 0;
    }

    /// <summary>
    /// The radial position and the lower angle bound are optional; a missing lower bound is taken
    /// as 0 when generating.
    /// </summary>
    private static IReadOnlyCollection<string> GetMissingScrewChannelParameterNamesForDynamicAngulation(ImplantConfig implantConfig)
    {
        List<string> missingParameterNames = new List<string>();

        if (!IsScrewChannelAxisSpecified(implantConfig))
        {
            missingParameterNames.Add("AxisScrewChannel");
        }

        if (!IsUserDefinedAngleUpperBoundSpecified(implantConfig))
        {
            missingParameterNames.Add("AxisScrewChannelMaxUserAngle");
        }

        if (!IsScrewChannelDiameterSpecified(implantConfig))
        {
            missingParameterNames.Add("AngulatedScrewChannelDiameter");
        }

        if (!IsBendPointHeightSpecified(implantConfig))
        {
            missingParameterNames.Add("AngulatedScrewChannelBendPointHeight");
        }

        return missingParameterNames;
    }

    /// <summary>
    /// The closed support file name is resolved against the selected library entry's directory and
    /// loaded as a tooth part into the scene. The occlusal axis is set before the transformation is
    /// reset so that later mesh operations use it. Any exception during loading yields null, which
    /// silently disables the orientation and generation checks.
    /// </summary>
    private ToothPart GetConnectionGeometryWithoutScrewChannelHoleToothPart(ImplantConfig implantConfig, IScene scene)
    {
        if (scene == null)
        {
            return null;
        }

        try
        {
            IFileInfoModel supportFile = fileSystemService.ToFile(implantConfig.SelectedLibraryEntry.FullDirectoryName, GetConnectionGeometryWithoutScrewChannelHole(implantConfig));
            ToothPart connectionGeometry = toothPartFactoryService.CreateToothPart(ToothPartType.AbutmentSupportWithoutScrewChannelHole, scene, supportFile.AbsolutePath);
            connectionGeometry.AxisOcclusal = implantConfig.SelectedAxisOcclusal;
            libraryMeshService.InitOrResetTransformationAppliedToLibraryPartSinceLoaded(connectionGeometry);

            return connectionGeometry;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Compares whether the closed mesh's faces are flipped with whether the support orientation
    /// says they should be. An ArgumentException from closing or checking is treated as consistent,
    /// so no orientation issue is raised; other exceptions propagate to the caller.
    /// </summary>
    private bool PointConnectionGeometryWithoutScrewChannelHoleNormalsInDirectionIndicatedBySupportOrientation(ImplantConfig implantConfig, ToothPart connectionGeometryWithoutScrewChannelHoleToothPart)
    {
        try
        {
            ViewerObject closedConnectionGeometryWithoutScrewChannelHole = libraryMeshService.CloseConnectionGeometryWithoutScrewChannelHole(connectionGeometryWithoutScrewChannelHoleToothPart);
            bool isClosedConnectionGeometryWithoutScrewChannelHoleInsideOut = IsClosedConnectionGeometryWithoutScrewChannelHoleInsideOut(closedConnectionGeometryWithoutScrewChannelHole);
            bool shouldClosedConnectionGeometryWithoutScrewChannelHoleBeInsideOut = ShouldClosedConnectionGeometryWithoutScrewChannelHoleBeInsideOut(implantConfig);
            return isClosedConnectionGeometryWithoutScrewChannelHoleInsideOut == shouldClosedConnectionGeometryWithoutScrewChannelHoleBeInsideOut;
        }
        catch (ArgumentException)
        {
            return true;
        }
    }

    /// <summary>
    /// Asks the mesh validity check for the flipped-mesh flag only and tests whether that bit came
    /// back set.
    /// </summary>
    private static bool IsClosedConnectionGeometryWithoutScrewChannelHoleInsideOut(ViewerObject closedConnectionGeometryWithoutScrewChannelHole)
    {
        int outputErrorFlags = 0;
        MeshErrorFlags meshErrorFlags = MeshErrorFlags.FLIPPED_MESH;
        MeshFactoryDotNet.check_validity(closedConnectionGeometryWithoutScrewChannelHole,
                                         ref outputErrorFlags,
                                         (int)meshErrorFlags);

        return outputErrorFlags.Cast<MeshErrorFlags>().HasFlag(meshErrorFlags);
    }

    private static bool ShouldClosedConnectionGeometryWithoutScrewChannelHoleBeInsideOut(ImplantConfig implantConfig)
    {
        // The subtype's orientation is used only when the entry's is 0 and the subtype's is
        // non-zero. For example, entry 0 with subtype -1 gives -1, so an inside-out mesh is
        // expected; entry 1 with subtype -1 gives 1.
        int supportOrientation = implantConfig.SelectedLibraryEntry.SupportOrientation == 0 && (implantConfig.SelectedSubtype?.SupportOrientation ?? 0) != 0 ? implantConfig.SelectedSubtype.SupportOrientation : implantConfig.SelectedLibraryEntry.SupportOrientation;
        return supportOrientation < 0;
    }

    /// <summary>
    /// Tests the lower bound (or 0 if absent) and the upper bound. If no generation data can be
    /// extracted, both angles are reported as failing without trying them. The upper bound value
    /// exists here because missing parameters return earlier.
    /// </summary>
    private IReadOnlyCollection<double> GetAnglesForWhichConnectionGeometryCannotBeGenerated(ImplantConfig implantConfig, ToothPart connectionGeometryWithoutScrewChannelHoleToothPart)
    {
        TiBaseLibraryPartGenerationData generationData = tiBaseLibraryPartGenerationService.ExtractGenerationData(implantConfig);
        double lowerAngleBound = IsUserDefinedAngleLowerBoundSpecified(implantConfig) ? GetUserDefinedAngleLowerBound(implantConfig) : 0;
        double[] screwChannelDirectionAngles = new[] { lowerAngleBound, GetUserDefinedAngleUpperBound(implantConfig) };
        if (generationData == null)
        {
            return screwChannelDirectionAngles;
        }

        return screwChannelDirectionAngles.Where(angle => !CanConnectionGeometryBeGenerated(connectionGeometryWithoutScrewChannelHoleToothPart, angle, generationData)).ToArray();
    }

    /// <summary>
    /// Rotates the occlusal axis by the angle in degrees about the axis perpendicular to both
    /// alignment axes, tilting it toward the second axis. A near-zero angle returns the occlusal
    /// axis unchanged.
    /// </summary>
    private static Vec3 ComputeScrewChannelDirection(Vec3 occlusalAxis, Vec3 secondAlignmentAxis, double angle)
    {
        if (angle.IsAlmostZero())
        {
            return occlusalAxis;
        }

        Vec3 rotationAxis = occlusalAxis.Cross(secondAlignmentAxis);
        return Matrix4.Rotation(rotationAxis, Conversions.DegToRad(angle)).MultDirMatrix(occlusalAxis);
    }

    /// <summary>
    /// Success means the generation call returned without a RetValDotNetException; its result is
    /// discarded, and any other exception type propagates.
    /// </summary>
    private bool CanConnectionGeometryBeGenerated(ToothPart connectionGeometryWithoutScrewChannelHoleToothPart, double angle, TiBaseLibraryPartGenerationData generationData)
    {
        Vec3 screwChannelDirection = ComputeScrewChannelDirection(generationData.OcclusalAxisInLibraryCoordinates, generationData.SecondAngulationAxisInLibraryCoordinates, angle);
        try
        {
            tiBaseLibraryPartGenerationService.GenerateAbutmentSupportWithScrewChannelHole(connectionGeometryWithoutScrewChannelHoleToothPart, screwChannelDirection, generationData);
            return true;
        }
        catch (RetValDotNetException)
        {
            return false;
        }
    }

    /// <summary>
    /// Errors are the default severity; every issue uses Specific verbosity.
    /// </summary>
    private static void AddIssueToResult(ValidateResult result, ImplantConfig implantConfig, string errorMessage, ValidateResult.Severity severity = ValidateResult.Severity.Error)
    {
        result.Issues.Add(new ValidateResult.Issue(implantConfig, errorMessage, severity, ValidateResult.VerbosityLevel.Specific, false));
    }

    /// <summary>
    /// Fills the translated template with the parameter names joined by ", ", e.g. two names give
    /// "A, B".
    /// </summary>
    private string GenerateErrorMessage(string errorMessageKey, IEnumerable<string> concernedParameters)
    {
        return translationService.StringFormat(errorMessageKey, string.Join(@", ", concernedParameters));
    }

    private string ToDisplayName(string parameterName)
    {
        return translationService[parameterName + ".DisplayName"];
    }

    /// <summary>
    /// Rounds to one decimal and appends a degree sign for the angle list in messages.
    /// </summary>
    private string ToDisplayAngle(double angleInDegree)
    {
        return angleInDegree.ToStringRoundDecimals(1) + "°";
    }

    /// <summary>
    /// Any library type other than CADProsthetic counts here, including types not otherwise named
    /// in this class.
    /// </summary>
    private static bool IsNotCADProsthetic(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedLibraryEntry.LibraryType != ImplantLibraryType.CADProsthetic;
    }

    private static bool IsUserDefinedAngleLowerBoundSpecified(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAxisScrewChannelMinUserAngle != null;
    }

    private static bool IsUserDefinedAngleUpperBoundSpecified(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAxisScrewChannelMaxUserAngle != null;
    }

    private static bool IsScrewChannelAxisSpecified(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAxisScrewChannel != null;
    }

    /// <summary>
    /// A file name of only whitespace counts as not specified.
    /// </summary>
    private static bool IsConnectionGeometrySpecified(ImplantConfig implantConfig)
    {
        return !string.IsNullOrWhiteSpace(implantConfig.SelectedSupportFilename);
    }

    private static bool IsConnectionGeometryWithoutScrewChannelHoleSpecified(ImplantConfig implantConfig)
    {
        return !string.IsNullOrWhiteSpace(implantConfig.SelectedClosedSupportFilename);
    }

    private static bool IsScrewChannelDiameterSpecified(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAngulatedScrewChannelDiameter != null;
    }

    private static bool IsBendPointHeightSpecified(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAngulatedScrewChannelBendPointHeight != null;
    }

    private static bool IsBendPointRadialPositionSpecified(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAngulatedScrewChannelBendPointRadialPosition != null;
    }

    /// <summary>
    /// The getters below read .Value and throw if the setting is absent, so callers check the
    /// matching Specified method first.
    /// </summary>
    private static double GetUserDefinedAngleLowerBound(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAxisScrewChannelMinUserAngle.Value;
    }

    private static double GetUserDefinedAngleUpperBound(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAxisScrewChannelMaxUserAngle.Value;
    }

    private static Vec3 GetScrewChannelAxis(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAxisScrewChannel.Value;
    }

    private static Vec3 GetOcclusalAxis(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAxisOcclusal;
    }

    private static string GetConnectionGeometryWithoutScrewChannelHole(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedClosedSupportFilename;
    }

    private static double GetScrewChannelDiameter(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAngulatedScrewChannelDiameter.Value;
    }

    private static double GetBendPointHeight(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAngulatedScrewChannelBendPointHeight.Value;
    }

    private static double GetBendPointRadialPosition(ImplantConfig implantConfig)
    {
        return implantConfig.SelectedAngulatedScrewChannelBendPointRadialPosition.Value;
    }

    /// <summary>
    /// Good must stay a valid input only for the checks, never for the message and severity
    /// mappings, which throw on it.
    /// </summary>
    private enum AngleRangeQuality
    {
        Good,
        MaxLessThanMin,
        MaxMinWithin5Degrees,
        MaxMinWithin1Degree
    }

    /// <summary>
    /// Flags combine, so one config can carry several defects at once, e.g. OcclusalAxis |
    /// UserDefinedAngleRange has the value 5.
    /// </summary>
    [Flags]
    private enum DefectParameters
    {
        None = 0,
        OcclusalAxis = 1,
        ScrewChannelAxis = 2,
        UserDefinedAngleRange = 4,
    }
}
