using System;
using System.Collections.Generic;
using System.Linq;
using DentalConfig;
using GalaSoft.MvvmLight;
using DentalBaseDotNet;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;

namespace EvreNor
{
    /// <summary>
    /// Contract for one patient's jaw pair: teeth and parts of both jaws, scene history,
    /// articulator results, DICOM data, transformations and selection, with events for their
    /// changes.
    /// </summary>
    public interface IJaw
    {
        /// <summary>
        /// The scene history is given both as a list here and as an enumerable below, with newest
        /// and oldest shortcuts.
        /// </summary>
        List<JawSceneHistoryToken> JawSceneHistoryTokens { get; }
        List<String> JawSceneHistoryProductInformationsForExport { get; }
        String ProductName { get; }
        /// <summary>
        /// Nullable, so null stands for no project matrix having been read; callers must check
        /// HasValue before use.
        /// </summary>
        Matrix4? PritaTrajectMatrixFile { get; set; }
        Matrix4? PritaTrajectMatrixFileOfFaceScan { get; set; }
        string PritaTrajectFileHashSHA256 { get; set; }

        #region missing

        /// <summary>
        /// Here missing Surfaces were stored according to the tooth position.
        /// Important Note: It is getting cleared after save and load of the scene file. It is only stored in Memory.
        /// Please use JawSceneHistoryMissingList for missing entries.
        /// </summary>
        Dictionary<ToothPartType, List<Tooth>> MissingMeshsUpperjaw { get; }
        /// <summary>
        /// Same as MissingMeshsUpperjaw for the lower jaw: kept in memory only and emptied by save
        /// and load.
        /// </summary>
        Dictionary<ToothPartType, List<Tooth>> MissingMeshsLowerjaw { get; }

        #endregion

        #region JawSceneHistory
        /// <summary>
        /// Beim Speichern und Öffnen von Dental-Projektordnern wird hier (so) der Libraryname des Projekts gespeichert.
        /// Library-folder-name-based project files (old format with only directory information for Libraryinformation)
        /// do not store the library information and library version. For such project files this String should stay empty.
        /// </summary>
        String ToothLibrary { get; }
        /// <summary>
        /// Die in der lokalen Gala-History gespeicherte DID des Patienten wird hier (so) gespeichert.
        /// </summary>
        List<ulong> JawSceneDIDHistory { get; }
        /// <summary>
        /// The newest and oldest history tokens; with an empty history, what these return is left
        /// to the implementation.
        /// </summary>
        JawSceneHistoryToken JawSceneHistoryTokenNewest { get; }
        JawSceneHistoryToken JawSceneHistoryTokenOldest { get; }
        IEnumerable<JawSceneHistoryToken> JawSceneHistory { get; }
        #endregion // JawSceneHistory

        bool DigitalImpressionScan { get; set; }
        /// <summary>
        /// Bool wird von ToothSurfaceChanger.SwapTypes und vom EditMesh beim Sanden verwendet.
        /// </summary>
        bool BiteRegistrationRequired { get; }

        /// <summary>
        /// Bool wird von ToothSurfaceChanger.SwapTypes und vom EditMesh beim Sanden verwendet.
        /// Wenn nur oben oder nur unten benötigt wird (null scendaten fehlt) dann ist false.
        /// Wird beim Backtransform gleicher Kiefer unverändert-Option abgefragt.
        /// </summary>
        bool BiteRegistrationRequiredBothOfLowerJawAndOfUpperJaw { get; }

        bool CheckScandataIntersectionsInEditMeshs { get; set; }

        /// <summary>
        /// Special observer of this method: <see cref="EnsureMultiDieNames"/>.
        /// </summary>
        bool HasMultiDie { get; }

        /// <summary>
        /// Im laufenden Betrieb ohne Save and Load kann es hier false sein, obwohl ich Reconstructions im Unerkiefer habe. Dann muss das Flag mit hilfe von NeedRecalcZwangsurbiss gesetzt werden.
        /// </summary>
        bool HasReconstructionsInLowerJaw { get; }

        /// <summary>
        /// Im laufenden Betrieb ohne Save and Load kann es hier false sein, obwohl ich Reconstructions im Oberkiefer habe. Dann muss das Flag mit hilfe von NeedRecalcZwangsurbiss gesetzt werden.
        /// </summary>
        bool HasReconstructionsInUpperJaw { get; }

