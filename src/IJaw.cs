using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
/* !!!! Be careful with dependencies to acPlatform, they can make trouble with the ExportedPluginsManager !!! */

using DentalBaseDotNet;
using System.Xml.Serialization;

namespace EvreNor
{
    /// <summary>
    /// Contract for one jaw scene: teeth, parts, markup objects, articulator results, DICOM data,
    /// transformations and save state. It also exposes the events raised when these change.
    /// </summary>
    public interface IJaw
    {
        List<JawSceneHistoryToken> JawSceneHistoryTokens { get; }
        List<String> JawSceneHistoryProductInformationsForExport { get; }
        
        string ProductName { get; }

        /// <summary>
        /// Nullable, so null distinguishes a project without a matrix from one holding an identity
        /// matrix.
        /// </summary>
        Matrix4? PritaTrajectMatrixFile { get; set; }
        Matrix4? PritaTrajectMatrixFileOfFaceScan { get; set; }
        string PritaTrajectFileHashSHA256 { get; set; }

        /// <summary>
        /// Keyed by ToothPartType, with a list of teeth per key. The upper and lower jaws are kept
        /// in separate dictionaries.
        /// </summary>
        Dictionary<ToothPartType, List<Tooth>> MissingMeshsUpperjaw { get; }
        Dictionary<ToothPartType, List<Tooth>> MissingMeshsLowerjaw { get; }

        string ToothLibrary { get; }
        /// <summary>
        /// Unsigned 64-bit entries. Treat them as opaque identifiers rather than counters.
        /// </summary>
        List<ulong> JawSceneDIDHistory { get; }
        /// <summary>
        /// Newest and oldest are ends of the same history. With a single token both may refer to
        /// the same object.
        /// </summary>
        JawSceneHistoryToken JawSceneHistoryTokenNewest { get; }
        JawSceneHistoryToken JawSceneHistoryTokenOldest { get; }
        IEnumerable<JawSceneHistoryToken> JawSceneHistory { get; }

        bool DigitalImpressionScan { get; set; }


        bool BiteRegistrationRequired { get; }
        /// <summary>
        /// Separate from BiteRegistrationRequired, which does not by its name require both jaws.
        /// </summary>
        bool BiteRegistrationRequiredBothOfLowerJawAndOfUpperJaw { get; }

        bool CheckScandataIntersectionsInEditMeshs { get; set; }

        bool HasMultiDie { get; }
        bool HasReconstructionsInLowerJaw { get; }
        bool HasReconstructionsInUpperJaw { get; }
        /// <summary>
        /// Tooth number 0 is a distinct case the jaw reports on its own. Do not treat 0 as "no
        /// tooth".
        /// </summary>
        bool HasZeroToothNumber { get; }

        ToothCutViewController CutViewController { get; set; }

        System.Windows.Threading.Dispatcher Dispatcher { get; set; }

        ScreenshotsData ScreenshotsData { get; set; }
        ImplantPlanningData ImplantPlanningData { get; set; }
        bool WasLoadedInImplantPlanningMode { get; }
        bool HasImplantPlanningData { get; }
        SurgicalGuideData SurgicalGuideData { get; set; }
        bool HasSurgicalGuideData { get; }
        ModelBuilderSettings ModelBuilderSettings { get; set; }

        /// <summary>
        /// Three states: true, false and null. Code that reads only .Value throws on null.
        /// </summary>
        bool? ModelBuildingRequired { get; set; }
        
        DentalConfig.DentalApps? WasSavedInDentalAppsMode { get; set; }

        /// <summary>
        /// Each removed part is held with a System.Type. These parts are removed from the view but
        /// not yet disposed, so keep them until disposal is handled.
        /// </summary>
        List<KeyValuePair<ToothPart, System.Type>> RemovedButNotDisposedDICOMPartsFromDicomViewControlWhileApplicableProcessorWasOpen { get; }

