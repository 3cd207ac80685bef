/*
 * Holds the implant-planning application settings in one instance, created when the class is first
 * used and reached through Instance. Its public fields carry their defaults and are marked for XML
 * serializer generation. Library download URLs and their show flags come from optional
 * underscore-prefixed overrides. An empty URL override falls back to the general library URL and
 * then to the abutment matching URL from the main settings. UpdateSettingsFromFile reads one file
 * into the main application settings first and then into this instance, and the zip password is
 * kept out of the written settings.
 */
using DentalConfig;
using welnodor;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;


namespace EvreNor.ImplantPlanning {
    [Serializable]
    [GenerateXmlSerializerInclude]
    public class ApplicationSettingsProviderImplantPlanning : ApplicationSettingsProviderBase {

        #region Hardcoded Extendible Settings

        /// <summary>
        /// Backs VendorProductName. Being protected, it is also reachable from subclasses.
        /// </summary>
        protected string _productnameExoplan = "exoplan";

        #endregion

        #region Hardcoded Fixed Settings

        /// <summary>
        /// Hides the base Alias. UpdateSettingsFromFile passes it in a name set when loading the
        /// main application settings.
        /// </summary>
        public new const string Alias = "ApplicationSettingsProviderImplantPlanning";

        #endregion

        #region Normal StoredProperties

        public double ImplantInsertionChannelLength;
        public double ImplantInsertionChannelDiameter;

        public bool FlipPanoramicCurveDefinitionPerspective;

        public bool PanoramicCurveBoneDensityOtsuMethod;
        /// <summary>
        /// Fields with initializers keep these defaults until a loaded settings file overrides
        /// them. Fields without initializers start at their type default: false, 0 or null.
        /// </summary>
        public bool AutomaticPanoramicCurveDetection = true;
        public bool SkipLoadingOfOpticalScansOnDefault;
        public string ImplantPlanningProjectFolderPath;

        public bool AllowImportOfDentalCADSceneObjectsOnProjectLoad = true;

        public bool AllowRegistration3DToolInImplantPlanning = true;

        public bool SynchronizeImplantCrossViewsDefault;

        public bool SaveImplantPlanningViewUserArrangement;

        public int DeleteOutputFilesAfterAlteringSleeveSetup;
        public bool DoNotSaveSceneWhenGeneratingSurgicalGuideOutputFiles;
        public bool HideUpperImplantAxisPartWhenProstheticAxisDiffers;
        public bool AlsoDrawImplantProstheticConnectionDirectionsInSecondaryViews;
        public bool AlsoDrawImplantMarkerDirections = true;
        public int DualScanDefaultWorkflow;

        public bool EnableImportOfPanoramicCurveInformationFromDuerrDICOMData;

        public bool EnableImportOfNerveCanalInformationFromDuerrDICOMData;

        public bool StartImplantPlanningInInspectionMode;
        public bool InspectionModeStartsWithImplantPlacementByDefault;

        public bool AllowImportOfImplantPlanningInfoEvenIfDICOMDataIsPassed;

        /// <summary>
        /// Optional override. When it is null or whitespace, LibraryDownloadURL falls back to the
        /// main settings' abutment matching URL.
        /// </summary>
        private string _LibraryDownloadURL;
        /// <summary>
        /// Used by each library show flag whose nullable override is left null.
        /// </summary>
        public bool ShowLibraryDownloadURL = true;

        public string ImplantPlanningSceneAlternativeDicomPath;

        public bool AlsoSaveImplantPlanningOutputDataToArchiveFolder;

        public string ViewDirectionAxisAfterDicomLoad = "y";
        public string TopDirectionAxisAfterDicomLoad = "z";

        public bool ShowImplantInImplantCrossViewsAs3DSurface;

        public bool AlwaysPromptForDensityReferenceDefinition;

        public int PanoramaCurveThicknessSliderMaxValue = 40;

        public bool LoadRecentlyUsedDensityValuesAsSuggestedValues;

        public double DefaultSuggestionDensityTissue;
        public double DefaultSuggestionDensityBone;
        public double DefaultSuggestionDensityEnamel;
        public double DefaultSuggestionDensityThreshold;

        public bool BoneDensityReferenceDefinitionEndShowOnlyNotification;

        public bool DefineJawPlaneManually;

        public int DefaultDICOMAlignmentWorkflow;

        public int BestFitIterations;

        public double RegisterDicomProcessorFalseColorMaxDistance;

        public double RegisterDicomProcessor3PointRegistrationMarkerRadius;

        public bool DisableDistanceVisualizationUpdateDuringManualAlignment;

