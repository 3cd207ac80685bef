// Missing class of this assembly: the program's settings in their plainest form, one property per setting,
// read from and written to the XML settings file through ApplicationSettingsProviderBase (LoadOrUpdateApplicationSettings / Save).
// A setting without a default from its callers starts at its type's default; directories left unset follow AppDir and are not written.
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor;

[Serializable]
[XmlRoot("ApplicationSettingsProviderCAD")]
public partial class ApplicationSettingsProviderCAD : ApplicationSettingsProviderBase
{
    // A slider position stored as a setting.
    [Serializable]
    public struct SliderState
    {
        /// <summary>
        /// This is a struct, so the setting that uses it can be nullable and each read hands out a
        /// copy. A SliderState made with default or new() has Value 0, which is why that setting
        /// initialises it to 1.
        /// </summary>
        public double Value { get; set; }
    }

    // Customer ID of the running program: the settings' own ID when set, else the engine's.
    public static int CustomerID => Config.ApplicationSettings?.ApplicationSettingCustomerID ?? ConfigBase.DentalBaseDotNetInfo.CustomerID;

    // Build number of the running program (its build day).
    [XmlIgnore]
    public int EngineBuild => BuildInfo.BuildNumberDay;

    /// <summary>
    /// Joins the two with one space. A null VendorProductName counts as empty, so the result is the
    /// space and the build number alone, e.g. " 123".
    /// </summary>
    [XmlIgnore]
    public string VendorProductNameAndEngineBuild => VendorProductName + " " + EngineBuild;