        /// <summary>
        /// The nullable flags here keep "never set" (null) apart from an explicit false.
        /// </summary>
        bool? SmileDesignWasStartedOnce { get; set; }

        bool? ThimbleCrownWorkflowTriggeredByUser { get; set; }
        bool? OverdentureWorkflowTriggeredByUser { get; set; }
        bool? VirtualPreparationWorkflowTriggeredByUser { get; set; }
        bool? OrthoWorkflowTriggeredByUser { get; set; }

        string PatientNameForDisplay { get; }

        Vec3? AxisNasal { get; set; }
        /// <summary>
        /// Returns bool, so the caller can tell whether a stored nasal axis existed and was
        /// transformed.
        /// </summary>
        bool TransformAxisNasalIfStored(Matrix4 mat);
        Vec3 AxisOcclusalFromAllPartsUpper { get; }
        Vec3 AxisOcclusalFromAllPartsLower { get; }

        /// <summary>
        /// Distinguishes an axis taken from the matrix from one stored in AxisNasal.
        /// </summary>
        bool AxisNasalIsAssumedFromMatrix4 { get; }

        string LastSceneSavedFileName { get; set; }

        DateTime LastSceneLoadedDateTime { get; set; }
        string LastSceneLoadedFileName { get; set; }
        bool IsSceneLoaded { get; }

        List<string> UsedScanPlugins { get; }  

        /// <summary>
        /// The read-only "forced" flag stays separate from the settable NeedSaveScene. Both are
        /// nullable.
        /// </summary>
        bool? NeedSaveSceneForcedYet { get; }
        bool? NeedSaveScene { get; set; }

        bool? ErrorReportingExceptionOccured { get; set; }

        bool HasLoadedDICOMDatasetsWithIssues { get; }
        /// <summary>
        /// Null means no error-reporting exception has been recorded. First and last are equal
        /// after a single occurrence.
        /// </summary>
        DateTime? ErrorReportingExceptionOccuredLastDateTime { get; }
        DateTime? ErrorReportingExceptionOccuredFirstDateTime { get; }

        bool IsProjectOrScanDataLoadedButNoSceneFile { get; } 

        // distance to antagonist
        bool DistanceToAntagonistOpenedInCurrentSoftwareExecution { get; set; }
        bool DistanceToAntagonistOpenedAutomatically { get; set; }

        string ArticulatorResults_ArticulatorName { get; set; }
        /// <summary>
        /// Keyed by movement type, so a jaw holds at most one result per ArticulatorMovementType.
        /// SetArticulatorResult for an existing type replaces that entry.
        /// </summary>
        Dictionary<ArticulatorMovementType, ArticulatorResult> ArticulatorResults { get; }

        /// <summary>
        /// Named as temporary. Callers should not expect it to survive beyond the step that sets
        /// it.
        /// </summary>
        IRemoveIntersectionsBetweenJawScanData_Result TmpRemoveIntersectionsResults { get; set; }

        bool ArticulatorAutoRunPossible { get; }
        bool AutoArticulatorRerunRequired { get; set; }

        bool ArticulatorUseModelPartsAsScanData { get; set; }
        bool ArticulatorUseOrthoPlannedToothAsScanData { get; set; }
        bool ArticulatorHelperPlanesCheckboxChecked { get; set; }
        bool ArticulatorIgnoreSituScans { get; set; }
        bool ArticulatorIgnoreWaxupScans { get; set; }

        DateTime? LastModificationTimeProject { get; }
        
        string Notes { get; set; }

        bool SimultaneousUpperLowerModeling { get; }
        bool EvenForAntagonistOrHealthyToothWeDoModeling { get; }
        bool UpperModeling { get; }
        bool LowerModeling { get; }

        string ScanInfoFile { get; }

        string ProjectFile { get; set; }
        bool ProjectDirContainedJawMotionFilesOnLoad { get; }
        string ProjectFileOriginallyLoaded { get; set; }
        