        /// <summary>
        /// True when some tooth carries number 0; FDI numbers never use 0, so such a tooth needs
        /// special handling.
        /// </summary>
        bool HasZeroToothNumber { get; }
        ToothCutViewController CutViewController { get; set; }
        /// <summary>
        /// The WPF dispatcher; changes to bound objects must go through it when made from a worker
        /// thread.
        /// </summary>
        Dispatcher Dispatcher { get; set; }
        ScreenshotsData ScreenshotsData { get; set; }
        ImplantPlanningData ImplantPlanningData { get; set; }
        bool WasLoadedInImplantPlanningMode { get; }
        /// <summary>
        /// Checks for planning data without reading the property, which may be null.
        /// </summary>
        bool HasImplantPlanningData { get; }
        SurgicalGuideData SurgicalGuideData { get; set; }
        bool HasSurgicalGuideData { get; }
        ModelBuilderSettings ModelBuilderSettings { get; set; }

        /// <summary>
        /// <br/>null : undefined
        /// <br/>false: No Modeling required. --> TransformManager possible without first or second welnodor Zip.
        /// <br/>true: Modeling required. --> TransformManager required First or Second WelnodorZip.
        /// <br/> flag can change if Old Welnodor NC mode is activated.
        /// </summary>
        bool? ModelBuildingRequired { get; set; }
        /// <summary>
        /// Nullable: null stands for a scene saved before this value was stored, or not saved at
        /// all.
        /// </summary>
        DentalApps? WasSavedInDentalAppsMode { get; set; }
        /// <summary>
        /// Parts taken out of the DICOM view while a processor was open but not yet disposed;
        /// whoever takes them from here owns their disposal.
        /// </summary>
        List<KeyValuePair<ToothPart, Type>> RemovedButNotDisposedDICOMPartsFromDicomViewControlWhileApplicableProcessorWasOpen { get; }
        /// <summary>
        /// These workflow flags are tri-state: null means unknown, for example from an older scene,
        /// and is different from false.
        /// </summary>
        bool? SmileDesignWasStartedOnce { get; set; }
        bool? ThimbleCrownWorkflowTriggeredByUser { get; set; }
        bool? OverdentureWorkflowTriggeredByUser { get; set; }
        bool? VirtualPreparationWorkflowTriggeredByUser { get; set; }
        bool? OrthoWorkflowTriggeredByUser { get; set; }
        string PatientNameForDisplay { get; }

        /// <summary>
        /// Links to a situs matrix file and wasn't transformed yet.
        /// </summary>
        Vec3? AxisNasal { get; set; }
        /// <summary>
        /// returns false if not properly present in json file, otherwise true.
        /// </summary>
        bool TransformAxisNasalIfStored(Matrix4 mat);
        /// <summary>
        /// Occlusal axes worked out from all parts of each jaw, read only, and so computed from the
        /// current parts.
        /// </summary>
        Vec3 AxisOcclusalFromAllPartsUpper { get; }
        Vec3 AxisOcclusalFromAllPartsLower { get; }
        /// <summary>
        /// True when AxisNasal was not stored and is taken from the matrix instead.
        /// </summary>
        bool AxisNasalIsAssumedFromMatrix4 { get; }

        /// <summary>
        /// Saved and loaded file names are kept apart, so a scene loaded from one file and saved to
        /// another keeps both.
        /// </summary>
        String LastSceneSavedFileName { get; set;}
        DateTime LastSceneLoadedDateTime { get; set; }
        string LastSceneLoadedFileName { get; set; }

        /// <summary>
        /// <see cref="LastSceneLoadedFileName"/>
        /// </summary>
        bool IsSceneLoaded { get; }
        