    // Identifies the installation: MD5 (lower-case hex) of the lower-case AppDir.
    [XmlIgnore]
    public string AppDirHashMD5
    {
        // Recomputed on every read, so it follows any change to AppDir; XmlIgnore keeps this
        // derived value out of the settings file.
        get
        {
            // A fresh MD5 object is created per read and disposed by the using declaration when
            // the getter returns.
            using var md5 = MD5.Create();
            // Lower-cases with the invariant culture before hashing, so C:\App and c:\app give the
            // same ID. A null AppDir is hashed as an empty string instead of throwing. The 16 hash
            // bytes become 32 lower-case hex characters, two per byte via x2.
            return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes((AppDir ?? "").ToLowerInvariant())).Select(b => b.ToString("x2")));
        }
    }

    /// <summary>
    /// null means no library root was set. The getter then derives one, and ShouldSerializeLibDir
    /// keeps that derived value out of the file.
    /// </summary>
    private string _libDir;

    // Library root (no trailing separator), default "library" in AppDir.
    public string LibDir
    {
        // Path.Combine throws on a null argument, so reading LibDir while it is unset needs AppDir
        // to be set. Example: AppDir C:\App gives C:\App\library.
        get => _libDir ?? Path.Combine(AppDir, "library");
        // Trailing slashes and backslashes are stripped on the way in, so C:\lib\ is stored as
        // C:\lib and later joins and prefix checks see one form. Setting null restores the AppDir
        // default. A value made only of separators becomes an empty string, which counts as set
        // and is written.
        set => _libDir = value?.TrimEnd('\\', '/');
    }

    /// <summary>
    /// XmlSerializer calls a public bool method named ShouldSerialize plus the property name before
    /// writing that element. Returning false for an unset value keeps the derived path out of the
    /// file, so a saved file does not pin the library to the AppDir it had at save time. Renaming
    /// LibDir needs this method renamed with it.
    /// </summary>
    public bool ShouldSerializeLibDir() => _libDir != null;

    /// <summary>
    /// null means unset. UserSettingsStorageDir and FileCacheDirectory both derive their defaults
    /// from the directory that results.
    /// </summary>
    private string _userSettingsDirectory;

    // Directory of the user's settings files, default the product's folder in the user's application data.
    public string UserSettingsDirectory
    {
        // A null or empty VendorProductName falls back to a fixed folder name. Example:
        // VendorProductName Lab gives the current user's ApplicationData folder, as returned by
        // Environment.GetFolderPath, plus \Lab.
        get => _userSettingsDirectory ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), string.IsNullOrEmpty(VendorProductName) ? "DentalCAD" : VendorProductName);
        // Stored as given, without the separator trimming that LibDir applies; null returns to the
        // default.
        set => _userSettingsDirectory = value;
    }

    /// <summary>
    /// Same ShouldSerialize pattern as LibDir: only an explicitly set directory is written to the
    /// file.
    /// </summary>
    public bool ShouldSerializeUserSettingsDirectory() => _userSettingsDirectory != null;

    /// <summary>
    /// null means unset. Unlike LibDir, the default here hangs off UserSettingsDirectory, not
    /// AppDir.
    /// </summary>
    private string _userSettingsStorageDir;

    // Directory for data the program stores per user (library previews, favourites), default "storage" in UserSettingsDirectory.
    public string UserSettingsStorageDir
    {
        // Derived through UserSettingsDirectory, so overriding only that directory moves storage
        // with it. Example: UserSettingsDirectory D:\U gives D:\U\storage.
        get => _userSettingsStorageDir ?? Path.Combine(UserSettingsDirectory, "storage");
        // No trimming is done; null returns to the derived default.
        set => _userSettingsStorageDir = value;
    }

    /// <summary>
    /// Written only when explicitly set, so after a reload the derived default keeps following
    /// UserSettingsDirectory.
    /// </summary>
    public bool ShouldSerializeUserSettingsStorageDir() => _userSettingsStorageDir != null;

    /// <summary>
    /// null means unset; the cache then sits beside storage under UserSettingsDirectory.
    /// </summary>
    private string _fileCacheDirectory;

    // Directory of cache files, default "cache" in UserSettingsDirectory.
    public string FileCacheDirectory
    {
        // Example: UserSettingsDirectory D:\U gives D:\U\cache. A cache directory set explicitly
        // is not affected by later changes to UserSettingsDirectory.
        get => _fileCacheDirectory ?? Path.Combine(UserSettingsDirectory, "cache");
        set => _fileCacheDirectory = value;
    }

    /// <summary>
    /// Written only when explicitly set, the same pattern as LibDir.
    /// </summary>
    public bool ShouldSerializeFileCacheDirectory() => _fileCacheDirectory != null;

    /// <summary>
    /// null means unset; the default is then built from ConfigDir of the base class.
    /// </summary>
    private string _renderEffectsDir;

    // Directory of render effect files; callers append file names directly, so it ends with a separator. Default "rendereffects" in ConfigDir.
    public string RenderEffectsDir
    {
        // Only the derived default gets the trailing separator. An explicitly set value is
        // returned exactly as stored, so it must end with a separator itself for callers that
        // append file names. Example: ConfigDir C:\App\config gives C:\App\config\rendereffects\
        // on Windows.
        get => _renderEffectsDir ?? Path.Combine(ConfigDir, "rendereffects") + Path.DirectorySeparatorChar;
        // Not normalised: no separator is added or trimmed here.
        set => _renderEffectsDir = value;
    }

    /// <summary>
    /// Written only when explicitly set.
    /// </summary>
    public bool ShouldSerializeRenderEffectsDir() => _renderEffectsDir != null;

    // Text size slider position for new markup objects; the font size is multiplied by it (1 keeps it).
    public SliderState? DentalMarkupObjectDefaultTextSizeInitialSliderState { get; set; } = new SliderState { Value = 1.0 };

    // Viewer background as HTML colours (e.g. "#404040"); with the bottom colour set as well the background is a gradient.
    public string ViewerBackgroundColorTop { get; set; }

    /// <summary>
    /// Has an effect only together with ViewerBackgroundColorTop. When it is missing or
    /// unparseable, the top colour is used for both ends.
    /// </summary>
    public string ViewerBackgroundColorBottom { get; set; }

    // null when no background colour is set.
    public Tuple<System.Windows.Media.Color, System.Windows.Media.Color> GetViewerDefaultBackgroundColor()
    {
        // The top colour decides whether there is a background at all. When it is blank or cannot
        // be parsed, the result is null even if the bottom colour is valid.
        var top = ParseColor(ViewerBackgroundColorTop);
        if (top == null)
            return null;
        // A missing or invalid bottom colour repeats the top colour, so equal items mean a solid
        // background. Example: top #404040 with a blank bottom gives (#404040, #404040); top
        // #404040 with bottom #000000 gives a gradient pair.
        return Tuple.Create(top.Value, ParseColor(ViewerBackgroundColorBottom) ?? top.Value);
    }

    /// <summary>
    /// Uses WPF's System.Windows.Media types, so calling this or GetViewerDefaultBackgroundColor
    /// needs WPF's assemblies, the situation HostStart.NeedsWpf detects.
    /// </summary>
    private static System.Windows.Media.Color? ParseColor(string text)
    {
        // Null, empty or whitespace-only text is reported as no colour without calling the
        // converter.
        if (string.IsNullOrWhiteSpace(text))
            return null;
        try
        {
            // Surrounding spaces are trimmed first, so " #404040 " parses. ConvertFromString
            // returns object, hence the cast to Color.
            return (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(text.Trim());
        }
        catch (FormatException)
        {
            // Only FormatException turns into null; any other exception from the converter reaches
            // the caller.
            return null;
        }
    }

    // Regular expression (case-insensitive) naming the materials that are 3D printed.
    public string Material3DPrintRegex { get; set; }

    // null when no 3D print pattern is set; otherwise whether the material matches it.
    public bool? IsMaterial3DPrintRegexMatch(string material)
    {
        // No pattern gives null, so callers can tell no 3D print rule configured apart from a rule
        // that is configured but does not match the material.
        if (string.IsNullOrWhiteSpace(Material3DPrintRegex))
            return null;
        // When a pattern exists, a null material gives false, not null. The pattern is unanchored
        // and case-insensitive, so the pattern resin matches the material Print Resin A. An
        // invalid pattern makes Regex.IsMatch throw ArgumentException.
        return material != null && Regex.IsMatch(material, Material3DPrintRegex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    // File extensions (without dot) of mesh formats that keep vertex colours.
    public List<string> SaveExtensionsForColorMesh { get; set; } = new();

    /// <summary>
    /// True when the extension is listed in SaveExtensionsForColorMesh or equals
    /// DefaultSaveExtensionForColoredProductionData, compared without dots, surrounding spaces or
    /// case.
    /// </summary>
    public bool SaveExtensionsForColorMeshWouldWork(string fileExtension)
    {
        // Null or blank input gives false.
        if (string.IsNullOrWhiteSpace(fileExtension))
            return false;
        // Normalises input such as " .STL" to STL. The list entries and the default extension get
        // the same trim below, so both stl and .stl in the settings match.
        var ext = fileExtension.Trim().TrimStart('.');
        // Null list entries and a null default extension never match, since string.Equals with one
        // null side is false. Example: list [ply], default obj and input .OBJ give true through
        // the second test.
        return SaveExtensionsForColorMesh.Any(e => string.Equals(e?.Trim().TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase))
            || string.Equals(DefaultSaveExtensionForColoredProductionData?.Trim().TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase);
    }

    // Makes path relative to LibDir when it lies inside it; false (path unchanged) otherwise.
    public bool LibDir_MakePathRelativeTo(ref string path, Jaw jaw = null)
    {
        // Only rooted paths are considered; relative or blank paths return false with path
        // untouched.
        if (string.IsNullOrWhiteSpace(path) || !Path.IsPathRooted(path))
            return false;
        // Read once, because the getter may derive the root from AppDir on each call.
        var libDir = LibDir;
        // GetFullPath resolves . and .. segments, so C:\App\library\..\other\a.stl is seen as
        // C:\App\other\a.stl and is not treated as inside the library.
        var full = Path.GetFullPath(path);
        // Adding exactly one separator after trimming makes the test match whole folder names.
        // With root C:\App\library\, C:\App\library2\a.stl does not match, and neither does LibDir
        // itself without a file part.
        var root = Path.GetFullPath(libDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
        // Ordinal and case-insensitive, regardless of the file system's own case rules.
        if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            return false;
        // The result is the remainder of the normalised full path, not of the caller's original
        // text. Example: C:\App\library\teeth\a.stl becomes teeth\a.stl.
        path = full.Substring(root.Length);
        return true;
    }

    // Path for messages: relative to LibDir when it lies inside it, else unchanged.
    public string LibDir_TrimPathIfPossibleForDispayPurposes(string path)
    {
        // A local copy takes the ref rewrite, so the caller's string is never changed.
        var p = path;
        return LibDir_MakePathRelativeTo(ref p) ? p : path;
    }

    // A scene stores library files with the library path of the installation that saved it. When fileName is relative, or
    // lies in a library directory of another installation (a directory named like LibDir's), it is moved into the current
    // LibDir; with onlyIfExists the move is made only when the file exists there. true when fileName was changed.
    public bool LibDir_TryToTranslatePathInLibDirOfOldSceneToCurrentInstallation(ref string fileName, Jaw jaw, bool onlyIfExists)
    {
        // fileName is changed only by the last assignment below; every false return leaves it as
        // passed in.
        if (string.IsNullOrWhiteSpace(fileName))
            return false;
        var libDir = LibDir;
        string candidate = null;
        // A relative name is taken as relative to the current LibDir. Example: teeth\a.stl becomes
        // the current LibDir plus teeth\a.stl.
        if (!Path.IsPathRooted(fileName))
            candidate = Path.Combine(libDir, fileName);
        else
        {
            // A throwaway copy: only the yes or no answer of the containment check is needed here.
            var rel = fileName;
            // A path already inside the current LibDir needs no translation, so this returns false
            // even though the path is usable as it is.
            if (LibDir_MakePathRelativeTo(ref rel))
                return false;
            // The last folder name of LibDir, e.g. library for C:\App\library; the old path is
            // searched for a folder with this name.
            var libName = Path.GetFileName(libDir.TrimEnd('\\', '/'));
            // Splits on both separator kinds, so scenes saved with either style are handled.
            var parts = fileName.Split('\\', '/');
            // The last matching segment wins, compared case-insensitively. Example:
            // D:\Old\library\teeth\a.stl with LibDir C:\App\library gives index 2.
            int idx = Array.FindLastIndex(parts, s => string.Equals(s, libName, StringComparison.OrdinalIgnoreCase));
            // No folder of that name, or a match in the last segment, leaves nothing to append, so
            // the name is left alone.
            if (idx < 0 || idx == parts.Length - 1)
                return false;
            // The segments after the match are appended to the current LibDir; the example above
            // gives C:\App\library\teeth\a.stl.
            candidate = Path.Combine(new[] { libDir }.Concat(parts.Skip(idx + 1)).ToArray());
        }
        // With onlyIfExists the rewrite happens only when the target file is present, so a missing
        // file keeps its old path.
        if (onlyIfExists && !File.Exists(candidate))
            return false;
        fileName = candidate;
        return true;
    }

    // Settings read or written by the program.
    public string AbutmentDesignLibraryDir { get; set; }
    public bool AbutmentDesignLibraryLoadLibraryDirectory { get; set; }
    public bool AbutmentDesignLibraryShowLegacy { get; set; }
    /// <summary>
    /// bool? keeps three states: null means not set, which a plain bool could not tell apart from
    /// false.
    /// </summary>
    public bool? AbutmentDesignLibraryShowLegacyAsFirstOrLast { get; set; }
    public bool AbutmentDesignShowAngulatedScrewChannelRelativeToAbutmentTop { get; set; }
    public string AbutmentMatchingDownloadURL { get; set; }
    public string AbutmentV2CustomDesignDirectory { get; set; }
    public bool? ActivateAdvancedTransparencyByDefault { get; set; }
    public bool ActivateAdvancedTransparencyForbidden { get; set; }
    public bool AllowArticulatorPlanesTool { get; set; }
    public bool AllowSaveFileForProductionForProstheticMonoblockModelsWithLCSDFA { get; set; }
    public bool AllowSaveFileForProductionForProstheticToothModelsWithLCSDFA { get; set; }
    public bool AllowSaveFileForProductionForToothModelsAllowCryptoOnly { get; set; }
    public bool AllowSaveFileForProductionForToothModelsWithLCSDFA { get; set; }
    public bool AllowSaveFileForProductionLCSDFAAtAll { get; set; }
    public bool AlwaysFlatShading { get; set; }
    public bool AlwaysMarkImplantLibraryAsUseAnyWay { get; set; }
    /// <summary>
    /// Starts with a lower-case letter. XmlSerializer matches element names by exact,
    /// case-sensitive text, so renaming this property would stop existing settings files from
    /// supplying its value.
    /// </summary>
    public double ambientOcclusionFactorForAnatomicToothParts { get; set; }
    /// <summary>
    /// int? keeps null distinct from an explicit 0; the same holds for the override setting on the
    /// next line.
    /// </summary>
    public int? AngulatedScrewChannelTypeDefaultConstructionParam { get; set; }
    public int? AngulatedScrewChannelTypeOverrideConstructionParam { get; set; }
    public int AnimateViewTransitionDuration { get; set; }
    public bool ArticulatorAutoRun { get; set; }
    public bool ArticulatorBiteforkRegistrationAllowed { get; set; }
    public bool ArticulatorBiteforkRegistrationAllowedOnlyForAntagonistTypeDigitalImpressionScanFacebow { get; set; }
    public bool ArticulatorHelperPlanesCheckboxChecked { get; set; }
    public bool ArticulatorIgnoreSituScans { get; set; }
    public bool ArticulatorIgnoreWaxupScans { get; set; }
    public bool? ArticulatorSettingsMoveLowerJawByDefault { get; set; }
    public bool ArticulatorUseModelPartsAsScanData { get; set; }
    public bool ArticulatorUseOrthoPlannedToothAsScanDataDefault { get; set; }
    public bool AssumeAxisYAsAxisNasalForArticulatorAntagonistType { get; set; }
    public bool AssumeAxisYAsAxisNasalForMatrix4 { get; set; }
    public string AuthorizationDirSharedUsers { get; set; }
    public string AuthorizationDirUserOnly { get; set; }
    /// <summary>
    /// Also read and written through the static ApplicationSettings.AutoRun, which forwards to the
    /// current settings object.
    /// </summary>
    public bool AutoRun { get; set; }
    /// <summary>
    /// Mirrored by ApplicationSettings as well.
    /// </summary>
    public bool AutoRunReportProcessorExceptionsAsCrashReports { get; set; }
    public bool BarDesignModeForAnyReconstructionTypeAllowed { get; set; }
    public bool BarProfileWindowShowVestLing { get; set; }
    public bool BridgeSplitVisualizeAsMetalWithoutTruSmile { get; set; }
    public bool ChairsideMode { get; set; }
    /// <summary>
    /// No initializer, so it starts at 0 on a new object and stays 0 when the file has no element
    /// for it.
    /// </summary>
    public int CloudStorageDelayUntilWritingUploadRequest { get; set; }
    public bool CloudStorageFeatureEnabled { get; set; }
    /// <summary>
    /// Starts at 1 rather than 0. XmlSerializer creates the object first and sets only the elements
    /// found in the file, so a file without this element keeps the 1.
    /// </summary>
    public double ControlPointSizeFactor { get; set; } = 1.0;
    public bool CryptoMeshOutputEnforce { get; set; }
    public string CryptoMeshSaveExtension { get; set; }
    public bool CustomViewButtonForSmileDesignUseSmileDesignView { get; set; }
    public bool DebugConstructionParamBackups { get; set; }
    public bool DebugConstructionParamCopyConstructionInformationFromTooth { get; set; }
    public bool DebugEstimateToothBowCurveVisualize { get; set; }
    public bool DebugFeatureCheck { get; set; }
    public bool DebugLoadSceneForceGetOrUpdateOnPreparationFeatureLabelsOnScanData { get; set; }
    public bool DebugMarkupEditorLogAssociatedToothNumbersAndClickObject { get; set; }
    public bool DebugShow_Marker_ToothModelInitialOBox3 { get; set; }
    public bool DebugTouchScreen { get; set; }
    public Vec3 DefaultAxisLowerJaw { get; set; }
    public Vec3 DefaultAxisLowerJawArticulator { get; set; }
    public Vec3 DefaultAxisUpperJaw { get; set; }
    public Vec3 DefaultAxisUpperJawArticulator { get; set; }
    public string DefaultImplantGeometryType { get; set; }
    public bool DefaultParamsUnknownConstructionParamsIsError { get; set; }
    public string DefaultSaveExtension { get; set; }
    public string DefaultSaveExtensionAfterDecryption { get; set; }
    /// <summary>
    /// SaveExtensionsForColorMeshWouldWork counts this as a colour-capable extension even when
    /// SaveExtensionsForColorMesh does not list it.
    /// </summary>
    public string DefaultSaveExtensionForColoredProductionData { get; set; }
    public string DefaultSelectedColor { get; set; }
    public string DefaultToothLibrary { get; set; }
    public double DefaultViewAngle1 { get; set; }
    public double DefaultViewAngle2 { get; set; }
    public double DefaultViewAngle3 { get; set; }
    public double DefaultViewAngle4 { get; set; }
    public double DefaultViewAngle5 { get; set; }
    public double DefaultViewAngle6 { get; set; }
    public double DefaultViewAngleOnStart { get; set; }
    public bool? DefaultViewAngleOnStartAnimateByDefault { get; set; }
    public double DefaultViewAngleOnStartUpDownValue { get; set; }
    public bool DefaultViewAngleOnStartUseSmileDesignImageIfAvailable { get; set; }
    public double DefaultYAxisRotationLower { get; set; }
    public double DefaultYAxisRotationUpper { get; set; }
    public bool DeleteArticulatorResultRetriggerFreeforming { get; set; }
    public bool DentalMarkupObjectIgnoreJawMovement { get; set; }
    public bool DicomDataSelectionMode { get; set; }
    public double DicomPreviewFactor { get; set; }
    public bool DicomViewControlRunsInMedicalMode { get; set; }
    public bool DoEventsDuringForcedDraws { get; set; }
    public bool DoImportWithImplantPositions { get; set; }
    public bool DrawViewerGridInForeground { get; set; }
    public bool DuplicateDentureMode { get; set; }
    public bool DuplicateDentureModeEnableIfDentureScanFileExists { get; set; }
    public bool DuplicateDentureModeForbidden { get; set; }
    public bool ExportTreatmentImagesPhotosWithProjectName { get; set; }
    public int ExportTreatmentImagesRoundDecimals { get; set; }
    public bool ExportTreatmentImagesSelfTest { get; set; }
    public bool ExportTreatmentImagesWriteSmileDesignColorDefinition { get; set; }
    public bool FaceScanRenderInfrontAllOtherScans { get; set; }
    public string FilenameTemplate { get; set; }
    /// <summary>
    /// Each nullable FlatShadingParameter in this group can be left null, which is distinct from
    /// every value of the type.
    /// </summary>
    public FlatShadingParameter? FlatShadingOnlyParameterConstructions { get; set; }
    /// <summary>
    /// Not nullable, unlike its neighbours, so it always holds a value: the type's default until it
    /// is set.
    /// </summary>
    public FlatShadingParameter FlatShadingOnlyParameterDefault { get; set; }
    public FlatShadingParameter? FlatShadingOnlyParameterForCADLikeConstructions { get; set; }
    public FlatShadingParameter? FlatShadingOnlyParameterForMergedBridgesWithImplants { get; set; }
    public FlatShadingParameter? FlatShadingOnlyParameterForMergedBridgesWithoutImplants { get; set; }
    public FlatShadingParameter? FlatShadingOnlyParameterForModelBuilderParts { get; set; }
    public FlatShadingParameter? FlatShadingOnlyParameterForScrewChannelMinThicknessMarker { get; set; }
    public bool ForceArticulatorInWizardForRegisteredJaws { get; set; }
    public bool GenericProstheticBiteTemplateWorkflowEnabled { get; set; }
    public string GothicArchTracerIDDefault { get; set; }
    public string GothicArchTracerIDIV { get; set; }
    public bool GothicArchTracerIntegrationEnabled { get; set; }
    public int GothicArchTracerModeDefault { get; set; }
    public double GradientAngle { get; set; }
    public double GradientBeginBottom { get; set; }
    public double GradientBeginTop { get; set; }
    public int HandleNewDentalBaseErrorsThatHappenedMeanwhileErrorLevel { get; set; }
    public string HintelsFeatureProcessor { get; set; }
    public bool HintelsLoadImplantPreprocessing { get; set; }
    public bool HintelsLoadToothScans { get; set; }
    public bool HintelsSetInsertionAxesForCrowns { get; set; }
    public bool HintelsSetInsertionAxesForInlays { get; set; }
    public double Image2DSplineControlPointRadius { get; set; }
    public double Image2DSplineControlPointRadiusNearMouse { get; set; }
    public Vec3 Image2DToArticulatorCoordinateSystem { get; set; }
    public double ImplantAngleLimitDefault { get; set; }
    public bool ImplantCloseHoleAlgorithmTypeSwitchTypeTwoToThree { get; set; }
    public bool ImplantCloseHoles { get; set; }
    public int? ImplantCloseHolesAlgorithmType { get; set; }
    /// <summary>
    /// A plain string with no derived default, no trimming and no ShouldSerialize method, unlike
    /// LibDir; the LibDir path helpers above do not consult it.
    /// </summary>
    public string ImplantLibDir { get; set; }
    public bool ImplantLibraryAllowDynamicScrewChannelHoleCutOutInTiBaseSupports { get; set; }
    /// <summary>
    /// double? keeps null distinct from 0.
    /// </summary>
    public double? ImplantLibraryAllowScrewChannelAnglesByUserDefaultMaxAngle { get; set; }
    public bool ImplantLibraryAllowUncertified { get; set; }
    public bool ImplantLibraryAutoSelectWithOrWithoutRotationLock { get; set; }
    public int ImplantLibraryCacheIconResizeToWidth { get; set; }
    public bool ImplantLibraryCacheLoadedPictures { get; set; }
    /// <summary>
    /// Mirrored by ApplicationSettings.ImplantLibraryConsoleWrite.
    /// </summary>
    public bool ImplantLibraryConsoleWrite { get; set; }
    public bool ImplantLibraryEntryDescriptorUseRootKeywordFromXMLFile { get; set; }
    public int ImplantLibraryIconDecodePixelWidth { get; set; }
    public bool ImplantLibraryPartInfoUseXmlSerializerDll { get; set; }
    /// <summary>
    /// Mirrored by ApplicationSettings.ImplantLibraryUseCacheForFastCheck.
    /// </summary>
    public bool ImplantLibraryUseCacheForFastCheck { get; set; }
    public bool ImplantLibraryUseCacheForFastStart { get; set; }
    public bool ImplantLibraryUseCacheForFastStartAlsoLoadPartInfo { get; set; }
    public bool ImplantLibraryUseCacheForFastStartAlsoLoadPictures { get; set; }
    public bool ImplantLibraryUseCacheForFastStartDeleteCacheWhenOnCheckValidFailed { get; set; }
    public bool ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles { get; set; }
    public bool ImplantLibraryUseCacheForFastStartDontLookForChangedFolders { get; set; }
    public bool ImplantLibraryUseCacheForFastStartUpdateCacheInBackground { get; set; }
    public string ImplantPinDataLibraryImportPrefix { get; set; }
    public int ImplantPlanningLibraryLengthDecimalPrecision { get; set; }
    /// <summary>
    /// Mirrored by ApplicationSettings.ImplantPlanningMode.
    /// </summary>
    public bool ImplantPlanningMode { get; set; }
    public bool ImplantPositionLoadScanAdapter { get; set; }
    public bool ImplantPositionLoadScanAdapterVisible { get; set; }
    public double ImportedMarginFromAILineThickness { get; set; }
    public double ImportedMarginLineThickness { get; set; }
    public double InputDataOffsetX { get; set; }
    public double InputDataOffsetY { get; set; }
    public double InputDataOffsetZ { get; set; }
    public int InputMouse3D { get; set; }
    public bool InputMouse3DDisableButtonBindings { get; set; }
    public int InputMouse3DViewStyle { get; set; }
    public bool? InputMouseAllowMoveMouseCursorOnViewRotation { get; set; }
    public bool IsChairsideBuildSystem { get; set; }
    /// <summary>
    /// bool?, so null, true and false are three distinct settings.
    /// </summary>
    public bool? IsPrototypeRelease { get; set; }
    public bool IVGothicArchTracerIntegrationEnabled { get; set; }
    public bool IVOcclusalPlaneRegistrationIntegrationEnabled { get; set; }
    public bool LibraryTesterMode { get; set; }
    public double LightAmbient { get; set; }
    public double LightDiffuse { get; set; }
    public double LightDirectionX { get; set; }
    public double LightDirectionY { get; set; }
    public double LightDirectionZ { get; set; }
    public double LightShininess { get; set; }
    public double LightSpecular { get; set; }
    public string LoadDicom { get; set; }
    public bool LoadInlaysAsVeneer { get; set; }
    public bool LoadKitErrorIfPathIsNotExistent { get; set; }
    public bool LoadPointClouds { get; set; }
    public bool LoadToothPartSaveHash { get; set; }
    public bool LoadToothPartSaveHashFormatSHA256 { get; set; }
    /// <summary>
    /// Nullable, unlike the two plain bools above it, so null is a state of its own.
    /// </summary>
    public bool? LoadToothPartSaveHashFormatSHA256AlwaysAsAdditionalMetaData { get; set; }
    public bool MellaVikFlipUpperJaw { get; set; }
    public double MellaVikJawDistance { get; set; }
    public bool MellaVikOverwriteToWorldInfoFromJson { get; set; }
    /// <summary>
    /// Starts at 1, like ControlPointSizeFactor, and keeps 1 when the settings file has no element
    /// for it.
    /// </summary>
    public double MellaVikScaleFactor { get; set; } = 1.0;
    public int MockupToothChangeReconstructionTypeOnLoad { get; set; }
    public bool ModelBuilderLibraryDebugUnknownXMLElements { get; set; }
    public bool ModelBuilderSaveModelRelativeToLibraryBasePlate { get; set; }
    public bool ModelBuilderSaveModelRelativeToOriginalScanData { get; set; }
    public double ModelCreatorAttachmentProfileProjectionEpsilon { get; set; }
    public string ModelCreatorAutoConvertLegacyLibraryOutputName { get; set; }
    public bool ModelCreatorMode { get; set; }
    public bool ModelCreatorTransferScanColors { get; set; }
    public string MouseViewMove { get; set; }
    public string MouseViewRotate { get; set; }
    public bool MouseWheelZoomInverted { get; set; }
    public bool MoveRestorationsToOrigin { get; set; }
    public string OcclusalPlaneRegistrationDeviceIDDefault { get; set; }
    public string OcclusalPlaneRegistrationDeviceIDIV { get; set; }
    public bool OcclusalPlaneRegistrationIntegrationEnabled { get; set; }
    public int OcclusalPlaneRegistrationModeDefault { get; set; }
    public bool OffsetCopingImplantTypeSubstructureAndVirtualGingivaRequiredConvertToOffsetSubstructure { get; set; }
    public bool OrthoBracketsSavedRelativeToScanData { get; set; }
    public bool OrthoMode { get; set; }
    public bool OrthoModeAllowForRestorative { get; set; }
    public int OrthoSegmentationCreateGingiva { get; set; }
    public bool OrthoSegmentationCreateGingiva3SegmentedConvertOldSceneFiles { get; set; }
    public string OutputDisabledFileExtensionMarker { get; set; }
    public bool PartialFrameworkResaveWithOldFilenameWhenProjectNameMatches { get; set; }
    public bool PerformPreparationScanRegistrationCut { get; set; }
    public double PerformPreparationScanRegistrationCutDistance { get; set; }
    public int PerformPreparationScanRegistrationVisualize { get; set; }
    public double PointCloudRendererRadius { get; set; }
    public double PremillAbutmentsUsableHeightLimitFromTop { get; set; }
    public double PremillAbutmentsUsableHeightLimitFromTopAdditionalCADOffset { get; set; }
    public bool PremillAbutmentsUseColliderHideByDefault { get; set; }
    public bool PremillAbutmentsUseColliderPreferCheckVirtualWaxupParts { get; set; }
    public bool PremillAbutmentUseAbutmentInterfaceCollidersIfPossible { get; set; }
    public bool PreoperativeRestorativeTreatmentPlanningMode { get; set; }
    public double PreparationMarginSplineThickness { get; set; }
    public bool PritaTrajectApplyDentureImplantType { get; set; }
    public bool PritaTrajectApplyDentureScanAbutmentScan { get; set; }
    public bool PritaTrajectForceDigitalImpressionScan { get; set; }
    public bool PritaTrajectImplantTypeBallAttachmentMapToStockAbutment { get; set; }
    public string PritaTrajectUnknownConstructionParamsAlwaysError { get; set; }
    public string PritaTrajectUnknownConstructionParamsIgnore { get; set; }
    public bool PritaTrajectUnknownConstructionParamsIsError { get; set; }
    public string PritaTrajectUnknownConstructionParamsWarnOnly { get; set; }
    public double ProjectFileXML_ImplantPosition_PositionOffsetInAxisDirection { get; set; }
    public bool ProstheticBiteTemplateEnabled { get; set; }
    public double ProstheticBiteTemplateModeDefault { get; set; }
    public bool RangeImageGPU { get; set; }
    public bool RangeImageGPUViewerSupport { get; set; }
    public string RE_Default { get; set; }
    public bool RecalledLibrarySignatureManagerLogOutput { get; set; }
    public bool RecalledLibrarySignatureManagerLogToErrorReporting { get; set; }
    /// <summary>
    /// Created empty, so callers can enumerate it on a new object without a null check.
    /// </summary>
    public List<string> RegulatoryMarketComplianceRequired { get; set; } = new();
    /// <summary>
    /// Created empty on a new object, the same as the list above.
    /// </summary>
    public List<string> RegulatoryMarketComplianceRequiredForAbutmentCAD { get; set; } = new();
    public bool RotateAbutmentsApplyToSingleTeethOnImplants { get; set; }
    public bool RotateAbutmentsToImplantLibrary { get; set; }
    public double RotateAbutmentsToImplantLibraryPostRotationAngleX { get; set; }
    public double RotateAbutmentsToImplantLibraryPostRotationAngleY { get; set; }
    public double RotateAbutmentsToImplantLibraryPostRotationAngleZ { get; set; }
    public bool RotateAbutmentsToSecondaryAxis { get; set; }
    public bool RotateAbutmentsToZAxis { get; set; }
    public bool RotateDentureBaseToZAxisDisabled { get; set; }
    public bool RotateDentureTeethToDentureBase { get; set; }
    public bool? RotateDentureTeethToZAxisDisabled { get; set; }
    public bool RotateDentureToZAxisUpsideDown { get; set; }
    public bool RotateNothingToZAxis { get; set; }
    public bool RotateNothingToZAxisIfPartialFrameworkReconstructionTypeExists { get; set; }
    /// <summary>
    /// An enum setting with no initializer starts at the enum's zero value, whichever member that
    /// is; the same holds for RotateRestorationsToLongestAxis.
    /// </summary>
    public RotateRestorationsToMesialMidlineType RotateRestorationsToDentalMidline { get; set; }
    public RotateRestorationsToLongestAxisType RotateRestorationsToLongestAxis { get; set; }
    public bool RotateRestorationsToZAxis { get; set; }
    public bool RotateRestorationsToZAxisUndoScanDataOrientationIfDisabled { get; set; }
    public bool RotateTelescopesToSecondaryAxis { get; set; }
    public bool RotateTelescopesToSecondaryAxisButNotTelescopeBridges { get; set; }
    public double RotationCenterVisualizationRadius { get; set; }
    public bool SaveAbutmentClosedSTLFile { get; set; }
    public string SaveAbutmentClosedSTLFileName { get; set; }
    public double SaveAbutmentScrewHolePlaneCutDistance { get; set; }
    public bool SaveAbutmentScrewHolePlaneCutSTL { get; set; }
    public string SaveAbutmentScrewHolePlaneCutSTLFileName { get; set; }
    public bool SaveAdditionalEnlargedPartScaleFactorAllowed { get; set; }
    public bool SaveAdditionalEnlargedPartScaleFactorAllowedKeepModelInViewer { get; set; }
    public string SaveAdditionalEnlargedPartScaleFactorFileName { get; set; }
    public bool SaveAdditionalFullDentureOversizeSurfacesAllowed { get; set; }
    public bool SaveAdditionalFullDentureOversizeSurfacesAllowedWriteTextFile { get; set; }
    public double SaveAdditionalFullDentureOversizeSurfacesApproximateMinimalWidthOfMeshes { get; set; }
    public bool SaveAdditionalFullDentureOversizeSurfacesByDefault { get; set; }
    public bool SaveAdditionalFullDentureOversizeSurfacesConstructionInfoWriteProstheticBaseOversizeMargin { get; set; }
    public string SaveAdditionalFullDentureOversizeSurfacesFileNameBase { get; set; }
    public string SaveAdditionalFullDentureOversizeSurfacesFileNameTeeth { get; set; }
    public bool SaveAdditionalFullDentureOversizeSurfacesRequireSLMMerge { get; set; }
    public bool SaveAdditionalFullDentureOversizeSurfacesSkipWithProductionBlankAlignmentObject { get; set; }
    public bool SaveByUserAsksForMatrixType { get; set; }
    public bool SaveFileToProductionDisabled { get; set; }
    public bool SaveFileToProductionDisableReturnSuccessInsteadOfIgnored { get; set; }
    public double SavePartTriangleReductionMaxTrianglesOnBaseOfFullDenture { get; set; }
    public double SavePartTriangleReductionMaxTrianglesOnMonoblock { get; set; }
    public double SavePartTriangleReductionMaxTrianglesOnTeethAndBridgesOfFullDenture { get; set; }
    /// <summary>
    /// Starts as png. Besides the two regex patterns further down, this is the only string setting
    /// here with a non-null initial value.
    /// </summary>
    public string SaveSceneScreenshotFormat { get; set; } = "png";
    public bool SaveToFileDialogSuggestOldFilenameForNonCriticalObjects { get; set; }
    public bool SaveToFileForProductionAlsoOuterShellsOnImplants { get; set; }
    public int SaveToFileForProductionAlsoOuterShellsOnRemoveParam { get; set; }
    public bool SaveToFileForProductionAlsoSeparateScrewChannel { get; set; }
    public bool SaveToFileForProductionAlsoSeparateScrewChannelButOnlyIfClosed { get; set; }
    public bool SaveToFileForProductionAutoDeleteSLMvsNonSLMPendant { get; set; }
    public bool SaveToFileForProductionExportAnatomicFeatureLabelsToSTL { get; set; }
    public bool SaveToFileForProductionExportAttachmentGeometryFeatureLabelsToSTL { get; set; }
    public bool SaveToFileForProductionExportImplantGeometryFeatureLabelsToSTL { get; set; }
    public bool SaveToFileForProductionExportTelescopeGeometryFeatureLabelsToSTL { get; set; }
    /// <summary>
    /// null stays distinct from 0 here and in the other double? reduction settings below; the plain
    /// doubles between them start at 0.
    /// </summary>
    public double? SaveToFileForProductionMeshReduction { get; set; }
    public double? SaveToFileForProductionMeshReductionBarOrAbutments { get; set; }
    /// <summary>
    /// Mirrored by ApplicationSettings, whose nullable property passes the null state through
    /// unchanged.
    /// </summary>
    public bool? SaveToFileForProductionMeshReductionForFullDentureAllowed { get; set; }
    public double SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseBottom { get; set; }
    public double SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnBaseTop { get; set; }
    public double SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnPockets { get; set; }
    public double SaveToFileForProductionMeshReductionForFullDentureMaxEdgeLengthToCollapseOnTeethAndBridges { get; set; }
    public double SaveToFileForProductionMeshReductionForFullDentureToleranceBaseBottom { get; set; }
    public double SaveToFileForProductionMeshReductionForFullDentureToleranceBaseTop { get; set; }
    public double SaveToFileForProductionMeshReductionForFullDentureTolerancePockets { get; set; }
    public double SaveToFileForProductionMeshReductionForFullDentureToleranceTeethAndBridges { get; set; }
    public double? SaveToFileForProductionMeshReductionModel { get; set; }
    public double? SaveToFileForProductionMeshReductionProvisionalCrown { get; set; }
    public bool SaveToothModelsClosedFileAllowedFullDenture { get; set; }
    public string ScanCameraImages_briviNorImagesData_AnonymizedNiriAndItrJsonFileNameSearchPattern { get; set; }
    public bool ScanCameraImages_briviNorImagesData_AttemptAngieRegionOfInterestFix { get; set; }
    public bool ScanCameraImages_briviNorImagesData_CheckNiriForGoodPositionWeight { get; set; }
    /// <summary>
    /// Regex text with an inline (?i), so it is case-insensitive on its own and matches any text
    /// containing angie, e.g. Angie 2.1.
    /// </summary>
    public string ScanCameraImages_briviNorImagesData_ProgramVersionRegex_Angie { get; set; } = "(?i)angie";
    /// <summary>
    /// The (?!.*angie) lookahead rejects any text containing angie, so this and the pattern above
    /// never both match. It then needs brivinor anywhere: BriviNor RTH matches, briviNor Angie does
    /// not.
    /// </summary>
    public string ScanCameraImages_briviNorImagesData_ProgramVersionRegex_briviNorRth { get; set; } = "(?i)^(?!.*angie).*brivinor";
    public bool ScanCameraImages_briviNorImagesData_UseDefaultMatricesInsteadOfRejectingCasesWhereTheyAreMissing { get; set; }
    public bool ScanDataAdditionalImageViewerAllow3DImageInScenes { get; set; }
    /// <summary>
    /// Mirrored by ApplicationSettings; with no initializer it is 0 until set.
    /// </summary>
    public double ScanDataAdditionalImageViewerBriviNorMinimumPositionWeight { get; set; }
    public bool ScanImport01CloudStorageFeatureEnabled { get; set; }
    public string ScanImport01CloudStorageUploadRequestsPathRooted { get; set; }
    public string ScanImport01CompanyConfigurationFilePath { get; set; }
    /// <summary>
    /// Nullable, so null means no nasal axis is configured, distinct from any vector.
    /// </summary>
    public Vec3? ScannerAxisNasal { get; set; }
    public bool ShowAxisAllowLegendIn3D { get; set; }
    public bool ShowAxisAllowOrthoPlannedToothShowAngle { get; set; }
    public int ShowAxisAllowOrthoPlannedToothShowAngleDigits { get; set; }
    public bool ShowAxisAutoHideByToothPartVisibility { get; set; }
    public bool ShowAxisAutoHideByToothPartVisibilityScanDataIsSufficient { get; set; }
    public bool ShowAxisAutoRemoveToothNumberByToothPartVisibility { get; set; }
    public bool ShowAxisIncludeAngleTabe { get; set; }
    public bool? ShowDiscardInvalidTrianglesAndVerticesFromMeshStructureAndAddErrorLog { get; set; }
    public double ShowImplantAxisAboveSupportDistance { get; set; }
    public double ShowImplantAxisBelowSupportDistance { get; set; }
    public double ShowImplantAxisFromReferencePointLength { get; set; }
    public double ShowImplantOrientationAxisFromReferencePointLength { get; set; }
    public bool ShowImplantReferencePoints { get; set; }
    public bool ShowSolverenNotificationOfNewDentalBaseErrorsThatHappenedMeanwhile { get; set; }
    public bool ShowWarningIfSceneFileWasStoredWithActiveJawMovementBuildMax { get; set; }
    public string ShrinkProcessorFileNameMarker { get; set; }
    public bool SingleJawOcclusalPlaneRegistrationEnabled { get; set; }
    public bool SingleJawProstheticBiteTemplateEnabled { get; set; }
    public bool SmileDesignDiplayProjectedLines { get; set; }
    public bool SmileDesignDisableFreeformColorIfPreviewUsed { get; set; }
    public bool SmileDesignEyeClickPreferSmileImage { get; set; }
    public bool SmileDesignForceCurveOntoMidlineOnHelpersInSyriBexMode { get; set; }
    public bool SmileDesignImageZoomUseSmileDesignView { get; set; }
    public string SmileDesignMouthShadingAmbientColorNameDefaultValue { get; set; }
    public double SmileDesignMouthShadingFalloffDistanceDefaultValue { get; set; }
    public double SmileDesignMouthShadingMaxDarkeningDefaultValue { get; set; }
    public double SmileDesignMouthShadingStartOffsetDefaultValue { get; set; }
    public bool SmileDesignOnlyMode { get; set; }
    public bool SmileDesignOnlyModePossibleByConstructionParam { get; set; }
    public bool SmileDesignPreviewBeforeIsLeft { get; set; }
    /// <summary>
    /// double?, so null means unset rather than 0.
    /// </summary>
    public double? SmileDesignShininessDefault { get; set; }
    public bool SmileDesignShowAngleToReference { get; set; }
    public double SmileDesignSplitterRealisticPreviewMarkerOffsetY { get; set; }
    public double SmileDesignToothGingivaMarginControlPointInitialDistanceStepDistance { get; set; }
    public int SmileDesignToothGingivaMarginControlPointMorphologicalClosure { get; set; }
    public double SmileDesignToothGingivaMarginControlPointRefinedDistanceStepDistance { get; set; }
    public double SmileDesignToothGingivaMarginControlPointRefinementDeviation { get; set; }
    public int SmileDesignToothGingivaMarginIntersectionDiletationOrErosion { get; set; }
    public double SmileDesignToothGingivaMarginIntersectionDiletationOrErosionDistance { get; set; }
    /// <summary>
    /// Starts as NaN, not 0, so an unset value differs from an explicit 0. Every comparison with
    /// NaN is false, so test it with double.IsNaN, not ==.
    /// </summary>
    public double SmileDesignToothGingivaMarginIntersectionNormalWeightOrNaN { get; set; } = double.NaN;
    public bool SmileDesignTreatmentImageExportOverwriteImages { get; set; }
    public int SpaceRulerDisplayDecimals3D { get; set; }
    public double StylusPenPressureDrawBrushInfluence { get; set; }
    public double StylusPenPressureDrawBrushInfluenceParam1 { get; set; }
    public double StylusPenPressureDrawBrushInfluenceParam2 { get; set; }
    public double StylusPenPressureFreeformInfluence { get; set; }
    public double StylusPenPressureFreeformInfluenceParam1 { get; set; }
    public double StylusPenPressureFreeformInfluenceParam2 { get; set; }
    public bool StylusPenSupportEnabled { get; set; }
    public bool SurgicalGuideCacheDummyObjects { get; set; }
    /// <summary>
    /// Declared float, not double like most numeric settings here.
    /// </summary>
    public float SurgicalGuideFreelyPlaceableSleeveInitialPlacementOffset { get; set; }
    /// <summary>
    /// Same as ImplantLibDir: a plain string with no default, null until set.
    /// </summary>
    public string SurgicalGuideLibDir { get; set; }
    public bool SurgicalGuideLibraryPrefetchInBackground { get; set; }
    /// <summary>
    /// bool?, so null is a state apart from true and false.
    /// </summary>
    public bool? SurgicalGuideRotateOutputToZAxis { get; set; }
    public bool SurgicalGuideSleeveAllowPlacementBelowRimHeight { get; set; }
    public float SurgicalGuideSleeveMaxPlacementHeight { get; set; }
    public bool SyriBexMode { get; set; }
    /// <summary>
    /// Mirrored by ApplicationSettings.SyriBexPatientIdForSyriBexBackendPrefix; null until set.
    /// </summary>
    public string SyriBexPatientIdForSyriBexBackendPrefix { get; set; }
    public bool SyriBexUseLibraryModelAsRestorative { get; set; }
    public double TelescopeMaxAngleToBottom { get; set; }
    public double TextOutlineDeviation { get; set; }
    public bool TexturedScanDataUseLinearFiltering { get; set; }
    public bool TexturedScanDataUseSpecialRenderMaterial { get; set; }
    public bool TexturedScanDataUseSpecialRenderMaterialAlwaysDigitalImpression { get; set; }
    public bool TexturedScansAlwaysDisableVertexColoringOnLoad { get; set; }
    public bool TexturedToothPartsAlwaysDisableVertexColoringOnLoad { get; set; }
    public bool TextureFaceScanIgnoreAdjustLightSpecialSettings { get; set; }
    public double? TextureFaceScanLightInfluence { get; set; }
    public double? TextureScanLightInfluence { get; set; }
    public bool ToolbarShowDefaultViewsZoomsToFullScene { get; set; }
    public string ToothNumberWrapText { get; set; }
    public bool ToothPartColorAllowLightSettings { get; set; }
    public double ToothPartMarginRenderDepthOffset { get; set; }
    public double ToothPartRenderDepthOffset_FaceScan { get; set; }
    public double ToothPartRenderDepthOffset_FaceScanRenderInfrontAllOtherScans { get; set; }
    public double ToothPartRenderDepthOffset_ProstheticMonoblock { get; set; }
    public double ToothPartRenderDepthOffset_ProstheticToothLibraryModel { get; set; }
    public double ToothPartRenderDepthOffsetAbutmentImplantTransitionCollider { get; set; }
    public double ToothPartRenderDepthOffsetAbutmentPremillCollider { get; set; }
    public double ToothPartRenderDepthOffsetAbutmentScrewChannelManual { get; set; }
    public double ToothPartRenderDepthOffsetAbutmentScrewChannelManualBottom { get; set; }
    public double ToothPartRenderDepthOffsetAbutmentScrewChannelManualPreparation { get; set; }
    public double ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikeParts { get; set; }
    public double ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikePartsIfNegativeAdditionalSpacing { get; set; }
    public double ToothPartRenderDepthOffsetDuplicateDentureBottom { get; set; }
    public double ToothPartRenderDepthOffsetDuplicateDentureSegmentedTooth { get; set; }
    public double ToothPartRenderDepthOffsetDuplicateDentureTop { get; set; }
    public double ToothPartRenderDepthOffsetEndoCrownPostCavityDiffToEndoPrep { get; set; }
    public double ToothPartRenderDepthOffsetGothicArchTracerBiteRimSupportLower { get; set; }
    public double ToothPartRenderDepthOffsetGothicArchTracerBiteRimSupportUpper { get; set; }
    public double ToothPartRenderDepthOffsetGothicArchTracerRegistrationPlate { get; set; }
    public double ToothPartRenderDepthOffsetHighOffsetParts { get; set; }
    public double ToothPartRenderDepthOffsetLowOffsetParts { get; set; }
    public double ToothPartRenderDepthOffsetMarker_ApproximalBlockout { get; set; }
    public double ToothPartRenderDepthOffsetMergedBridges { get; set; }
    public double ToothPartRenderDepthOffsetMinThicknessMarker { get; set; }
    public double ToothPartRenderDepthOffsetMinThicknessMarkerAbutment { get; set; }
    public double ToothPartRenderDepthOffsetMinThicknessMarkerScrewChannel { get; set; }
    public double ToothPartRenderDepthOffsetModelPlatelessDie { get; set; }
    public double ToothPartRenderDepthOffsetOffsetSubstructure { get; set; }
    public double ToothPartRenderDepthOffsetOrthoPlannedTooth { get; set; }
    public double ToothPartRenderDepthOffsetOrthoSegmentedTooth { get; set; }
    public double ToothPartRenderDepthOffsetPreparationLikeParts { get; set; }
    public double ToothPartRenderDepthOffsetPreReducedTooth { get; set; }
    public double ToothPartRenderDepthOffsetProductionBlank { get; set; }
    public double ToothPartRenderDepthOffsetProductionBlankDecoration { get; set; }
    public double ToothPartRenderDepthOffsetSegmentedTooth { get; set; }
    public double ToothPartRenderDepthOffsetSituScan { get; set; }
    public double ToothPartRenderDepthOffsetWaxupBottomBlockoutMesh { get; set; }
    public double ToothPartRenderDepthOffsetWaxupPreparation { get; set; }
    /// <summary>
    /// This and the next three properties are mirrored by ApplicationSettings.
    /// </summary>
    public bool ToothPartShortNameAvoidReconstructionTypeForScanDataOfJaw { get; set; }
    public bool ToothPartShortNameIncludeFileName { get; set; }
    public bool ToothPartShortNameIncludeFileNameLong { get; set; }
    public bool ToothProcessorExceptionsShouldBeReportedInErrorHandling { get; set; }
    public bool TotalProsthesisAllowMergeToMonoblockAllowProstheticBaseWithTeethPartType { get; set; }
    public bool TotalProsthesisAllowMergeToMonoblockFileNameSeparateForProstheticBaseWithTeeth { get; set; }
    public bool TotalProsthesisAllowMergeToMonoblockFileNameSeparateForProstheticBaseWithTeethOnlyIfMaterialIsPresent { get; set; }
    public bool TotalProsthesisBridgeConnectorForbiddenWhenConstructionParamProstheticToothScalingModeIsForbidden { get; set; }
    public bool TotalProsthesisBridgeConnectorPlannedAlwaysDisablesRequireEnforceShapeToProstheticToothLibraryModel { get; set; }
    public bool TotalProsthesisBridgeConnectorsAllowed { get; set; }
    public bool TotalProsthesisCombinedMaterialNameFallback { get; set; }
    public double TotalProsthesisDefaultLabialSurfaceDistanceFromCentralIncisor { get; set; }
    public double TotalProsthesisDefaultLabialSurfaceDistanceFromPapillaIncisivaCenter { get; set; }
    public bool TotalProsthesisDetailsToolTipShowIndirectCompatibleSets { get; set; }
    public bool TotalProsthesisDisableModelAnalysisStepRelievedPapillaeArea { get; set; }
    public bool? TotalProsthesisDisableOutputOfTeethInMergeParts { get; set; }
    public bool TotalProsthesisDisableOutputOfTeethInMergePartsInProstheticBaseWithTeethWorkflow { get; set; }
    public bool TotalProsthesisDisableProstheticBaseProductionWhenMergedMetaDataDoesNotExist { get; set; }
    public bool TotalProsthesisEnableOcclusalProjectionOfAlveolarRidgeLine { get; set; }
    public bool TotalProsthesisLibraryShowDuplicateUniqueIdentifierWarning { get; set; }
    public bool TotalProsthesisNestingDiscardTeethWithoutBasalAdaptation { get; set; }
    public bool? TotalProsthesisPresetExportAllowPresetUsageWithoutProductionBlank { get; set; }
    public string TotalProsthesisPresetsFolder { get; set; }
    public bool TotalProsthesisPresetsShowUsableIcon { get; set; }
    public int TotalProsthesisPreviewImageMaxHeightInProstheticToothSetSelection { get; set; }
    public bool TotalProsthesisPreviewImageUseBitmapScalingModeHighQuality { get; set; }
    public bool TotalProsthesisProstheticBridgeBottomGenerationAllowed { get; set; }
    public double TotalProsthesisProstheticBridgeBottomGenerationDefault { get; set; }
    public bool TotalProsthesisProstheticToothScalingDetectionDisabled { get; set; }
    public double TotalProsthesisProstheticToothScalingDetectionThresholdDistance { get; set; }
    public int TotalProsthesisProstheticToothScalingModeDefault { get; set; }
    public bool TotalProsthesisProstheticToothScalingModeDirectlyConsiderConstructionParam { get; set; }
    public bool TotalProsthesisProstheticToothScalingModeDirectlyConsiderConstructionParamAlways { get; set; }
    public bool TotalProsthesisProstheticToothScalingModeDirectlyConsiderConstructionParamForbidden { get; set; }
    public bool TotalProsthesisProstheticToothScalingModeDirectlyConsiderConstructionParamOptional { get; set; }
    public int TotalProsthesisProstheticToothScalingModeIfUndefinedInLibrary { get; set; }
    public int TotalProsthesisProstheticToothScalingModeIfUndefinedInLibraryDuplicateDenture { get; set; }
    public bool TotalProsthesisShowPresetPreviewInProstheticToothSetSelection { get; set; }
    public bool TotalProsthesisShowPreviewInProstheticToothSetSelection { get; set; }
    public bool TotalProsthesisTrySplitCombinedMaterial { get; set; }
    public bool TotalProsthesisTrySplitCombinedMaterialName { get; set; }
    /// <summary>
    /// Declared int, not bool, although its name ends in Enabled, so the settings file holds a
    /// number here.
    /// </summary>
    public int TouchPadSupportEnabled { get; set; }
    public bool TouchScreenButtonContextSensitiveDescription { get; set; }
    public bool TouchScreenButtonContextSensitiveDescriptionBitmapCache { get; set; }
    public string TouchScreenButtonFontBottom { get; set; }
    public double TouchScreenButtonFontBottomMargin { get; set; }
    public double TouchScreenButtonFontBottomPosition { get; set; }
    public double TouchScreenButtonFontBottomSize { get; set; }
    public string TouchScreenButtonFontTop { get; set; }
    public double TouchScreenButtonFontTopMargin { get; set; }
    public double TouchScreenButtonFontTopPosition { get; set; }
    public double TouchScreenButtonFontTopSize { get; set; }
    public bool TouchScreenButtonShowTextCtrl { get; set; }
    public bool TouchScreenButtonShowTextShift { get; set; }
    public bool TouchScreenButtonSwitchBottomAndTopText { get; set; }
    public bool TouchScreenButtonToggling { get; set; }
    public int TouchScreenFreeformSingleFingerDelay { get; set; }
    public int TouchScreenMouseMoveInvokeTimeSteps { get; set; }
    public bool TouchScreenOneFingerRotationMode { get; set; }
    public bool TouchScreenShowRulerWithTwoFingers { get; set; }
    public int TouchScreenThreeFingerRotationFlags { get; set; }
    public int TouchScreenThreeFingerRotationSmoothTime { get; set; }
    public double TouchScreenThreeFingerRotationSpeedFactorXY { get; set; }
    public double TouchScreenThreeFingerRotationSpeedFactorZ { get; set; }
    public bool TouchScreenViewerDisableWindowsTabletTouchGestures { get; set; }
    public bool TouchScreenViewerFineTouch { get; set; }
    public bool TouchScreenViewerWantPalm { get; set; }
    public bool TouchScreenWasUsedOnceSinceStartAlwaysAssumed { get; set; }
    public double TouchScreenWidgetDrawReductionFactor { get; set; }
    public double TouchScreenWidgetMaxWorldSizeParameter { get; set; }
    public int TouchScreenWidgetMode { get; set; }
    public double TouchScreenWidgetModePixelSize { get; set; }
    public double TouchScreenWidgetVisualizationOpacity { get; set; }
    /// <summary>
    /// Mirrored by ApplicationSettings.UnitTestMode.
    /// </summary>
    public bool UnitTestMode { get; set; }
    public bool UseD3DInterop { get; set; }
    public bool UseD3DInteropForMainViewer { get; set; }
    public bool UseDebugHelper_PartsRemovedLately { get; set; }
    /// <summary>
    /// bool?, so null means unset, unlike the plain bools around it.
    /// </summary>
    public bool? UseOIT { get; set; }
    public bool UseRandomPatientId { get; set; }
    /// <summary>
    /// Feeds VendorProductNameAndEngineBuild and the default UserSettingsDirectory; null or empty
    /// selects the fixed fallback folder there.
    /// </summary>
    public string VendorProductName { get; set; }
    public bool ViewerAnimateViewChanges { get; set; }
    public bool ViewerEnforceDrawSoonAllowBeginInvokeIfRequired { get; set; }
    public int ViewerEnforceDrawSoonFPS { get; set; }
    public double ViewerGridColorAutoAdjustTargetContrastRatio { get; set; }
    public bool ViewerGridColorAutoAdjustToBackgroundColor { get; set; }
    public int ViewerKeyboardViewMove { get; set; }
    public double ViewerKeyboardViewMoveSpeedFactor { get; set; }
    public double ViewerKeyboardViewRotateSpeedFactor { get; set; }
    public int ViewerRendererSettings_AAMode { get; set; }
    public int ViewerRendererSettings_Shader { get; set; }
    public int ViewerSharingChildrenAutoEnforceDrawMode { get; set; }
    public bool ViewerShowAxes { get; set; }
    public bool ViewerShowAxesFullSceneBoxCalcutionIgnore { get; set; }
    public bool ViewerShowAxesInOverlay { get; set; }
    public bool ViewerShowContextMenuObjectTransparency_10Percent { get; set; }
    public bool ViewerShowContextMenuObjectTransparency_90Percent { get; set; }
    public bool ViewerShowFPS { get; set; }
    public bool ViewerShowHUD { get; set; }
    public bool ViewerVisualizeDisableAllHighlightEffects { get; set; }
    public double VirtualPreparationAxisMarkerBodyRatio { get; set; }
    public double VirtualPreparationAxisMarkerLength { get; set; }
    public bool VisualizeRotationCenterDuringRotation { get; set; }
    public bool VisualizeScaleInViewer { get; set; }
    public bool VisualizeScaleInViewerWithGrid { get; set; }
    public bool WarnUserThatUseIntelGraphicsCardWithNvidiaOrAMDChip { get; set; }
    public bool WaxupBottomAllowOnBarDesign { get; set; }
    public bool WaxupBottomAllowOnBarDesignBelowThimbleSubstructure { get; set; }
    /// <summary>
    /// Like every bool here without an initializer, this is false on a new object and stays false
    /// when the settings file lacks its element.
    /// </summary>
    public bool WPFViewerUseRenderLoopInsteadOfTimers { get; set; }
}