        // 3 values:
        // 1) project file loaded atomic, e.g. "upper.4e" => true
        // 2) project dir loaded, i.e. all files inside the directory opened as a project (intended, note that lab files here) => false
        // 3) unknown state (can happen on ancient projects, can happen on project which might not load due to xml errors, etc.)
        //    (note: to be able to load just a single jaw not every 4e file available can be provided, see ToothManager.LoadingProjectOrJawParameters.ExplicitProjectFile)
        bool? IsProjectFileLoaded { get; }

        /// should not contain the filename. Example: "C:\project\TestPerson"
        string ProjectDir { get; }
        /// Example: "TestPerson"
        string ProjectName { get; }
        int IsArticulatorActive { get; set; }

        bool HasArticulatorDataAlignmentAssumed { get; }               // To have a single aligned jaw is in the past. We work with union meshes (upper+lower jaw)...
        bool HasArticulatorDataAlignmentAssumedIgnoringAntagonistType { get; } // We allow this override
        /// <summary>
        /// Nullable, unlike the two flags above. Callers must handle an unknown orientation.
        /// </summary>
        bool? HasArticulatorOrientation { get; }                       // To have a single aligned jaw is in the past. We work with union meshes (upper+lower jaw)...

        List<Tooth> Teeth { get; }                                              // all teeth in the list
        /// <summary>
        /// Three views of the same teeth: unsorted, by tooth number, and along the arch.
        /// Order-sensitive code must pick the right one.
        /// </summary>
        List<Tooth> TeethSortedInAscendingOrder { get; }
        List<Tooth> TeethSortedAlongJaw { get; }
        List<DentalMarkupObject> MarkupObjects { get; }
        Scene SceneOfFirstPart { get; }
        /// <summary>
        /// Flattened across all teeth. AllPartTypes lists the types of these parts.
        /// </summary>
        List<ToothPart> AllParts { get; }                                     // all parts of all teeth in the list
        List<ToothPartType> AllPartTypes { get; }                                     // all parts of all teeth in the list

        // jaw / tooth movement
        JawMovementData JawMovementData { get; set; }

        Jaw.DebugHelper_PartsRemovedLately m_DebugHelper_PartsRemovedLately { get; }


        // For restoring teeth when canceling a ReconstructionProcessor.
        //   With these functions, the Reconstruction Processors can backup whole teeth instead of only ToothParts.
        //   This is necessary to correctly restore the informations of teeth that are not accessible through ToothParts only.
        //   E.g. Measurement values like the stump axis parameters.
        Dictionary<int, Tooth> RemovedToothStorageForLaterRepurposing { get; }

        #region Old Access Auslese teeth
        /// <summary>
        /// Gives all Teeth from the upper jaw.
        /// </summary>
        List<Tooth> UpperTeeth { get; }
        /// <summary>
        /// Gives all Teeth from the lower jaw.
        /// </summary>
        List<Tooth> LowerTeeth { get; }

        /// <summary>
        /// Gives all Teeth from the upper jaw that have reconstructions.
        /// </summary>
        List<Tooth> UpperTeethWithReconstructions { get; }
        /// <summary>
        /// Gives all Teeth from the lower jaw that have reconstructions.
        /// </summary>
        List<Tooth> LowerTeethWithReconstructions { get; }

        /// <summary>
        /// Gives all SelectedTeeth of this Jaw.
        /// </summary>
        List<Tooth> SelectedTeeth { get; }

        /// <summary>
        /// Falls back to all teeth when nothing is selected, so it is never narrower than
        /// SelectedTeeth.
        /// </summary>
        List<Tooth> SelectedOrAllTeeth { get; }

        /// <summary>
        /// Only set when the selection has a single part info. SelectedTeethPartInfoLast keeps the
        /// most recent one.
        /// </summary>
        ObjectPartInfo SelectedTeethPartInfoIfUnique { get; }

        ObjectPartInfo SelectedTeethPartInfoLast { get; set; }

        bool ToothSelectionDisabled { get; }
        #endregion