        List<String> UsedScanPlugins { get; }
        /// <summary>
        /// Nullable, so null means no answer yet, apart from true and false.
        /// </summary>
        bool? NeedSaveSceneForcedYet { get; }
        bool? NeedSaveScene { get; set; }
        bool? ErrorReportingExceptionOccured { get; set; }
        bool HasLoadedDICOMDatasetsWithIssues { get; }
        /// <summary>
        /// Only the first and last time of an error report are kept, not each one; both are null
        /// until one occurs.
        /// </summary>
        DateTime? ErrorReportingExceptionOccuredLastDateTime { get; }
        DateTime? ErrorReportingExceptionOccuredFirstDateTime { get; }
        bool IsProjectOrScanDataLoadedButNoSceneFile { get; }
        /// <summary>
        /// Wird nur gesetzt, wenn der Menü-Punkt aufgerufen wird.
        /// Ein Restart bewirkt hier keine Änderung in diesem Attribut.
        /// </summary>
        bool DistanceToAntagonistOpenedInCurrentSoftwareExecution { get; set; }
        /// <summary>
        /// Tells an automatic opening apart from one by the user, which
        /// DistanceToAntagonistOpenedInCurrentSoftwareExecution tracks.
        /// </summary>
        bool DistanceToAntagonistOpenedAutomatically { get; set; }
        String ArticulatorResults_ArticulatorName { get; set; }

        /// <summary>
        /// Keyed by movement type, so there is at most one result per type; ClearArticulatorResult
        /// sets entries to null, so values may be null.
        /// </summary>
        Dictionary<ArticulatorMovementType, ArticulatorResult> ArticulatorResults { get; }
        /// <see cref="IRemoveIntersectionsBetweenJawScanData_Result"/>
        IRemoveIntersectionsBetweenJawScanData_Result TmpRemoveIntersectionsResults { get; set; }
        /// <summary>
        /// Read only, it tells whether an automatic run can start; AutoArticulatorRerunRequired is
        /// settable and marks that one must.
        /// </summary>
        bool ArticulatorAutoRunPossible { get; }
        bool AutoArticulatorRerunRequired { get; set; }

        /// <summary>
        /// Diese Einstellung wird bei jedem Öffnen des Distanz zu Antagonist-Editors aus den Teilen gesetzt und bei OK gespeichert.
        /// Diese Option wird immer verwendet, wenn eine Article Result Jaw Motion Date vorhanden ist.
        /// 
        /// Achtung: Es wird aktuell nur durch die Verwendung einer scene mit presettings default leer. D.h. wenn Welnodor
        /// alle oder ZwangsBiss entfernt wurden muss eine scene gespeichert und geladen werden oder eine neu scene geöffnet werden.      
        /// </summary>
        bool ArticulatorUseModelPartsAsScanData { get; set; }
        bool ArticulatorUseOrthoPlannedToothAsScanData { get; set; }
        bool ArticulatorHelperPlanesCheckboxChecked { get; set; }
        bool ArticulatorIgnoreSituScans { get; set; }
        bool ArticulatorIgnoreWaxupScans { get; set; }
        DateTime? LastModificationTimeProject { get; }
        String Notes { get; set; }
        bool SimultaneousUpperLowerModeling { get; }
        bool EvenForAntagonistOrHealthyToothWeDoModeling { get; }
        bool UpperModeling { get; }
        bool LowerModeling { get; }

        /// <summary>
        /// This path points to the directory, that contain the exodata.xml file.
        /// This file is needed to read, whether a scan part is an LeftInfraOcclusalMeasuring... or RightInfra...Measuring
        /// Scandata, because the Situmodell requires this information.
        /// </summary>
        String ScanInfoFile { get; }
        /// <summary>
        /// ProjectFile can be changed after loading, while ProjectFileOriginallyLoaded keeps the
        /// file first opened.
        /// </summary>
        String ProjectFile { get; set; }
        bool ProjectDirContainedJawMotionFilesOnLoad { get; }
        String ProjectFileOriginallyLoaded { get; set; }
        /// <summary>
        /// Nullable: null when no project load has been attempted, false for scan data loaded
        /// without a project file.
        /// </summary>
        bool? IsProjectFileLoaded { get; }
        String ProjectDir { get; }
        String ProjectName { get; }
        /// <summary>
        /// Default is value 1, "Artikulator aktiv".
        /// <para/>
        /// Wird von FileName_ArticulatorOrientation-Property abgefragt und manuell in Address_ArticulatorOrientation verändert.
        /// </summary>
        int IsArticulatorActive { get; set; }
        /// <summary>
        /// Plain bool next to the nullable HasArticulatorOrientation, where null means the
        /// orientation is not known.
        /// </summary>
        bool HasArticulatorDataAlignmentAssumed { get; }
        bool? HasArticulatorOrientation { get; }
        List<Tooth> Teeth { get; }
        /// <summary>
        /// Three views of the same teeth: in stored order, by ascending tooth number, and along the
        /// arch.
        /// </summary>
        List<Tooth> TeethSortedInAscendingOrder { get; }
        List<Tooth> TeethSortedAlongJaw { get; }
        List<DentalMarkupObject> MarkupObjects { get; }
        Scene SceneOfFirstPart { get; }
        /// <summary>
        /// The parts of all teeth in both jaws.
        /// </summary>
        List<ToothPart> AllParts { get; }
        List<ToothPartType> AllPartTypes { get; }
        /// <summary>
        /// Die Vorschau-Tastatur-Infos unten links.
        /// </summary>
        JawMovementData JawMovementData { get; set; }
        /// <summary>
        /// Named like a field but declared as a property; it exposes the debug record of parts
        /// removed lately.
        /// </summary>
        Jaw.DebugHelper_PartsRemovedLately m_DebugHelper_PartsRemovedLately { get; }

