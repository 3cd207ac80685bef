/*
 * Holds the implant-planning settings as one process-wide object whose public fields and
 * properties carry defaults that a loaded settings file can overwrite. The only instance is built
 * eagerly through the private constructor and is reached through Instance. UpdateSettingsFromFile
 * reads one file twice: first into the general Config.ApplicationSettings, then into this
 * instance. The library download URLs and their show flags resolve through a fallback chain: a
 * per-library value if one is set, else the shared library value, else the general settings'
 * abutment-matching URL. The customer ID is derived as well, choosing between the base value and
 * the CAD settings depending on the build.
 */
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using welnodor;


namespace EvreNor.ImplantPlanning
{
    [Serializable]
    [GenerateXmlSerializerIncludeAttribute]
    public class ApplicationSettingsProviderImplantPlanning : ApplicationSettingsProviderBase
    {
        /// <summary>
        /// Identifies this settings class; UpdateSettingsFromFile puts it in the set it passes to
        /// the general settings load.
        /// </summary>
        public const string Alias = "ApplicationSettingsProviderImplantPlanning";

        /// <summary>
        /// Created when the type is initialized; because the constructor is private, this is the
        /// only instance.
        /// </summary>
        private static ApplicationSettingsProviderImplantPlanning _instance = new ApplicationSettingsProviderImplantPlanning();

        /// <summary>
        /// Fields without an initializer in this class start at 0, false or null and keep that
        /// value unless a loaded settings file sets them.
        /// </summary>
        public double ImplantInsertionChannelLength; //in mm

        public double ImplantInsertionChannelDiameter; //in mm

        public bool AutomaticPanoramicCurveDetection = true;

        public bool FlipPanoramicCurveDefinitionPerspective = false;

        public bool PanoramicCurveBoneDensityOtsuMethod = false;

        public string ImplantPlanningProjectFolderPath;

        public bool SynchronizeImplantCrossViewsDefault;

        public bool PromptLoadingOfMissingOpticalScansDuringProjectLoading = true;

        public bool AllowImportOfDentalCADSceneObjectsOnProjectLoad = true;

        public bool SaveImplantPlanningViewUserArrangement;

        public bool AllowRegistration3DToolInImplantPlanning = true;

        public bool DoNotSaveSceneWhenGeneratingSurgicalGuideOutputFiles;

        public bool HideUpperImplantAxisPartWhenProstheticAxisDiffers;

        public bool AlsoDrawImplantProstheticConnectionDirectionsInSecondaryViews = false;

        public bool AlsoDrawImplantMarkerDirections = true;

        public bool EnableImportOfPanoramicCurveInformationFromDuerrDICOMData = false;
        public bool EnableImportOfNerveCanalInformationFromDuerrDICOMData = false;

        public bool ShowDefineReferenceObjectsInWizard = false;

        public bool StartImplantPlanningInInspectionMode = false;

        public bool InspectionModeStartsWithImplantPlacementByDefault = false;

        public bool AllowImportOfImplantPlanningInfoEvenIfDICOMDataIsPassed;

        public bool ShowLoadSingleToothmodelProcessorNewInWizardWhenPossible = true;

        public bool ShowWarningAboutOnlyInitiallyPlacedImplants = true;

        public bool UseInitialImplantPlacementUnderModelTeethByDefault = true;

        /// <summary>
        /// Backing field for VendorProductName; it is protected, so derived settings classes can
        /// read or replace the default.
        /// </summary>
        protected string _productnameExoplan = "exoplan";
        public override string VendorProductName
        {
            get { return _productnameExoplan; }
            set { _productnameExoplan = value; }
        }