        #region JawTransformations
        /// <summary>
        /// Upper and lower jaws each have their own transformation and change event. Changing one
        /// does not move the other.
        /// </summary>
        Matrix4 CurrentJawTransformationUpperJaw { get; set; }

        Matrix4 CurrentJawTransformationLowerJaw { get; set; }

        bool CurrentJawTransformationLowerJawActive { get; }
        bool CurrentJawTransformationUpperJawActive { get; }

        Matrix4 TiltProjectMatrix { get; set; }
        #endregion

        SceneFileDebugInformation SceneFileDebugInformation { get; }

        DicomDataSettings DicomDataSettings { get; }

        DicomInfo DicomInfo { get; set; }
        /// <summary>
        /// Set-only. The scans are read back through DicomHeadScans.
        /// </summary>
        DicomScan DicomHeadScan { set; }
        /// <summary>
        /// Scans not populated yet stay apart from DicomHeadScans, which holds only loaded scans.
        /// </summary>
        List<DicomScan> DicomScansNotPopulatedYet { get; }
        List<DicomScan> DicomHeadScans { get; }                                 // Dicom data new (only those loaded)

        bool? HasImportedImplantPlanningInformationWithPreciseRegistration { get; set; }
        object ImportedImplantPlanningInformationObject { get; set; }

        bool? HasInstalledToothModelLibraries { get; set; }

        DateTime? LastDateTimeOfWarningMessageAboutBlacklistedLibrariesInScene { get; set; }

        bool IsProstheticBiteTemplateCase { get; }
        bool IsSingleArchDentureCase { get; }
        bool IsFullDentureCase { get; }
        bool IsFullDentureOrSingleArchDentureCase { get; }
        bool IsFullDentureOrSingleArchDentureCaseOnUpperJaw { get; }
        bool IsFullDentureOrSingleArchDentureCaseOnLowerJaw { get; }

        List<ToothPart> BeforeProjectLoadDicomSurfaces { get; set; }
        /// <summary>
        /// Set-only counterpart to the list above. Removal of the last entry goes through
        /// RemoveLastBeforeProjectLoadDicomSurface.
        /// </summary>
        ToothPart BeforeProjectLoadDicomSurface { set; } // e.g. important module open w.r.t. IsModuleOpen(ApplicableProcessors.ProcessorVisibleAppModuleIdentifier.ImplantPlanning)

        // regulatory market compliance because ... "dental project regulatory market required ex-... .dpr is designed for"
        void PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCADAdd(string rm);





        void ClearMissingMeshList();
        void ClearMissingMeshListFromUpperOrLowerJaw(bool upper);
        void AddMissingMesh(ToothPartType tpt, Tooth t);
        /// <summary>
        /// Returns whether an entry for this part type and tooth was removed. The overload taking a
        /// ToothPart returns nothing.
        /// </summary>
        bool RemoveMissingMesh(ToothPartType tpt, Tooth t);
        void RemoveMissingMesh(ToothPart noLongerMissing);


        void AddJawSceneHistoryToken();
        /// <summary>
        /// The parameterless overload has the jaw build the token itself. This one appends a token
        /// built by the caller.
        /// </summary>
        void AddJawSceneHistoryToken(JawSceneHistoryToken t);

      
        event OnOpenCutViewRequestHandler OnOpenCutViewRequest;
        void RequestOpenCutView();
        
        event ToothColorChangedDelegate ToothColorChanged;
        void RaiseToothColorsChanged(Tooth t);
        
        event EventHandler OnSaveSceneStart;
        void OnSaveSceneStartInvokeEventHandler(object sender, EventArgs args);
        event EventHandler OnSaveSceneEnd;
        void OnSaveSceneEndInvokeEventHandler(object sender, EventArgs args);