        /// <summary>
        /// Wird verwendet im Scenenlade-Vorgang, damit tiefer liegende Algorithmen auf Zähne im Storage Zugriff haben.
        /// </summary>
        Dictionary<int, Tooth> RemovedToothStorageForLaterRepurposing { get; }
        /// <summary>
        /// The teeth split by jaw; the same teeth appear in Teeth.
        /// </summary>
        List<Tooth> UpperTeeth { get; }
        List<Tooth> LowerTeeth { get; }

        List<Tooth> UpperTeethWithReconstructions { get; }
        List<Tooth> LowerTeethWithReconstructions { get; }
        List<Tooth> SelectedTeeth { get; }
        /// <summary>
        /// Falls back to all teeth when nothing is selected, so the list is never empty while the
        /// jaw has teeth.
        /// </summary>
        List<Tooth> SelectedOrAllTeeth { get; }
        /// <summary>
        /// Set only when all selected teeth share one part info; otherwise expect null.
        /// </summary>
        ObjectPartInfo SelectedTeethPartInfoIfUnique { get; }
        ObjectPartInfo SelectedTeethPartInfoLast { get; set; }

        /// <summary>
        /// Set by ToothSelectionDisabledLock while a lock is held.
        /// </summary>
        bool ToothSelectionDisabled { get; }

        /// <summary>
        /// Per-jaw transforms; changes raise OnCurrentJawTransformationUpperJawChanged or
        /// OnCurrentJawTransformationLowerJawChanged.
        /// </summary>
        Matrix4 CurrentJawTransformationUpperJaw { get; set; }
        Matrix4 CurrentJawTransformationLowerJaw { get; set; }
        //Wird im ApplicationController verwendet.
        bool CurrentJawTransformationLowerJawActive { get; }
        //Wird im ApplicationController verwendet.
        bool CurrentJawTransformationUpperJawActive { get; }
        /// <summary>
        /// Matrix of the project tilt; ClearArticulatorResultsWithUnappliedTiltProjectMatrices and
        /// ApplyUnappliedTiltProjectMatrixUsedForArticulatorResults deal with results whose tilt is
        /// not yet applied.
        /// </summary>
        Matrix4 TiltProjectMatrix { get; set; }
        SceneFileDebugInformation SceneFileDebugInformation { get; }

        /// <summary>
        /// DICOM settings and info; head scans yet to be populated are held apart from loaded ones.
        /// </summary>
        DicomDataSettings DicomDataSettings { get; }
        DicomInfo DicomInfo { get; set; }
        /// <summary>
        /// Setter only: assigning adds one head scan, and DicomHeadScans returns the list.
        /// </summary>
        DicomScan DicomHeadScan { set; }
        List<DicomScan> DicomScansNotPopulatedYet { get; }
        List<DicomScan> DicomHeadScans { get; }