        public string LoadDicomProsthesisUpperJaw;

        public string LoadDicomProsthesisLowerJaw;

        public int RemoveMeshComponentsFromExtractedProsthesisMeshWithLessThanThisNumberOfVertices = 10000;

        public int MinimumTriangleCountForMeshSimplificationOfExtractedProsthesisMesh = 200000;

        public double MaxNerveDiameter;

        public double ManualAlignmentStepSizeSliderDefaultMinValue = 0.1;
        public double ManualAlignmentStepSizeSliderDefaultMaxValue = 3;

        public double ManualAlignmentStepSizeSliderDefaultSmallChangeValueRotation = 0.1;
        public double ManualAlignmentStepSizeSliderDefaultSmallChangeValueTranslation = 0.01;

        public double ManualAlignmentStepSizeSliderDefaultValue = 0.2;

        public int ManualAlignmentStepSizeSliderDefaultDecimalsRotation = 1;
        public int ManualAlignmentStepSizeSliderDefaultDecimalsTranslation = 2;

        public double CriticalMatchingErrorBetweenPatientAndProsthesisMarkers = 10;

        public bool StartMarkerDetectionAutomatically = true;
        public bool StartAlignmentAfterMarkerDetection = true;

        public double CurveCutViewMaxStepSize = 30;
        public double CurveCutViewDefaultStepSize;

        public double NerveCanalControlPointRadius = 0.5;

        public bool ShowInactiveImplantsWhenPlacingNewImplant = true;

        public double ImplantPositioningArrowRadiusToLengthRatio;

        public double ImplantPlanningInitialSafetyDistance;

        public bool ShowSafetyDistancesWhenChangingDistanceValue;

        public bool DisableImplantPositioningWidgets;

        public bool AllowParallelizationContextMenuForOtherApplicableImplants;

        public bool UseTopReferencePointAsPivotPointForParallelizationAroundPivotPoint;

        public bool SuppressOptimizedParallelizationCalculationForParallelizingProstheticDirection;

        /// <summary>
        /// The underscore fields are the stored overrides, and the unprefixed properties below
        /// resolve them. A null show flag means that ShowLibraryDownloadURL is used, which is not
        /// the same as an explicit false.
        /// </summary>
        public string _ImplantLibraryDownloadURL;
        public bool? _ShowImplantLibraryDownloadURL;

        public double AnchorPinPositioningInitialDepth;

        public string _AnchorPinLibraryDownloadURL;
        public bool? _ShowAnchorPinLibraryDownloadURL;

        public string _SleeveLibraryDownloadURL;
        public bool? _ShowSleeveLibraryDownloadURL;

        public double ImplantPlanningViewOutlineThickness = 1;

        public double StepSizeInReportCrosssectionalImages = 0.6;

        public bool SpaceRulerArrowDrawStyle = true;

        public bool SecondaryViewShowGridDefault;

        /// <summary>
        /// [NonSerialized] keeps it out of formatter serialization, and
        /// ShouldSerializeImplantPlanningZipFilePassword keeps it out of XML output, so it is not
        /// written with the other settings.
        /// </summary>
        [NonSerialized]
        public string ImplantPlanningZipFilePassword;

        public string ImplantPlanningArchivePath;

        public bool GenerateAccumulatedOutputMesh;
        public bool GenerateNerveOutputMeshs;
        public bool GenerateInsertionChannelMeshs;
        public bool AddImplantOutputMeshsToScene;

        public double QualityParameterForMeshSimplificationForMountConnectors = 0.06;
        public double MaxEdgeLengthToCollapseParameterForMeshSimplificationForMountConnectors = 0.6;

        public bool DisplaySafetyDistanceInReportCrosssectionalImages;

        public bool DisplayBoneLevelInReportCrosssectionalImages;

        public bool HideSignatureFieldOnCoverPageOfImplantPlanningReport;

        public bool ForceAlwaysCylinderAsMountConnector;

        public double SurgicalGuideAddRemoveStructureManualRotationValue = 15;

        public double DistanceFromTopPartForWindowStructuresInPlacementPreview = 1.5;

        public double SurgicalGuideTopMaxDistanceToExtractedProsthesisMesh = 5;

        public bool ApplySmoothingOnDualScanExtractedProsthesisBottomBeforeMerging;

        public bool SurgicalGuideOutputManagerSaveModifiedBaseMeshIfNoProsthesis = true;

        public int DefaultFixationGuideWorkflowOption;

        public bool SurgicalGuideShowAdaptionTabInFreeformMergedProcessor;

        public bool EnableProsthesisMeshEditingToolsInExtractSurgicalGuideBottomProcessor = true;