        event OnCheckSaveScenePossibilityEventHandler OnCheckSaveScenePossibility;
        bool CheckSaveScenePossibility(bool preliminaryCheckWithoutRealAction);
        /// <summary>
        /// With the preliminary flag, the check only reports whether saving is possible and takes
        /// no real action. The translated message explains a false result.
        /// </summary>
        bool CheckSaveScenePossibility(out string errorMessageTranslated, bool preliminaryCheckWithoutRealAction);

        bool HasArticulatorResultsOrJawMovementPath(bool? InUpper_otherwise_lower_jaw_only);
        /// <summary>
        /// One result per movement type. Clear removes a single type, ClearArticulatorResults
        /// removes them all.
        /// </summary>
        void SetArticulatorResult(ArticulatorMovementType type, ArticulatorResult r);
        void ClearArticulatorResult(ArticulatorMovementType t);
        void ClearArticulatorResultsWithUnappliedTiltProjectMatrices();
        void ClearArticulatorResults();


        /// <summary>
        /// Returns bool, and can show an error message box, so a silent call must pass false.
        /// </summary>
        bool ProjectDirSetCurrentDirectoryToCheckWriteAccess(bool showErrorMessageBox);
        /// Used to decide what jaw the input moves are applied to: A) upper onto lower B)lower onto upper
        /// <para>
        /// In some cases a Constructor() + LoadImportedArticulator_4dx_JawsCast() sequence is executed within a single step.
        /// Hence <paramref name="ignoreExistingAutoArticulatorResults"/> was added.
        /// </para>
        bool IsArticulatorDataAlignmentAssumed(
            ModelBuilderSettings modelBuilderSettings,
            bool ignoreExistingAutoArticulatorResults = false,
            bool ignoreAntagonistType = false); // We allow this override // see // ArticulatorAutoRunUtils.IsAutomaticallyRunnableNowInDentalApp()

        void SmileVideoGeneratedVideoDataAdded();


        event SelectionChangedEventHandler OnSelectionChanged;
        event ToothPartChangedEventHandler OnToothPartChanged;
        event ToothPartChangedEventHandler OnToothPartChangedInAnyThread;
        event ToothChangedEventHandler OnToothChanged;
        
        event ArticulatorChangedEventHandler OnArticulatorResultChanged;
        event ArticulatorActiveChangedEventHandler OnArticulatorActiveChanged;
        event ImplantPlanningDataChangedEventHandler OnImplantPlanningDataChanged;
        event EventHandler OnAntagonistTypeChanged;

        /// <summary>
        /// specialToothNumberList defaults to null. Omitting it leaves the choice of teeth to the
        /// implementation.
        /// </summary>
        List<DentalMarkupObject> MarkupObjectsTransformAllToothRelated(Matrix4 mat, List<Tooth> specialToothNumberList = null);
        /// <summary>
        /// matrixToWorldAlreadySet tells the transform whether a world matrix is already in place.
        /// Passing the wrong value applies the transformation on the wrong basis.
        /// </summary>
        List<SmileDesign.Helpers.Helper> SmileDesignHelpersTransformAllToothRelated(Matrix4 mat, bool matrixToWorldAlreadySet);

        /// <summary>
        /// Enable and disable are separate calls rather than a disposable scope. An exception
        /// between them skips the disable unless a finally block makes the call.
        /// </summary>
        bool ThreadLockJawEnable();
        bool ThreadLockJawDisable();

        /// if bool? parameter is null we get all 
        List<ToothPart> AllPartsOfOneJaw(bool? InUpper_otherwise_lower_jaw_only);

        List<Tooth> AllTeethOfType(ReconstructionType type);
        /// <summary>
        /// The bool overloads pick one jaw. The bool? overloads also accept null.
        /// </summary>
        List<Tooth> AllTeethOfType(ReconstructionType type, bool onlyUpperIfTrue_otherwise_only_lower);
        List<Tooth> AllTeethOfTypes(ReconstructionTypeCollection types);
        List<Tooth> AllTeethOfTypes(ReconstructionTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower);