        /// <summary>
        /// Null stands for not yet checked, apart from false.
        /// </summary>
        bool? HasImportedImplantPlanningInformationWithPreciseRegistration { get; set; }
        object ImportedImplantPlanningInformationObject { get; set; }
        bool? HasInstalledToothModelLibraries { get; set; }
        DateTime? LastDateTimeOfWarningMessageAboutBlacklistedLibrariesInScene { get; set; }
        /// <summary>
        /// IsFullDentureOrSingleArchDentureCase joins the two checks above; the OnUpperJaw and
        /// OnLowerJaw forms limit it to one jaw.
        /// </summary>
        bool IsSingleArchDentureCase { get; }
        bool IsFullDentureCase { get; }
        bool IsFullDentureOrSingleArchDentureCase { get; }
        bool IsFullDentureOrSingleArchDentureCaseOnUpperJaw { get; }
        bool IsFullDentureOrSingleArchDentureCaseOnLowerJaw { get; }
        List<ToothPart> BeforeProjectLoadDicomSurfaces { get; set; }
        /// <summary>
        /// Setter only, like DicomHeadScan: adds one surface to BeforeProjectLoadDicomSurfaces;
        /// RemoveLastBeforeProjectLoadDicomSurface undoes the last one.
        /// </summary>
        ToothPart BeforeProjectLoadDicomSurface { set; }

        /// <summary>
        /// Adds a regulatory market requirement for abutment CAD; the string is the entry to add.
        /// </summary>
        void PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCADAdd(String rm);

        // ist nur von aussen in die class missing zu drücken.
        void ClearMissingMeshList();
        /// <summary>
        /// true clears the upper jaw list and false the lower.
        /// </summary>
        void ClearMissingMeshListFromUpperOrLowerJaw(bool upper);
        void AddMissingMesh(ToothPartType tpt, Tooth t);
        /// <summary>
        /// ist nur von aussen in die class missing zu drücken.
        /// </summary>
        bool RemoveMissingMesh(ToothPartType tpt, Tooth t);
        /// <summary>
        /// Scene file version 4.1.39 or lower entfaellt.
        /// For a scene file version  with format less than 4.1.40, this method uses
        /// reflection and operates this way:
        /// WithSceneFileGreaterEqualThan4_1_39_5_2=null does not check any toothnumber.
        /// WithSceneFileGreaterEqualThan4_1_39_5_2=true checks that toothNumber's tooth and noLongerMissing's tooth have both the same toothnumber.
        /// WithSceneFileGreaterEqualThan4_1_39_5_2=false checks that toothNumber's tooth and noLongerMissing's tooth have both the same grand+tooth number.
        /// <para/>
        /// Purpose is to allow deletions selected even if versions of scene files differed in storing a grand spooth
        /// with toothnumber set or not set in a toothPart.
        /// </summary>
        /// <param name="noLongerMissing"></param>
        void RemoveMissingMesh(ToothPart noLongerMissing);
        /// <summary>
        /// The no-argument form builds a token from the current state; the other adds the one
        /// given.
        /// </summary>
        void AddJawSceneHistoryToken();
        void AddJawSceneHistoryToken(JawSceneHistoryToken t);
        event OnOpenCutViewRequestHandler OnOpenCutViewRequest;
        void RequestOpenCutView();
        event ToothColorChangedDelegate ToothColorChanged;
        void RaiseToothColorsChanged(Tooth t);
        event EventHandler OnSaveSceneStart;
        /// <summary>
        /// These invoke methods raise the save start and end events, so saving code must call both,
        /// start before end.
        /// </summary>
        void OnSaveSceneStartInvokeEventHandler(object sender, EventArgs args);
        event EventHandler OnSaveSceneEnd;
        void OnSaveSceneEndInvokeEventHandler(object sender, EventArgs args);
        event OnCheckSaveScenePossibilityEventHandler OnCheckSaveScenePossibility;
        /// <summary>
        /// With preliminaryCheckWithoutRealAction true, only the possibility is checked and no
        /// action is taken; the second form also returns a translated error text.
        /// </summary>
        bool CheckSaveScenePossibility(bool preliminaryCheckWithoutRealAction);
        bool CheckSaveScenePossibility(out String errorMessageTranslated, bool preliminaryCheckWithoutRealAction);
        /// <summary>
        /// null checks both jaws, true the upper only and false the lower only.
        /// </summary>
        bool HasArticulatorResultsOrJawMovementPath(bool? InUpper_otherwise_lower_jaw_only);
        void SetArticulatorResult(ArticulatorMovementType type, ArticulatorResult r);
        /// <summary>
        /// setzt Articualtor-Ergebnis-AttributeEinträge in der Map auf null.
        /// </summary>
        /// <param name="t"></param>
        void ClearArticulatorResult(ArticulatorMovementType t);
        /// <summary>
        /// Clears only the results that rest on tilt matrices not yet applied, leaving the others.
        /// </summary>
        void ClearArticulatorResultsWithUnappliedTiltProjectMatrices();
        void ClearArticulatorResults();
        /// <summary>
        /// CD in den Verechnisssen-Pfad und prüft ob äußerlich ein Schreibzugriff vom Dotnet-Framework per Exception erkannt werden kann.
        /// </summary>
        /// <param name="showErrorMessageBox"></param>
        bool ProjectDirSetCurrentDirectoryToCheckWriteAccess(bool showErrorMessageBox);