        public bool HideSignatureFieldOnCoverPageOfSurgicalGuideReport;

        public bool SurgicalProtocolGenerateFullDrillSequencePagesIfPossible = true;

        #endregion

        #region Override

        public override string VendorProductName {
            get { return this._productnameExoplan; }
            set { this._productnameExoplan = value; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Private, so Instance remains the only object. DynamicFileRetrieverDisabled is set before
        /// any settings can be loaded into it.
        /// </summary>
        private ApplicationSettingsProviderImplantPlanning() {
            DynamicFileRetrieverDisabled = true;
        }
        #endregion

        #region Singleton

        /// <summary>
        /// Created by the static initializer, so the instance already holds the field defaults
        /// before UpdateSettingsFromFile fills it.
        /// </summary>
        private static ApplicationSettingsProviderImplantPlanning _instance = new ApplicationSettingsProviderImplantPlanning();

        public static ApplicationSettingsProviderImplantPlanning Instance => _instance;

        #endregion

        #region Advanced serializer functions

        /// <summary>
        /// XmlSerializer consults ShouldSerialize methods named after a member; returning false
        /// leaves the password out of the written XML.
        /// </summary>
        public bool ShouldSerializeImplantPlanningZipFilePassword() {
            return false;
        }
        #endregion

        #region Fixed settings derived from _ prefixed equivalents

        /// <summary>
        /// For example, with _LibraryDownloadURL set to ' ', the getter returns
        /// Config.ApplicationSettings.AbutmentMatchingDownloadURL. The setter stores the value
        /// unchanged.
        /// </summary>
        public new string LibraryDownloadURL { get => String.IsNullOrWhiteSpace(_LibraryDownloadURL) ? Config.ApplicationSettings.AbutmentMatchingDownloadURL : _LibraryDownloadURL; set => _LibraryDownloadURL = value; }

        /// <summary>
        /// Resolves in two steps: an empty implant override falls back to LibraryDownloadURL, which
        /// may in turn fall back to the abutment matching URL. The anchor-pin and sleeve URLs below
        /// resolve the same way.
        /// </summary>
        public string ImplantLibraryDownloadURL { get => String.IsNullOrWhiteSpace(_ImplantLibraryDownloadURL) ? LibraryDownloadURL : _ImplantLibraryDownloadURL; set => _ImplantLibraryDownloadURL = value; }
        /// <summary>
        /// An explicit true or false wins. Null uses ShowLibraryDownloadURL, which defaults to
        /// true. The anchor-pin and sleeve flags work the same way.
        /// </summary>
        public new bool ShowImplantLibraryDownloadURL { get => this._ShowImplantLibraryDownloadURL ?? ShowLibraryDownloadURL;
            set => this._ShowImplantLibraryDownloadURL = value; }

        public string AnchorPinLibraryDownloadURL { get => String.IsNullOrWhiteSpace(_AnchorPinLibraryDownloadURL) ? LibraryDownloadURL : _AnchorPinLibraryDownloadURL; set => _AnchorPinLibraryDownloadURL = value; }
        public new bool ShowAnchorPinLibraryDownloadURL { get => this._ShowAnchorPinLibraryDownloadURL ?? ShowLibraryDownloadURL;
            set => this._ShowAnchorPinLibraryDownloadURL = value; }

        public string SleeveLibraryDownloadURL { get => String.IsNullOrWhiteSpace(_SleeveLibraryDownloadURL) ? LibraryDownloadURL : _SleeveLibraryDownloadURL; set => _SleeveLibraryDownloadURL = value; }
        public new bool ShowSleeveLibraryDownloadURL { get => this._ShowSleeveLibraryDownloadURL ?? ShowLibraryDownloadURL;
            set => this._ShowSleeveLibraryDownloadURL = value; }
        #endregion

        /// <summary>
        /// Loads the same file twice. The first call fills the main Config.ApplicationSettings with
        /// this provider's Alias in the name set, and the second fills this instance. The two calls
        /// also differ in their final flag.
        /// </summary>
        public static void UpdateSettingsFromFile(string path) {
            LoadOrUpdateApplicationSettings(path, Config.ApplicationSettings, null, null, new HashSet<string>() { Alias }, false);
            LoadOrUpdateApplicationSettings(path, ApplicationSettingsProviderImplantPlanning.Instance, null, null, null, true);
        }

        /// <summary>
        /// Fixed file name for this provider's user settings; it cannot be changed through a
        /// setter.
        /// </summary>
        public override string UserSettingsFileName {
            get {
                return "usersettings-implantplanning.xml";
            }
        }
    }
}