        List<ToothPart> AllPartsOfType(ToothPartType type);
        List<ToothPart> AllPartsOfType(ToothPartTypeCollection type);
        List<ToothPart> AllPartsOfType(ToothPartTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower);
        
        List<ToothPart> AllPartsOfTypes(ToothPartTypeCollection types);
        List<ToothPart> AllPartsOfTypes(ToothPartTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower);

        /// <summary>
        /// Parts come back in the order of the type list, not in tooth order.
        /// </summary>
        List<ToothPart> GetAllPartsByTypeOrderedByTypeList(ToothPartTypeCollection types);
        List<ToothPart> GetAllPartsByTypeOrderedByTypeList(ToothPartTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower);

        void AddMarkupObject(DentalMarkupObject dmo);
        bool RemoveMarkupObject(DentalMarkupObject dmo);
        event Jaw.OnMarkupObjectsChangedEventHandler OnMarkupObjectsChangedEvent;

        void AddTooth(Tooth t);
        void OnDeserializedSceneFile();
        void OnDeserializedSceneFileEnqueueLostToothPart(ToothPart tp);

        void RaiseOnArticulatorResultChanged(ArticulatorMovementType type);
        void RaiseOnArticulatorSaveResultsToJawCompleted();

        void RaiseOnImplantPlanningDataChanged(ImplantPlanningData oldData, ImplantPlanningData newData);

        /// <summary>
        /// WasAdded is nullable, so a change event can report added, removed or neither. Reasons
        /// defaults to Unspecified.
        /// </summary>
        void RaiseOnToothChanged(Tooth t, bool? WasAdded, ToothChangedReason Reasons = ToothChangedReason.Unspecified);

        void RaiseOnAntagonistTypeChanged();


        void RemovePart(ToothPart part);
        void RemovePart(ToothPartType type);

        void RemoveParts(List<ToothPart> parts);
        void RemoveParts(ToothPartTypeCollection partTypes);

        /// If a Tooth could not removed, it will not trigger the OnToothChanged Event correctly!
        bool RemoveTooth(Tooth t);

        /// Adds a copy of the tooth into the storage.
        bool RemovedToothStorageAdd(Tooth t, bool overwriteExisting);

        /// Delete the tooth identified by the Number from the backup list.
        bool RemovedToothStorageDelete(int toothNumber);

        /// Get the tooth identified by the Number from the backup list.
        /// Tooth is not deleted from the list, so that it can be used twice or more.
        Tooth RemovedToothStorageGet(int toothNumber, bool removeFromStorage);

        List<Tooth> UpperTeethWithReconstructionTypes(ReconstructionTypeCollection col);
        List<Tooth> LowerTeethWithReconstructionTypes(ReconstructionTypeCollection col);
        List<Tooth> TeethOfSameJaw(JawType jawType);
        List<Tooth> TeethOfSameJaw(bool? onlyUpperIfTrue_otherwise_only_lower);
        List<Tooth> TeethOfSameJaw(Tooth t);
        
        event EventHandler OnSelectedTeethPartDirectlyChangedEvent;

        void UnselectAllTeeth(bool? upper_or_otherwise_lower_only = null);
        void SelectAllTeeth(bool? upper_or_otherwise_lower_only = null);

        /// <summary>
        /// Returns IDisposable. Wrap it in a using block so selection is re-enabled even when an
        /// exception is thrown.
        /// </summary>
        IDisposable ToothSelectionDisabledLock();
        event EventHandler OnDisableToothSelectionChanged;

        List<Tooth> AntagonistsOf(Tooth t);
        bool HasAntagonistScan(bool alsoCheckForScandataOfJaw);
        
        Tooth this[int index] { get; }                                        // Index start by 0 // read only / this function is using internally at the moment
        void ToothSelectionChanged(Object source, System.EventArgs e);     /// Forwarderfunction for the Jaw Eventhandler