        bool IsArticulatorDataAlignmentAssumed(ModelBuilderSettings modelBuilderSettings);

        event SelectionChangedEventHandler OnSelectionChanged;
        event ToothPartChangedEventHandler OnToothPartChanged;
        event ToothPartChangedEventHandler OnToothPartChangedInAnyThread;
        event ToothChangedEventHandler OnToothChanged;

        event ArticulatorChangedEventHandler OnArticulatorResultChanged; // Wird aktuell nicht in Dental verwendet.
        
        event ImplantPlanningDataChangedEventHandler OnImplantPlanningDataChanged;
        
        event EventHandler OnAntagonistTypeChanged;

        /// <summary>
        /// The optional list limits the transform to those teeth; null means all teeth.
        /// </summary>
        List<DentalMarkupObject> MarkupObjectsTransformAllToothRelated(Matrix4 mat, List<Tooth> specialToothNumberList = null);
        /// <summary>
        /// matrixToWorldAlreadySet tells the helpers not to apply the world matrix a second time.
        /// </summary>
        List<SmileDesign.Helpers.Helper> SmileDesignHelpersTransformAllToothRelated(Matrix4 mat, bool matrixToWorldAlreadySet);
        /// <summary>
        /// Enable and Disable come in pairs; call Disable for each successful Enable so the jaw
        /// lock is released.
        /// </summary>
        bool ThreadLockJawEnable();
        bool ThreadLockJawDisable();
        /// <summary>
        /// null gives both jaws, true the upper and false the lower.
        /// </summary>
        List<ToothPart> AllPartsOfOneJaw(bool? InUpper_otherwise_lower_jaw_only);
        List<Tooth> AllTeethOfType(ReconstructionType type);
        List<Tooth> AllTeethOfType(ReconstructionType type, bool onlyUpperIfTrue_otherwise_only_lower);
        /// <summary>
        /// Gibt Liste mit allen Zähnen im Projekt, die dem im Parameter enstprechenden Rekonstruktions-Typ haben.
        /// </summary>
        /// <param name="types"></param>
        List<Tooth> AllTeethOfTypes(ReconstructionTypeCollection types);
        /// <summary>
        /// Gibt Liste mit allen Zähnen, die dem im Parameter enstprechenden Rekonstruktions-Typ haben.
        /// </summary>
        /// <param name="types"></param>
        /// <param name="onlyUpperIfTrue_otherwise_only_lower"></param>
        List<Tooth> AllTeethOfTypes(ReconstructionTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower);
        /// <summary>
        /// The single-type and collection forms return parts of both jaws; the forms with a
        /// nullable bool limit by jaw.
        /// </summary>
        List<ToothPart> AllPartsOfType(ToothPartType type);
        List<ToothPart> AllPartsOfType(ToothPartTypeCollection type);
        List<ToothPart> AllPartsOfType(ToothPartTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower);
        /// <summary>
        /// no parameter -> upper and lower jaw will be looked for types.
        /// </summary>
        /// <param name="types"></param>
        List<ToothPart> AllPartsOfTypes(ToothPartTypeCollection types);
        List<ToothPart> AllPartsOfTypes(ToothPartTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower);
        /// <summary>
        /// Diese Methode liefert auch gleich alle Teile in de Reihenfolge aus <see cref="types"/>, damit die Darstellung ohne Z-verschiebungen im Betrachter-Viewport 3 stimmt.
        /// <see cref="Tooth.GetAllPartsByTypeOrderedByTypeList"/>
        /// </summary>
        List<ToothPart> GetAllPartsByTypeOrderedByTypeList(ToothPartTypeCollection types);
        /// <summary>
        /// <see cref="Tooth.GetAllPartsByTypeOrderedByTypeList"/>
        /// </summary>
        List<ToothPart> GetAllPartsByTypeOrderedByTypeList(ToothPartTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower);
        /// <summary>
        /// RemoveMarkupObject does not dispose the object; the caller still owns it after removal.
        /// </summary>
        void AddMarkupObject(DentalMarkupObject dmo);
        /// <summary>
        /// Removes from list by isn't disposing object.
        /// </summary>
        /// <param name="dmo"></param>
        bool RemoveMarkupObject(DentalMarkupObject dmo);
        event Jaw.OnMarkupObjectsChangedEventHandler OnMarkupObjectsChangedEvent;
        void AddTooth(Tooth t);
        /// <summary>
        /// Called after deserializing a scene; lost parts queued through
        /// OnDeserializedSceneFileEnqueueLostToothPart are dealt with then.
        /// </summary>
        void OnDeserializedSceneFile();
        void OnDeserializedSceneFileEnqueueLostToothPart(ToothPart tp);
        void RaiseOnArticulatorResultChanged(ArticulatorMovementType type);
        void RaiseOnArticulatorSaveResultsToJawCompleted();
        void RaiseOnImplantPlanningDataChanged(ImplantPlanningData oldData, ImplantPlanningData newData);
        /// <summary>
        /// WasAdded: true for added, false for removed, null when the tooth only changed.
        /// </summary>
        void RaiseOnToothChanged(Tooth t, bool? WasAdded, ToothChangedReason Reasons = ToothChangedReason.Unspecified);
        void RaiseOnAntagonistTypeChanged();
        void RemovePart(ToothPart part);
        void RemovePart(ToothPartType type);
        /// <summary>
        /// Entfernt von all diesen Zähnen die Teile des ToothParts-Typs.
        /// </summary>
        void RemoveParts(List<ToothPart> parts);
        /// <summary>
        /// Entfernt von all diesen Zähnen die Teile des ToothPartType-Typs.
        /// </summary>
        void RemoveParts(ToothPartTypeCollection partTypes);
        /// <summary>
        /// Removing a tooth does not store it; call RemovedToothStorageAdd so it can be reused
        /// later.
        /// </summary>
        bool RemoveTooth(Tooth t);
        /// <summary>
        /// Keyed by tooth number, so one stored tooth per number; with overwriteExisting false an
        /// existing entry for that number stays.
        /// </summary>
        bool RemovedToothStorageAdd(Tooth t, bool overwriteExisting);
        /// <summary>
        /// Zugriff ist dauerhaft.
        /// </summary>
        bool RemovedToothStorageDelete(int toothNumber);
        /// <param name="toothNumber"></param>
        /// <param name="removeFromStorage">Über <see cref="RemovedToothStorageDelete"/> kann der storage wieder gelöscht werden, wenn dieser Zugriff nur temporär sein soll.</param>
        Tooth RemovedToothStorageGet(int toothNumber, bool removeFromStorage);
        /// <summary>
        /// if 0 items return null.
        /// </summary>
        /// <param name="col"></param>
        List<Tooth> UpperTeethWithReconstructionTypes(ReconstructionTypeCollection col);
        /// <summary>
        /// Like the upper jaw form: returns null, not an empty list, when no tooth matches.
        /// </summary>
        List<Tooth> LowerTeethWithReconstructionTypes(ReconstructionTypeCollection col);
        /// <summary>
        /// Gibt die Zähne im gleichen Kiefer wie t zurück.
        /// </summary>
        /// <param name="onlyUpperIfTrue_otherwise_only_lower"></param>
        List<Tooth> TeethOfSameJaw(bool? onlyUpperIfTrue_otherwise_only_lower);
        /// <summary>
        /// This overload takes the jaw from t; the nullable form selects both jaws with null.
        /// </summary>
        List<Tooth> TeethOfSameJaw(Tooth t);
        event EventHandler OnSelectedTeethPartDirectlyChangedEvent;
        //Wird hier während der Laufzeit eventuell von DM3 aufgerufen.
        void UnselectAllTeeth(bool? upper_or_otherwise_lower_only = null);
        /// <summary>
        /// null selects or unselects both jaws; true the upper jaw only, false the lower jaw only.
        /// </summary>
        void SelectAllTeeth(bool? upper_or_otherwise_lower_only = null);
        /// <summary>
        /// Entzieht der Main-Scene den Focus und setzt ToothSelectionDisabled.
        /// Am Ende der Verwendung bitte immer disposen.
        /// </summary>
        IDisposable ToothSelectionDisabledLock();
        /// <summary>
        /// Raised when the selection lock from ToothSelectionDisabledLock is taken or released.
        /// </summary>
        event EventHandler OnDisableToothSelectionChanged;
        /// <summary>
        /// Returns a list, as one tooth can face more than one antagonist.
        /// </summary>
        List<Tooth> AntagonistsOf(Tooth t);
        /// <summary>
        /// With alsoCheckForScandataOfJaw true, scan data of the opposite jaw counts as well.
        /// </summary>
        bool HasAntagonistScan(bool alsoCheckForScandataOfJaw);
        /// <summary>
        /// Indexer; whether index is a list position or a tooth number is not stated here.
        /// </summary>
        Tooth this[int index] { get; }
        void ToothSelectionChanged(object source, EventArgs e);
        /// <summary>
        /// Entfernt nur alle Zähne und ablegt Teile aus diesem Kiefer, ohne ein OnDeserializationResetEvent auszulösen.
        /// </summary>
        void Clear();
        void ToothPartChanged(object source, ChangedEventArgs e);
        void ToothNumberChanged(object source, EventArgs e);