        private string _LibraryDownloadURL = null;
        /// <summary>
        /// A value that is null, empty or only whitespace counts as unset, so the getter falls back
        /// to the general settings' AbutmentMatchingDownloadURL. Example: after setting "   " the
        /// getter still returns the general URL.
        /// </summary>
        public string LibraryDownloadURL
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_LibraryDownloadURL))
                {
                    return _LibraryDownloadURL;
                }
                return Config.ApplicationSettings.AbutmentMatchingDownloadURL;
            }
            set
            {
                // Stores the raw value without checks, so assigning an empty string restores the
                // fallback.
                _LibraryDownloadURL = value;
            }
        }

        /// <summary>
        /// Serves as the value of the three per-library show flags below while their own nullable
        /// fields are null.
        /// </summary>
        public bool ShowLibraryDownloadURL = true;

        public string ViewDirectionAxisAfterDicomLoad = "y";

        public string TopDirectionAxisAfterDicomLoad = "z";

        public int PanoramaCurveThicknessSliderMaxValue = 40; // [mm]

        public bool EnableJawBoneSegmentationWorkflow = true;

        public string ImplantPlanningSceneAlternativeDicomPath = null;

        public bool AlsoSaveImplantPlanningOutputDataToArchiveFolder = false;

        public bool ShowImplantInImplantCrossViewsAs3DSurface = false;

        public double MasterGuideClearanceHeight = 25.0;

        public bool AlwaysPromptForDensityReferenceDefinition = false;
        public bool LoadRecentlyUsedDensityValuesAsSuggestedValues = false;

        public double DefaultSuggestionDensityTissue;
        public double DefaultSuggestionDensityBone;
        public double DefaultSuggestionDensityEnamel;
        public double DefaultSuggestionDensityThreshold;

        public bool BoneDensityReferenceDefinitionEndShowOnlyNotification = false;

        public int MinDurationInMinutesUntilNextWarningMessageAboutInitiallyPlacedImplants = 60;

        public double DefineReferenceObjectsSphereControlPointsOpacity = 1;

        public bool DefineJawPlaneManually = false;

        public int DefaultDICOMAlignmentWorkflow = 0;

        public int BestFitMaxIterations;

        public double RegisterDicomProcessorFalseColorMaxDistance;

        public double RegisterDicomProcessor3PointRegistrationMarkerRadius;

        public double ImplantPlanningImplantWidgetScaleFactor = 0.15;

        public double ImplantPlanningImplantWidgetPositionOffsetOcclusal = 5;

        public int RemoveMeshComponentsFromExtractedProsthesisMeshWithLessThanThisNumberOfVertices = 10000;

        public int MinimumTriangleCountForMeshSimplificationOfExtractedProsthesisMesh = 200000;

        public bool DisableDistanceVisualizationUpdateDuringManualAlignment = false;

        public double ManualAlignmentStepSizeSliderDefaultMinValue = 0.1;
        public double ManualAlignmentStepSizeSliderDefaultMaxValue = 3.0;
        public double ManualAlignmentStepSizeSliderDefaultSmallChangeValueRotation = 0.1;
        public double ManualAlignmentStepSizeSliderDefaultSmallChangeValueTranslation = 0.01;
        public double ManualAlignmentStepSizeSliderDefaultValue = 0.2;
        public int ManualAlignmentStepSizeSliderDefaultDecimalsRotation = 1;
        public int ManualAlignmentStepSizeSliderDefaultDecimalsTranslation = 2;

        public bool RegisterDicomProcessorUseAutomaticAlignmentMethodAsDefault = true;

        public bool RegisterDicomProcessorPerformBFRAfterAutomaticAlignmentAsDefault = true;

        public string LoadDicomProsthesisUpperJaw;

        public string LoadDicomProsthesisLowerJaw;

        public string AdaBoostClassificatorForARADefaultFileName = "AdaBoost_cusps.classificator";

        public double MaxNerveDiameter; // in mm

        public double CriticalMatchingErrorBetweenPatientAndProsthesisMarkers = 10;

        public bool StartMarkerDetectionAutomatically = true;

        public bool StartAlignmentAfterMarkerDetection = true;

        public double CurveCutViewDefaultStepSize;

        public double CurveCutViewMaxStepSize = 30;

        public double NerveCanalControlPointRadius = 0.5;

        public double ImplantPositioningArrowRadiusToLengthRatio;

        public double ImplantPlanningInitialSafetyDistanceImplants; // in mm

        public double ImplantPlanningInitialSafetyDistanceAnchorPins; // in mm

        public bool ShowSafetyDistancesWhenChangingDistanceValue = false;

        public bool DisableImplantPositioningWidgets = false;

        public bool AllowParallelizationContextMenuForOtherApplicableImplants;

        public bool UseTopReferencePointAsPivotPointForParallelizationAroundPivotPoint;

        public bool SuppressOptimizedParallelizationCalculationForParallelizingProstheticDirection;

        public bool ShowInactiveImplantsWhenPlacingNewImplant = true;

        public double ImplantPlanningViewOutlineThickness = 1.0; // in mm

        public double StepSizeInReportCrosssectionalImages = 0.6; // in mm

        public int OffscreenScenesPoolSize = 5;

        public bool SpaceRulerArrowDrawStyle = true;

        public bool CutIntersectingAreasBetweenStackedGuidesByDefault = true;

        public int CutTargetForStackableGuideIntersectionsByDefault = 2;

        public double QualityParameterForMeshSimplificationForMountConnectors = 0.06;

        public double MaxEdgeLengthToCollapseParameterForMeshSimplificationForMountConnectors = 0.6;

        public double SurgicalGuideAddRemoveStructureManualRotationValue = 15.0;

        public double DistanceFromTopPartForWindowStructuresInPlacementPreview = 1.5; // in mm

        public string SurgicalGuideTextAttachmentDefaultTextFormatString = "%f %l";

        public double SurgicalGuideModelAttachmentMinimumWallThicknessForSocketComponent = 0.1;

        public bool ExtractSurgicalGuideBottomProcessorUseAutoDetection = true;

        public double SurgicalGuideTopMaxDistanceToExtractedProsthesisMesh = 5.0;

        public double SurgicalGuideTopMeshVsSplineBoundingBoxLengthMaxRatio = 5;

        public bool CutOutProstheticAccessFromProstheticGuideDuringMerge = true;

        public double CutOutProstheticAccessFromProstheticGuideDuringMergeDiameterScaleFactor = 1.3;

        public double CutOutProstheticAccessFromProstheticGuideDuringMergeLengthScaleFactor = 2.0;

        public bool SurgicalGuideOutputManagerSaveModifiedBaseMeshIfNoProsthesis = true;

        public bool EnableProsthesisMeshEditingToolsInExtractSurgicalGuideBottomProcessor = true;

        public double ToothPartRenderDepthOffsetProsthesisBottom = 0.1;

        public int JawBoneSegmentationMinimumTriangleCount = 25000;

        public int SinusSegmentationMinimumTriangleCount = 1000;

        public bool SurgicalProtocolGenerateFullDrillSequencePagesIfPossible = true;

        public bool GenerateAccumulatedOutputMesh;

        public bool GenerateNerveOutputMeshs;

        public bool GenerateInsertionChannelMeshs;

        public bool AddImplantOutputMeshsToScene = false;

        public bool DisplaySafetyDistanceInReportCrosssectionalImages = false;

        public bool DisplayBoneLevelInReportCrosssectionalImages = false;

        public bool HideSignatureFieldOnCoverPageOfImplantPlanningReport;

        /// <summary>
        /// Whether the text field for the signature shall be hidden in the top view surgical guide report output 
        /// </summary>
        public bool HideSignatureFieldOnCoverPageOfSurgicalGuideReport;

        public bool DisplayImplantAxesInReportCrosssectionalImages;

        /// <summary>
        /// XmlSerializer consults a ShouldSerialize method named after a member; because this one
        /// returns false, the password is never written when the settings are serialized to XML.
        /// </summary>
        public bool ShouldSerializeImplantPlanningZipFilePassword(){return false;}

        /// <summary>
        /// NonSerialized also keeps the field out of binary serialization.
        /// </summary>
        [NonSerialized]
        public string ImplantPlanningZipFilePassword;

        public string ImplantPlanningArchivePath;

        public bool ImplantPlanningZipFileUseAes256 = false;

        public int DualScanDefaultWorkflow = 0;

        public bool ForceAlwaysCylinderAsMountConnector = false;

        public bool SurgicalGuideAddRemoveStructuresProcessorShowPrinterPresetsTab = false;

        public bool ApplySmoothingOnDualScanExtractedProsthesisBottomBeforeMerging = false;

        public bool CreateFixationGuideByDefault;

        public bool SurgicalGuideShowAdaptionTabInFreeformMergedProcessor = false;

        public bool SurgicalGuidePillarsProcessorShowClearanceHeightSlider;

        public string _ImplantLibraryDownloadURL = null;
        /// <summary>
        /// Returns its own value when that has non-whitespace text, otherwise LibraryDownloadURL,
        /// which may fall back further. Example: when both this field and _LibraryDownloadURL are
        /// blank, the result is the general AbutmentMatchingDownloadURL.
        /// </summary>
        public string ImplantLibraryDownloadURL
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_ImplantLibraryDownloadURL))
                {
                    return _ImplantLibraryDownloadURL;
                }
                return LibraryDownloadURL;
            }
            set
            {
                _ImplantLibraryDownloadURL = value;
            }
        }

        /// <summary>
        /// Null means not set and makes ShowImplantLibraryDownloadURL follow
        /// ShowLibraryDownloadURL. The property setter can only store true or false, so going back
        /// to null requires assigning this field directly.
        /// </summary>
        public  bool? _ShowImplantLibraryDownloadURL = null;
        /// <summary>
        /// Example: with the field false and ShowLibraryDownloadURL true the getter returns false;
        /// with the field null it returns true.
        /// </summary>
        public bool ShowImplantLibraryDownloadURL
        {
            get
            {
                return _ShowImplantLibraryDownloadURL ?? ShowLibraryDownloadURL;
            }
            set
            {
                _ShowImplantLibraryDownloadURL = value;
            }
        }

        public double AnchorPinPositioningInitialDepth; // in mm

        public string _AnchorPinLibraryDownloadURL = null;
        /// <summary>
        /// Resolves the anchor pin URL the same way as ImplantLibraryDownloadURL: its own
        /// non-whitespace value first, then LibraryDownloadURL.
        /// </summary>
        public string AnchorPinLibraryDownloadURL
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_AnchorPinLibraryDownloadURL))
                {
                    return _AnchorPinLibraryDownloadURL;
                }
                return LibraryDownloadURL;
            }
            set
            {
                _AnchorPinLibraryDownloadURL = value;
            }
        }

        public bool? _ShowAnchorPinLibraryDownloadURL = null;
        /// <summary>
        /// Inherits from ShowLibraryDownloadURL while the nullable field is null, like the implant
        /// flag.
        /// </summary>
        public bool ShowAnchorPinLibraryDownloadURL
        {
            get
            {
                return _ShowAnchorPinLibraryDownloadURL ?? ShowLibraryDownloadURL;
            }
            set
            {
                _ShowAnchorPinLibraryDownloadURL = value;
            }
        }

        public string _SleeveLibraryDownloadURL = null;
        /// <summary>
        /// Resolves the sleeve URL the same way: its own non-whitespace value first, then
        /// LibraryDownloadURL.
        /// </summary>
        public string SleeveLibraryDownloadURL
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_SleeveLibraryDownloadURL))
                {
                    return _SleeveLibraryDownloadURL;
                }
                return LibraryDownloadURL;
            }
            set
            {
                _SleeveLibraryDownloadURL = value;
            }
        }

        public bool? _ShowSleeveLibraryDownloadURL = null;
        /// <summary>
        /// Inherits from ShowLibraryDownloadURL while the nullable field is null.
        /// </summary>
        public bool ShowSleeveLibraryDownloadURL
        {
            get
            {
                return _ShowSleeveLibraryDownloadURL ?? ShowLibraryDownloadURL;
            }
            set
            {
                _ShowSleeveLibraryDownloadURL = value;
            }
        }

        public bool SecondaryViewShowGridDefault;

        /// <summary>
        /// Getter only. When BuildInfo.BuildNumberDay is nonzero, the CAD settings' CustomerID is
        /// returned regardless of the base value. When it is 0, the base value wins, and the CAD
        /// value is used only if the base yields null. Example: with day 0, base 7 and CAD 3 the
        /// result is 7; with a nonzero day it is 3.
        /// </summary>
        public override int? ApplicationSettingCustomerID {
            get
            {
                var operatorID = ApplicationSettingsProviderCAD.CustomerID;
                return (DentalConfig.BuildInfo.BuildNumberDay != 0)
                        ? operatorID
                        : base.ApplicationSettingCustomerID ?? operatorID;
            }
        }


        /// <summary>
        /// Private, so _instance stays the only object; DynamicFileRetrieverDisabled is set after
        /// the base constructor has run.
        /// </summary>
        private ApplicationSettingsProviderImplantPlanning()
            : base()
        {
            DynamicFileRetrieverDisabled = true;
        }

        public static ApplicationSettingsProviderImplantPlanning Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Loads one file in two passes, first into the general Config.ApplicationSettings with a
        /// set holding this class's Alias, then into this singleton with the final flag set to
        /// true. The general settings are updated before the implant-planning ones.
        /// </summary>
        public static void UpdateSettingsFromFile(string path)
        {
            ApplicationSettingsProviderBase.LoadOrUpdateApplicationSettings(path, Config.ApplicationSettings, null, null, new HashSet<string> { Alias });
            LoadOrUpdateApplicationSettings(path, Instance, null, null, null, true);
        }

        /// <summary>
        /// Returns a fixed file name for this provider's user settings; it is not derived from
        /// Alias.
        /// </summary>
        override public String UserSettingsFileName
        {
            get { return "usersettings-implantplanning.xml"; }
        }
    }
}