        void Clear();                                                        /// TESTFUNCTION ONLY
        void ToothPartChanged(object source, ChangedEventArgs e);		        /// Forwarderfunction for the Jaw Eventhandler
        void ToothNumberChanged(Object source, System.EventArgs e);		/// Forwarderfunction for the Jaw Eventhandler

        /// <summary>
        /// Returns the tooth with this number, creating it if absent. Repeated calls with one
        /// number must give the same tooth.
        /// </summary>
        Tooth GetOrCreateByNumber(int number);

        /// <summary>
        /// The reconstruction type is supplied for the create case.
        /// </summary>
        Tooth GetOrCreateByNumber(int number, ReconstructionType recoType);


        event Jaw.JawTransformChangedHandler OnCurrentJawTransformationUpperJawChanged;
        event Jaw.JawTransformChangedHandler OnCurrentJawTransformationLowerJawChanged;

        /// <summary>
        /// Takes a reason string with each tilt, so every call must state why the project is
        /// tilted.
        /// </summary>
        void TiltProject(Matrix4 rot, string Reason);
        /// <summary>
        /// Returns null when nothing is applied, so callers must check HasValue before using the
        /// matrix.
        /// </summary>
        Matrix4? ApplyUnappliedTiltProjectMatrixUsedForArticulatorResults(string reason);
        /// <summary>
        /// The out flag reports which jaw the default axis refers to.
        /// </summary>
        Vec3 GetDefaultScanDataOrientationAxis(out bool tiltProjectOnUpperJaw);
        void SetAxisOcclusalAfterTiltProject();

        /// <summary>
        /// File names are derived from the DICOM series UID, so each series gets its own
        /// registration matrix file.
        /// </summary>
        string DicomRegistrationMatrixFileNameUNC(string SeriesUID);
        bool StoreDicomRegistrationMatrix(string SeriesUID, Matrix4 mat);
        string GetDicomRegistrationMatrixFileName(string seriesUID);
        string GetDicomSeriesUIDDependentFileNamePrefix(string seriesUID);

        void RaiseOnDicomDataChanged();

        /// Don't forget your ToRight.
        void TransformDicomHeadScans(Matrix4 Q);


        /// <summary>
        /// Quadrant is a plain int, and nothing in the signature limits its range.
        /// </summary>
        List<Tooth> GetTeethByToothTerminology(Tooth.ToothTerminology terminlogy, int Quadrant);
        List<Tooth> GetTeethInQuadrant(int Quadrant);

        string FormatProjectInfoString(string format);

        void RemoveLastBeforeProjectLoadDicomSurface();

        #region SyriBex
        /// <summary>
        /// For SyriBex-SaaS
        /// </summary>
        SyriBex.OrthoDto OrthoData { get; }
        /// <summary>
        /// For SyriBex-SaaS
        /// </summary>
        SyriBex.RxFormDataModel RxFormDataModel { get; set; }
        /// <summary>
        /// For SyriBex-SaaS
        /// </summary>
        PlanningId PlanningId { get; }
        /// <summary>
        /// For SyriBex-SaaS
        /// </summary>
        bool PatientIdForSyriBexBackendOverwritten { get; set; }
        /// <summary>
        /// For SyriBex-SaaS
        /// </summary>
        string PatientIdForSyriBexBackend { get; set; }
        #endregion

        #region Smile Design
        List<SmileDesign.Helpers.SmileVideoGeneratedVideoMetaData> SmileVideoGeneratedVideoData { get; set; }
        #endregion

        string SelectedPrinterPresetInScene { get; set; }
        string SelectedMaterialPresetInScene { get; set; }
    }

    /// <summary>
    /// Alias for IModelBuilderLibraryInformation
    /// </summary>
    [welnodor.GenerateXmlSerializerInclude]
    public interface IModelBuilderLibraryEntry
    {
        /// <summary>
        /// XmlIgnore keeps XmlSerializer from writing or reading Keyword. It must come from
        /// elsewhere when an entry is deserialized.
        /// </summary>
        [XmlIgnore]
        string Keyword { get; }

    }
}