        /// <summary>
        /// Never returns null for a number: a missing tooth is created, and the second form sets
        /// its reconstruction type.
        /// </summary>
        Tooth GetOrCreateByNumber(int number);
        Tooth GetOrCreateByNumber(int number, ReconstructionType recoType);
        event Jaw.JawTransformChangedHandler OnCurrentJawTransformationUpperJawChanged;
        event Jaw.JawTransformChangedHandler OnCurrentJawTransformationLowerJawChanged;

        /// <summary>
        /// The Reason text goes with the tilt;
        /// ApplyUnappliedTiltProjectMatrixUsedForArticulatorResults applies a held tilt and returns
        /// null if none was held.
        /// </summary>
        void TiltProject(Matrix4 rot, String Reason);
        /// <summary>
        /// returns mat or null.
        /// </summary>
        Matrix4? ApplyUnappliedTiltProjectMatrixUsedForArticulatorResults(String reason);
        /// <summary>
        /// To support if orientation of ScanData for Adapter there does not exist a 100% trusted orientation
        /// for creation of Dental-Schrauben-Adapters e.g. in welnodor. We assume axis of modells and not Dental-Schrauben-Adapter model.
        /// <para/> -1 for upper jaw -> axis is (0.0, -1.0, 0.0)
        /// <para/> 1 for lower jaw -> axis is (0.0, 1.0, 0.0)
        /// <para/>  0 for not defined.
        /// <para/> OrthoParts counted also.
        /// </summary>
        Vec3 GetDefaultScanDataOrientationAxis(out bool tiltProjectOnUpperJaw);
        
        /// <summary>
        /// Recomputes the occlusal axis after a tilt; call it after TiltProject so the axis matches
        /// the new orientation.
        /// </summary>
        void SetAxisOcclusalAfterTiltProject();

        /// <summary>
        /// Registration matrix files are named per DICOM series UID, so each series keeps its own
        /// matrix.
        /// </summary>
        String DicomRegistrationMatrixFileNameUNC(String SeriesUID);
        bool StoreDicomRegistrationMatrix(String SeriesUID, Matrix4 mat);
        String GetDicomRegistrationMatrixFileName(string seriesUID);
        string GetDicomSeriesUIDDependentFileNamePrefix(string seriesUID);
        void RaiseOnDicomDataChanged();

        /// <summary>
        /// Applies Q to all head scans together, so they stay aligned with one another.
        /// </summary>
        void TransformDicomHeadScans(Matrix4 Q);

        /// <summary>
        /// Quadrant follows FDI numbering, 1 to 4.
        /// </summary>
        List<Tooth> GetTeethByToothTerminology(Tooth.ToothTerminology terminlogy, int Quadrant);
        List<Tooth> GetTeethInQuadrant(int Quadrant);
        String FormatProjectInfoString(String format);
        void RemoveLastBeforeProjectLoadDicomSurface();
        EvreNor.SyriBex.OrthoDto OrthoData { get; }
        string SelectedPrinterPresetInScene { get; set; }
        string SelectedMaterialPresetInScene { get; set; }
    }
}
