/*
 * Holds the state of one dental case: the teeth of the upper and lower arch with their tooth
 * parts, plus project file paths, patient and practice data, articulator results, DICOM scans,
 * implant planning, smile design and ortho settings. The teeth live in m_Teeth. Its lock guards
 * the tooth list and the removed-tooth storage, and it is the same object that ThreadLockJawEnable
 * and ThreadLockJawDisable hold. Most queries take the locked copy returned by Teeth, walk each
 * tooth's Parts and skip parts already collected, because one part can belong to several teeth.
 * Tooth events are subscribed in AddTooth, subscribed again in OnDeserialized because
 * NonSerialized fields and events are not restored, and forwarded through the jaw's own events,
 * often posted to the jaw's Dispatcher. TiltProject rotates all parts, axes, markups, DICOM scans
 * and scene views by one matrix and discards articulator results that depend on the old
 * orientation.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Globalization;
using System.Collections;
using DentalBaseDotNet;
using System.Diagnostics;
using EnumerableExtensions;

namespace EvreNor
{
    /// <summary>
    /// This class represents the sets of teeth opposing an arch shaped path
    /// an possibly antagonist jaw information. Note that teeth here are not restricted to the
    /// actual physical teeth of a patients jaw. It may also contain e.g. abutments, models of teeth,
    /// gum, grinding templates, or arbitrary visiualizations (keyword genericVisualizations).
    /// <para/>
    /// Instances are mainly created by factory methods of the 'Scene' class or
    /// saved / loaded from scene files.
    /// </summary>
    [Serializable]
    public class Jaw : IJaw
    {
        public PritaTrajectReaderVersionDescriptor? PritaTrajectReaderVersionDescriptor;
        public EvreNorSoftwareVersionConstraint PritaTrajectSoftwareVersionConstraint;
        public string PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCAD;
        public int ExportConstructionInfoCount;
        public bool? WasCreatedWithLoadJawInsteadOfLoadProject;
        /// <summary>
        /// Null means "not set explicitly": DigitalImpressionScan then derives the value from
        /// AntagonistType. OnDeserialized can force it to true through an application setting.
        /// </summary>
        private bool? _DigitalImpressionScan;
        public bool? TiltProjectRequired;
        public AntagonistType AntagonistType;
        public string AntagonistTypeNameFromProjectFile;

        /// <summary>
        /// Teeth that lack a mesh, grouped by the part type that is missing. AddMissingMesh picks
        /// the upper or the lower dictionary from the tooth's IsUpper, and a tooth whose IsUpper is
        /// null goes to the lower one.
        /// </summary>
        private Dictionary<ToothPartType, List<Tooth>> _missingFromUpperjaw = new Dictionary<ToothPartType, List<Tooth>>();
        private Dictionary<ToothPartType, List<Tooth>> _missingFromLowerjaw = new Dictionary<ToothPartType, List<Tooth>>();

        /// <summary>
        /// Builds a comma-separated list of the load-time file hashes of the unsegmented, denture
        /// and antagonist scan parts. The teeth are visited in extended tooth-number order, so the
        /// same set of parts always yields the same string.
        /// </summary>
        public string HashFromFileOnLoadOfUnsegmentedJawsScans
        {
            get
            {
                // One scan part is usually shared by many teeth, so this set makes sure each
                // part's hash is read only once.
                HashSet<ToothPart> wProcessed = new HashSet<ToothPart>();
                ToothPartTypeCollection wTypes = ToothPartTypeCollection.Unsegmented.Join(ToothPartType.DentureScan).Join(ToothPartType.Antagonist);
                string ret = "";
                // Sorting by the extended tooth number makes the order of the hashes independent
                // of the order in which the teeth were added.
                foreach (Tooth t in this.Teeth.OrderBy(x => Tooth.TOOTH_NUMBER_TO_EXTENDED(x.ToothNumber)))
                {
                    ToothPart tp = t.GetPartByType(wTypes);
                    // HashSet.Add returns false for a part that was already handled through an
                    // earlier tooth, so that part is skipped.
                    if (tp == null || !wProcessed.Add(tp)) continue;
                    try
                    {
                        string wHash = tp.HashFromFileOnLoad;
                        // Example: hashes "a1" and then "b2" give "a1,b2". A blank hash is
                        // skipped. A hash that already occurs anywhere in the string is also
                        // skipped, because the check is a substring test on ret, not a comparison
                        // of whole entries.
                        if (string.IsNullOrWhiteSpace(wHash) || ret.Contains(wHash)) continue;
                        if (ret.Length > 0) ret += ",";
                        ret += wHash;
                    }
                    catch (Exception e)
                    {
                        // The failure is reported and the loop continues, so one part that cannot
                        // produce a hash does not drop the hashes of the other parts.
                        DentalConfig.ErrorReporting.HandleException(e, true);
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Replaces both dictionaries with new empty ones instead of clearing them. The copies
        /// returned earlier by MissingMeshsUpperjaw and MissingMeshsLowerjaw are not affected.
        /// </summary>
        public void ClearMissingMeshList()
        {
            _missingFromUpperjaw = new Dictionary<ToothPartType, List<Tooth>>();
            _missingFromLowerjaw = new Dictionary<ToothPartType, List<Tooth>>();
        }
        public void ClearMissingMeshListFromUpperOrLowerJaw(bool upper)
        {
            if (upper)
                _missingFromUpperjaw = new Dictionary<ToothPartType, List<Tooth>>();
            else
                _missingFromLowerjaw = new Dictionary<ToothPartType, List<Tooth>>();
        }
        /// <summary>
        /// Clears a list of teeth in _missingFromUpperjaw or _missingFromLowerjaw that corresponds to the given ToothPartType.
        /// </summary>
        /// <returns>
        /// If a TeethList was removed returns true, otherwise false.
        /// </returns>
        public bool ClearMissingMeshListFromUpperOrLowerJawOfPartType(bool upper, ToothPartType tpt)
        {
            // Dictionary.Remove returns false when no list exists for that part type, so the
            // result tells whether anything was dropped. The null checks guard dictionaries that
            // were never initialized.
            if (upper)
            {
                if (_missingFromUpperjaw != null)
                    return _missingFromUpperjaw.Remove(tpt);
            }
            else
            {
                if (_missingFromLowerjaw != null)
                    return _missingFromLowerjaw.Remove(tpt);
            }
            return false;
        }



        /// <summary>
        /// A dictionary with key ToothPartType and value list of teeth that contains all missing meshes in upperjaw.
        /// </summary>
        public Dictionary<ToothPartType, List<Tooth>> MissingMeshsUpperjaw
        {
            // Returns a new dictionary, but the List<Tooth> values are the same instances as the
            // stored ones, so adding or removing teeth in a returned list changes the jaw's own
            // state.
            get { return new Dictionary<ToothPartType, List<Tooth>>(_missingFromUpperjaw); }
        }

        /// <summary>
        /// A dictionary with key ToothPartType and value list of teeth that contains all missing meshes in lowerjaw.
        /// </summary>
        public Dictionary<ToothPartType, List<Tooth>> MissingMeshsLowerjaw
        {
            get { return new Dictionary<ToothPartType, List<Tooth>>(_missingFromLowerjaw); }
        }

        /// <summary>
        /// A tooth is filed under the upper jaw only when IsUpper is true, and is never stored
        /// twice under the same part type. Example: a lower tooth added twice for the same type
        /// leaves a one-element list.
        /// </summary>
        public void AddMissingMesh(ToothPartType tpt, Tooth t)
        {
            var wList = (t.IsUpper ?? false) ? _missingFromUpperjaw : _missingFromLowerjaw;

            if (!wList.ContainsKey(tpt))
            {
                var list = new List<Tooth>();
                wList[tpt] = list;
            }
            if (wList[tpt].Contains(t))
            {
                return;
            }

            wList[tpt].Add(t);
        }

        /// <summary>
        /// Returns true only when the tooth was actually in the list. A list that becomes empty is
        /// removed, so ContainsKey keeps meaning "at least one tooth is missing this part type".
        /// </summary>
        public bool RemoveMissingMesh(ToothPartType tpt, Tooth t)
        {
            var wListDictionary = (t.IsUpper ?? false) ? _missingFromUpperjaw : _missingFromLowerjaw;
            if (wListDictionary.ContainsKey(tpt))
            {
                var wList = wListDictionary[tpt];
                if (wList != null && wList.Remove(t))
                {
                    if (wList.Count == 0)
                    {
                        wListDictionary.Remove(tpt);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A part may span teeth of both jaws, so each of its teeth is removed from the upper and
        /// from the lower list of the part's type. Lists left empty are removed afterwards, as in
        /// the other overload.
        /// </summary>
        public void RemoveMissingMesh(ToothPart noLongerMissing)
        {
            foreach (var t in noLongerMissing.Teeth)
            {
                if (this._missingFromLowerjaw.ContainsKey(noLongerMissing.PartType))
                {
                    this._missingFromLowerjaw[noLongerMissing.PartType].Remove(t);
                }
                if (this._missingFromUpperjaw.ContainsKey(noLongerMissing.PartType))
                {
                    this._missingFromUpperjaw[noLongerMissing.PartType].Remove(t);
                }
            }
            if (this._missingFromLowerjaw.ContainsKey(noLongerMissing.PartType) && this._missingFromLowerjaw[noLongerMissing.PartType].Count == 0)
            {
                this._missingFromLowerjaw.Remove(noLongerMissing.PartType);
            }
            if (this._missingFromUpperjaw.ContainsKey(noLongerMissing.PartType) && this._missingFromUpperjaw[noLongerMissing.PartType].Count == 0)
            {
                this._missingFromUpperjaw.Remove(noLongerMissing.PartType);
            }
        }

        /// <summary>
        /// One token per creation and per load of the jaw, in chronological order (newest last).
        /// The list object itself is used as the lock, and the getters treat a null list as empty.
        /// </summary>
        private List<JawSceneHistoryToken> _JawSceneHistory = new List<JawSceneHistoryToken>();

        /// <summary>
        /// The selected device printer preset and material preset used in the current scene.
        /// </summary>
        public string SelectedPrinterPresetInScene { get; set; }
        public string SelectedMaterialPresetInScene { get; set; }
        /// <summary>
        /// Returns a copy, so callers cannot change the stored history through it.
        /// </summary>
        public List<JawSceneHistoryToken> JawSceneHistoryTokens => _JawSceneHistory == null ? new List<JawSceneHistoryToken>() : new List<JawSceneHistoryToken>(_JawSceneHistory);
        public List<string> JawSceneHistoryProductInformationsForExport
        {
            get
            {
                List<string> ret = new List<string>();
                if (_JawSceneHistory == null) return ret;
                foreach (var wToken in this._JawSceneHistory)
                {
                    var t = wToken;
                    // Example entry: EngineBuild(5),ModernUI(True),DevType(x),ProductName(P). A
                    // ")" inside the development type is replaced by "_" so it cannot close the
                    // DevType field early. Identical entries from several tokens are listed once.
                    string wAdd = "EngineBuild(" + t.EngineBuild.ToString() + ")," +
                                "ModernUI(" + t.IsModernUI.ToString() + ")," +
                                "DevType(" + t.DevelopmentTypeForDisplay.Replace(")", "_") + ")," +
                                "ProductName(" + t.ProductName + ")";
                    if (!ret.Contains(wAdd))
                        ret.Add(wAdd);
                }
                return ret;
            }
        }

        /// <summary>
        /// Reads the newest token, which is the default token value when the history is empty.
        /// </summary>
        public string ProductName => this.JawSceneHistoryTokenNewest.ProductName;

        public void AddJawSceneHistoryToken()
        {
            // Creates a fresh token through JawSceneHistoryToken.NewToken; OnDeserialized calls
            // this on every load.
            AddJawSceneHistoryToken(JawSceneHistoryToken.NewToken);
        }

        public void AddJawSceneHistoryToken(JawSceneHistoryToken t)
        {
            if (_JawSceneHistory == null)
            {
                _JawSceneHistory = new List<JawSceneHistoryToken>();
            }
            lock (_JawSceneHistory)
            {
                // A token without a save time is stamped with the jaw's LastSceneSaveDateTime,
                // which OnSerializingMethod sets when the scene is written.
                if (t.DateLastSceneSave == DateTime.MinValue)
                {
                    t.DateLastSceneSave = LastSceneSaveDateTime;
                }
                _JawSceneHistory.Add(t);
            }
        }

        /// <summary>
        /// Lists each distinct DID once, in the order in which it first appears in the history.
        /// </summary>
        public List<ulong> JawSceneDIDHistory
        {
            get
            {
                List<ulong> ret = new List<ulong>();
                if (_JawSceneHistory != null)
                {
                    lock (_JawSceneHistory)
                    {
                        for (int i = 0; i < _JawSceneHistory.Count; i++)
                        {
                            ulong wDID = _JawSceneHistory[i].DID;
                            if (!ret.Contains(wDID))
                                ret.Add(wDID);
                        }
                    }
                }
                return ret;
            }
        }

        public JawSceneHistoryToken JawSceneHistoryTokenNewest
        {
            get
            {
                if (_JawSceneHistory == null)
                {
                    _JawSceneHistory = new List<JawSceneHistoryToken>();
                }
                lock (_JawSceneHistory)
                {
                    // An empty history yields the default token value instead of throwing.
                    if (_JawSceneHistory.Count == 0) return default(JawSceneHistoryToken);
                    return _JawSceneHistory[_JawSceneHistory.Count - 1];
                }
            }
        }

        public JawSceneHistoryToken JawSceneHistoryTokenOldest
        {
            get
            {
                if (_JawSceneHistory == null)
                {
                    _JawSceneHistory = new List<JawSceneHistoryToken>();
                }
                lock (_JawSceneHistory)
                {
                    if (_JawSceneHistory.Count == 0) return default(JawSceneHistoryToken);
                    return _JawSceneHistory[0];
                }
            }
        }

        public IEnumerable<JawSceneHistoryToken> JawSceneHistory
        {
            get
            {
                if (_JawSceneHistory == null)
                {
                    return new List<JawSceneHistoryToken>();
                }
                lock (_JawSceneHistory)
                {
                    // Returns a copy made under the lock, so callers can enumerate it while other
                    // threads add tokens.
                    return new List<JawSceneHistoryToken>(_JawSceneHistory);
                }
            }
        }

        public bool DigitalImpressionScan
        {
            // An explicitly set value wins. Otherwise the value is true only for the
            // DigitalImpressionScan antagonist type.
            get { return _DigitalImpressionScan ?? (this.AntagonistType == AntagonistType.DigitalImpressionScan); }
            set { _DigitalImpressionScan = value; }
        }

        /// <summary>
        /// True when any bite register, articulator bite register or jaw or tooth scan still needs
        /// registering. Each group is checked separately, and the first match returns true.
        /// </summary>
        public bool BiteRegistrationRequired
        {
            get
            {
                foreach (ToothPart tp in AllPartsOfType(ToothPartType.BiteRegister))
                {
                    // A bite register part counts only when the jaw registration processor is not
                    // recorded for it and the part reports itself as unregistered; IsUnregistered
                    // == true also excludes null.
                    if (!tp.GetProcessorsUsed("PritaTracessors.JawRegistrationProcessor") && tp.IsUnregistered == true)
                        return true;
                }
                foreach (ToothPart tp in AllPartsOfType(ToothPartType.BiteRegister_ArticulatorPart))
                {
                    if (!tp.GetProcessorsUsed("PritaTracessors.ArticulatorRegistrationProcessor") && tp.IsUnregistered == true)
                        return true;
                }
                // Whole-jaw, unsegmented-tooth, antagonist and healthy-tooth scans need
                // registration as soon as one of them is unregistered, with no processor check.
                foreach (ToothPart tp in AllPartsOfType(new ToothPartTypeCollection(new ToothPartType[] { ToothPartType.UnsegmentedJaw, ToothPartType.UnsegmentedTooth, ToothPartType.Antagonist, ToothPartType.HealthyTooth })))
                {
                    if (tp.IsUnregistered == true)
                        return true;
                }
                return false;
            }
        }

        public bool BiteRegistrationRequiredBothOfLowerJawAndOfUpperJaw
        {
            get
            {
                // Returns early when no registration is needed at all. The loop below then checks
                // whether unregistered scans exist in both arches.
                if (!BiteRegistrationRequired) return false;
                bool wLower = false;
                bool wUpper = false;
                foreach (ToothPart tp in AllPartsOfType(new ToothPartTypeCollection(new ToothPartType[] { ToothPartType.UnsegmentedJaw, ToothPartType.UnsegmentedTooth, ToothPartType.Antagonist, ToothPartType.HealthyTooth })))
                {
                    if (tp.IsUnregistered == true)
                    {
                        if (tp.IsLower == true) wLower = true;
                        if (tp.IsUpper == true) wUpper = true;
                    }
                }
                // Example: one unregistered lower UnsegmentedJaw and one unregistered upper
                // Antagonist give true; unregistered lower scans alone give false.
                return wLower && wUpper;
            }
        }

        public bool CheckScandataIntersectionsInEditMeshs { get; set; }

        public Jaw(Dispatcher dispatcher) : this(dispatcher, JawSceneHistoryToken.NewToken, null)
        {

        }

        public Jaw(Dispatcher dispatcher, JawSceneHistoryToken useThisSceneHistoryTokenInsteadOfGeneratingANewOne, string debugInformationDeveloperTag = null)
        {
            // The tag and the dispatcher are set before the history token is added, so the token
            // list always starts with the token of this construction.
            this.DebugInformationDeveloperTag = debugInformationDeveloperTag;
            this.Dispatcher = dispatcher;
            this.AddJawSceneHistoryToken(useThisSceneHistoryTokenInsteadOfGeneratingANewOne);
        }

        /// <summary>
        /// Not serialized: a loaded jaw has no cut view controller until one is assigned again.
        /// </summary>
        [NonSerialized]
        private ToothCutViewController _cutViewController;
        public ToothCutViewController CutViewController
        {
            get { return _cutViewController; }
            set { _cutViewController = value; }
        }

        [field: NonSerialized]
        public event OnOpenCutViewRequestHandler OnOpenCutViewRequest;
        /// <summary>
        /// Raised synchronously on the calling thread; nothing happens when no handler is attached.
        /// </summary>
        public void RequestOpenCutView()
        {
            if (this.OnOpenCutViewRequest != null)
            {
                this.OnOpenCutViewRequest(this);
            }
        }

        [field: NonSerialized]
        public event ToothColorChangedDelegate ToothColorChanged;

        public void RaiseToothColorsChanged(Tooth t)
        {
            if (this.ToothColorChanged != null)
            {
                this.ToothColorChanged(t);
            }
        }

        [field: NonSerialized]
        public event System.EventHandler OnSaveSceneStart;

        public void OnSaveSceneStartInvokeEventHandler(object sender, System.EventArgs args)
        {
            // The delegate is copied to a local first, so an unsubscription on another thread
            // between the null check and the call cannot leave a null delegate to invoke.
            System.EventHandler handler = this.OnSaveSceneStart;
            if (handler != null) handler(sender, args);
        }

        [field: NonSerialized]
        public event System.EventHandler OnSaveSceneEnd;

        public void OnSaveSceneEndInvokeEventHandler(object sender, System.EventArgs args)
        {
            // Same local-copy pattern as OnSaveSceneStartInvokeEventHandler.
            System.EventHandler handler = this.OnSaveSceneEnd;
            if (handler != null) handler(sender, args);
        }

        [field: NonSerialized]
        public event OnCheckSaveScenePossibilityEventHandler OnCheckSaveScenePossibility;

        public bool CheckSaveScenePossibility(bool preliminaryCheckWithoutRealAction)
        {
            string wErr;
            // Convenience overload that discards the translated error message.
            return CheckSaveScenePossibility(out wErr, preliminaryCheckWithoutRealAction);
        }
        public bool CheckSaveScenePossibility(out string errorMessageTranslated, bool preliminaryCheckWithoutRealAction)
        {
            // While error reporting is handling an exception, saving is always allowed and the
            // checks below are skipped.
            if (DentalConfig.ErrorReporting.IsExceptionHandlingRunningNow)
            {
                errorMessageTranslated = null;
                return true;
            }
            // A customer-level switch that disables writing scenes blocks saving with the
            // translated demo-version message.
            if (DentalBaseDotNet.Viewer.CustomerDisableOutputWritingScenes)
            {
                errorMessageTranslated = DentalConfig.ConfigBase.Translation["DemoVersionSaveFail"];
                return false;
            }
            errorMessageTranslated = null;
            if (this.OnCheckSaveScenePossibility != null)
            {
                // All handlers receive the same errorMessageTranslated by ref. Any handler that
                // leaves a non-null message vetoes the save, and later handlers see, and may
                // overwrite, the message set by earlier ones.
                this.OnCheckSaveScenePossibility(this, ref errorMessageTranslated, preliminaryCheckWithoutRealAction);
                if (errorMessageTranslated != null) return false;
                return true;
            }
            return true;
        }
        /// <summary>
        /// Gets a value representing whether the jaw is using the articulator as antagonist type
        /// </summary>
        public bool AntagonisTypeIsArticulatorType => AntagonistType.IsArticulatorType();

        /// <summary>
        /// Not serialized: after loading, Dispatcher falls back to the current thread's dispatcher
        /// until one is assigned.
        /// </summary>
        [NonSerialized]
        private Dispatcher m_Dispatcher;

        /// <summary>
        /// Gets/sets the dispatcher which should be used for all modifications of this jaw
        /// and any ViewerObjects contained in this jaw.
        /// If none is set, the current dispatcher is returned.
        /// </summary>
        public Dispatcher Dispatcher
        {
            get
            {
                if (m_Dispatcher == null)
                {
                    // On a thread without a dispatcher, WPF creates one for that thread, so an
                    // unset jaw used from a worker thread posts its BeginInvoke events to a queue
                    // that the thread may never pump.
                    return System.Windows.Threading.Dispatcher.CurrentDispatcher;
                }
                return m_Dispatcher;
            }
            set { m_Dispatcher = value; }
        }
        private ScreenshotsData _screenshotsData;

        public ScreenshotsData ScreenshotsData
        {
            get
            {
                // Created lazily, so this getter never returns null.
                if (_screenshotsData == null)
                {
                    _screenshotsData = new ScreenshotsData();
                }
                return _screenshotsData;
            }
            set
            {
                _screenshotsData = value;
            }
        }

        private MeasurementsData _measurementsData;
        public MeasurementsData MeasurementsData
        {
            get
            {
                // Created lazily on first read, so MeasurementsData is never null for callers.
                if (_measurementsData != null)
                {
                    return _measurementsData;
                }
                else
                {
                    _measurementsData = new MeasurementsData();
                    return _measurementsData;
                }
            }
            set
            {
                _measurementsData = value;
            }
        }
        private ImplantPlanningData _implantPlanningData = null;

        /// <summary>
        /// ImplantPlanningData should be also handled confidential like scan or model data.
        /// Exporting only when explicit user confirmed for export / anonymous data in this case.
        /// </summary>
        public ImplantPlanningData ImplantPlanningData
        {
            get
            {
                // Outside implant planning mode the getter always returns null, even when data is
                // stored in the field.
                if (!Config.ApplicationSettings.ImplantPlanningMode)
                {
                    return null;
                }

                if (_implantPlanningData == null)
                {
                    // Planning data is built from the first DICOM scan only when that scan exists,
                    // is populated and has a non-empty bounding box.
                    if (this.DicomHeadScans != null && this.DicomHeadScans.Count > 0 &&
                        this.DicomHeadScans.ElementAt(0) != null && this.DicomHeadScans.ElementAt(0).IsPopulated &&
                        !this.DicomHeadScans.ElementAt(0).BoundingBoxO.IsEmpty)
                    {
                        // Assigning through the property setter means lazy creation also runs
                        // UpdateJawRidgeSplineCurveState and raises OnImplantPlanningDataChanged.
                        ImplantPlanningData = new ImplantPlanningData(this.DicomHeadScans.ElementAt(0), this);
                    }
                    else
                    {
                        if (this.HasImportedImplantPlanningInformationWithPreciseRegistration == true)
                        {
                            // In this case the user opened a project that holds imported implant planning data.
                            ImplantPlanningData = new ImplantPlanningData(this);
                        }
                    }
                }
                return _implantPlanningData;
            }
            set
            {
                // The old value is kept so the change event can report both the previous and the
                // new data; a null value skips the ridge spline update.
                var oldData = _implantPlanningData;
                _implantPlanningData = value;
                if (_implantPlanningData != null)
                {
                    _implantPlanningData.UpdateJawRidgeSplineCurveState();
                }
                RaiseOnImplantPlanningDataChanged(oldData, _implantPlanningData);
            }
        }
        /// <summary>
        /// Both flags read the backing field directly, so they never trigger lazy creation and
        /// ignore ImplantPlanningMode.
        /// </summary>
        public bool WasLoadedInImplantPlanningMode => _implantPlanningData != null;
        public bool HasImplantPlanningData => _implantPlanningData != null;
        /// <summary>
        /// If the user loads a jaw scan in implant planning mode, but has no ImplanPlanning data (no dicom loaded),
        /// we store the set jaw type here for later use.
        /// </summary>
        private JawType _userSelectedJawTypeBeforeImplantPlanningDataInitialized = JawType.None;
        /// <summary>
        /// Plain accessor for the jaw type remembered before implant planning data exists.
        /// </summary>
        public JawType UserSelectedJawTypeBeforeImplantPlanningDataInitialized
        {
            get { return _userSelectedJawTypeBeforeImplantPlanningDataInitialized; }
            set { _userSelectedJawTypeBeforeImplantPlanningDataInitialized = value; }
        }

        private SurgicalGuideData _surgicalGuideData = null;
        public SurgicalGuideData SurgicalGuideData
        {
            get
            {
                // Created on the first read, so HasSurgicalGuideData stays false until something
                // actually reads SurgicalGuideData.
                if (_surgicalGuideData == null)
                {
                    _surgicalGuideData = new SurgicalGuideData(this);
                }
                return _surgicalGuideData;
            }
            set
            {
                _surgicalGuideData = value;
            }
        }
        public bool HasSurgicalGuideData => _surgicalGuideData != null;

        private ModelBuilderSettings _ModelBuilderSettings;
        public ModelBuilderSettings ModelBuilderSettings
        {
            get
            {
                return _ModelBuilderSettings;
            }
            set
            {
                _ModelBuilderSettings = value;
            }
        }

        private bool? _ModelBuildingRequired = null;
        public bool? ModelBuildingRequired
        {
            // ModelCreatorMode forces true; otherwise the stored value is returned and may be
            // null.
            get
            {
                if (Config.ApplicationSettings.ModelCreatorMode)
                    return true;
                return _ModelBuildingRequired;
            }
            set
            {
                _ModelBuildingRequired = value;
            }
        }
        private bool? _modelBuildingStartQuickModelImmediately = null;
        public bool? ModelBuildingStartQuickModelImmediately
        {
            get
            {
                return _modelBuildingStartQuickModelImmediately;
            }
            set
            {
                _modelBuildingStartQuickModelImmediately = value;
            }
        }

        public DentalConfig.DentalApps? WasSavedInDentalAppsMode { get; set; }

        /// <summary>
        /// Not serialized. The getter creates the list on demand, so callers always get a list and
        /// it starts empty after a load.
        /// </summary>
        [NonSerialized]
        private List<KeyValuePair<ToothPart, Type>> _removedButNotDisposedDICOMPartsFromDicomViewControlWhileApplicableProcessorWasOpen;
        public List<KeyValuePair<ToothPart, Type>> RemovedButNotDisposedDICOMPartsFromDicomViewControlWhileApplicableProcessorWasOpen
        {
            get
            {
                if (_removedButNotDisposedDICOMPartsFromDicomViewControlWhileApplicableProcessorWasOpen == null)
                {
                    _removedButNotDisposedDICOMPartsFromDicomViewControlWhileApplicableProcessorWasOpen = new List<KeyValuePair<ToothPart, Type>>();
                }
                return _removedButNotDisposedDICOMPartsFromDicomViewControlWhileApplicableProcessorWasOpen;
            }
        }

        /// <summary>
        /// Smile design state stored with the scene. Init fills defaults both after construction
        /// and after deserialization, and CloneDeep gives an independent copy of the nested
        /// settings.
        /// </summary>
        [Serializable]
        public class SmileDesignSettings
        {
            public SmileDesignSettings()
            {
                Init();
            }

            /// <summary>
            /// Not serialized, so after loading this is null until Init sets it to false.
            /// </summary>
            [NonSerialized] private bool? isMouthShadingEnabled;
            public bool? IsMouthShadingEnabled
            {
                get { return isMouthShadingEnabled; }
                set { isMouthShadingEnabled = value; }
            }

            public Dictionary<string, System.Drawing.Color> colors = new Dictionary<string, System.Drawing.Color>();

            [Serializable]
            public class MouthShadingSettings
            {
                /// <summary>
                /// Defaults come from the application settings at construction time; the ambient
                /// color is parsed from an HTML color name by ColorTranslator.FromHtml.
                /// </summary>
                public MouthShadingSettings()
                {
                    FromWorldToMouthSpace = Matrix4.Identity;

                    StartOffset = Config.ApplicationSettings.SmileDesignMouthShadingStartOffsetDefaultValue;
                    FalloffDistance = Config.ApplicationSettings.SmileDesignMouthShadingFalloffDistanceDefaultValue;
                    MaxDarkening = Config.ApplicationSettings.SmileDesignMouthShadingMaxDarkeningDefaultValue;
                    AmbientColor =
                        System.Drawing.ColorTranslator.FromHtml(Config.ApplicationSettings
                            .SmileDesignMouthShadingAmbientColorNameDefaultValue);
                }

                public MouthShadingSettings CloneDeep()
                {
                    // A shallow copy: every member is copied as it stands, which CloneDeep of
                    // SmileDesignSettings relies on.
                    return (MouthShadingSettings)this.MemberwiseClone();
                }

                public Matrix4 FromWorldToMouthSpace { get; set; }

                public double StartOffset { get; set; }

                public double FalloffDistance { get; set; }

                public double MaxDarkening { get; set; }

                public System.Drawing.Color AmbientColor { get; set; }
                public bool? CompensateFovOffset { get; set; }
                public double? GingivaSpecular;
            }
            public MouthShadingSettings mouthShadingSettings { get; set; }

            public FovSettings fovSettings { get; set; }

            public double? Shininess { get; set; }

            public EvreNor.SmileDesign.PhotoIntegrationData AutomaticPhotoIntegrationData { get; set; }

            /// <summary>
            /// Not serialized: the calibration has to be set again after loading.
            /// </summary>
            [NonSerialized]
            private DentalBaseDotNet.RenderEffectSmileDesignTooth.Calibration? _calibration;
            
            public DentalBaseDotNet.RenderEffectSmileDesignTooth.Calibration? Calibration { get => this._calibration; set => this._calibration = value; }
            public bool? SmileDesignCustomPreviewSetupUsed { get; set; }

            public EvreNor.SmileDesign.Helpers.SmileLines SmileLines { get; set; }

            [System.Runtime.Serialization.OnDeserialized]
            internal void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
            {
                // The formatter does not run the constructor, so Init is repeated here to fill
                // values the file does not contain, such as the non-serialized
                // IsMouthShadingEnabled.
                Init();
            }

            private void Init()
            {
                // Only null values are replaced; a value that is already set, loaded or assigned,
                // is kept.
                this.IsMouthShadingEnabled = this.IsMouthShadingEnabled.HasValue ? this.IsMouthShadingEnabled : false;
                this.Shininess = this.Shininess.HasValue ? this.Shininess : Config.ApplicationSettings.SmileDesignShininessDefault;
                this.SmileDesignCustomPreviewSetupUsed = this.SmileDesignCustomPreviewSetupUsed.HasValue ? this.SmileDesignCustomPreviewSetupUsed : false;

                // The nested settings objects are created when missing, so CloneDeep can call
                // their CloneDeep without null checks.
                if (mouthShadingSettings == null)
                {
                    mouthShadingSettings = new MouthShadingSettings();
                }
                if (fovSettings == null)
                {
                    fovSettings = new FovSettings();
                }
            }

            public SmileDesignSettings CloneDeep()
            {
                // MemberwiseClone copies the references, so the collections and nested settings
                // are replaced below to make them independent. SyriBexLastBackendUploadHash keeps
                // the same list reference as the source.
                SmileDesignSettings returnValue = (SmileDesignSettings)MemberwiseClone();
                returnValue.colors = new Dictionary<string, System.Drawing.Color>(colors);
                returnValue.mouthShadingSettings = mouthShadingSettings.CloneDeep();
                returnValue.fovSettings = fovSettings.CloneDeep();

                // PhotoIntegrationData and SmileLines are optional; they are copied only when
                // present and otherwise stay null in the clone.
                if (AutomaticPhotoIntegrationData != null)
                {
                    returnValue.AutomaticPhotoIntegrationData = new SmileDesign.PhotoIntegrationData(AutomaticPhotoIntegrationData);
                }
                if (SmileLines != null)
                {
                    returnValue.SmileLines = SmileLines.CloneDeep();
                }
                return returnValue;
            }

            public System.Nullable<bool> UseRenderEffectGingivaBackwardsCompatibleColors = false;

            public List<KeyValuePair<ToothPart, MeshGeometryHashWithMatrix>> SyriBexLastBackendUploadHash { get; set; }

            public bool ForceSubmitObjectsToCloudBackend { get; set; }

            #region FOV

            /// <summary>
            /// Camera and field-of-view values for the smile design view; every value is nullable,
            /// and null means "not set".
            /// </summary>
            [Serializable]
            public class FovSettings
            {
                public FovSettings()
                {
                }

                public FovSettings(double? distanceToCamera, double? fovFrontDepth, double? fovReferenceValue, double? fovReferenceWidth, Vec3? fovFocalPoint, Vec3? rotationCenter)
                {
                    this.DistanceToCamera = distanceToCamera;
                    this.FovFrontDepth = fovFrontDepth;
                    this.FovReferenceValue = fovReferenceValue;
                    this.FovReferenceWidth = fovReferenceWidth;
                    this.FovFocalPoint = fovFocalPoint;
                    this.RotationCenter = rotationCenter;
                }

                public FovSettings CloneDeep()
                {
                    // A shallow copy, enough because the members are nullable numbers and vectors.
                    return (FovSettings)MemberwiseClone();
                }
                /// <summary>
                /// The distance between the middle of the head and the camera
                /// </summary>
                public double? DistanceToCamera { get; set; }

                /// <summary>
                /// The Field of View for the front of the head that a camera see
                /// </summary>
                public double? FovFrontDepth { get; }
                /// <summary>
                /// Get-only: these values can be given only through the six-argument constructor.
                /// </summary>
                public double? FovReferenceValue { get; }
                public double? FovReferenceWidth { get; }
                public Vec3? FovFocalPoint { get; set; }
                public Vec3? RotationCenter { get; set; }
            }
            #endregion FOV
        }

        /// <summary>
        /// Null when no smile design data exists; SmileDesignWasStartedOnce treats a non-null value
        /// as proof that smile design was used.
        /// </summary>
        public SmileDesignSettings smileDesignSettings;

        private bool? _SmileDesignWasStartedOnce;
        public bool? SmileDesignWasStartedOnce
        {
            get
            {
                // An unset flag with existing settings reports true; an unset flag without
                // settings returns null.
                if (!_SmileDesignWasStartedOnce.HasValue)
                {
                    if (smileDesignSettings != null)
                    {
                        // Backwards compatibility: scenes stored before SmileDesignWasStartedOnce existed
                        // but containing smile design data are treated as started once.
                        return true;
                    }
                }
                return _SmileDesignWasStartedOnce;
            }
            set
            {
                _SmileDesignWasStartedOnce = value;
            }
        }

        private bool? _SmileDesignOnlyModeRequested;
        public bool SmileDesignOnlyModeRequested
        {
            get
            {
                // The global smile-design-only mode overrides any per-jaw value.
                if (Config.ApplicationSettings.SmileDesignOnlyMode)
                    return true;

                if (_SmileDesignOnlyModeRequested.HasValue) return _SmileDesignOnlyModeRequested.Value;
                // The value derived from the teeth's construction parameters is cached in the
                // field, so later reads skip the calculation until
                // SmileDesignOnlyModeRequestedReset clears it.
                if (Config.ApplicationSettings.SmileDesignOnlyModePossibleByConstructionParam)
                    _SmileDesignOnlyModeRequested = EvreNor.SmileDesign.Utility.CalculateSmileDesignOnlyModeRequestedFromTeethConstructionParams(this);

                // Returns false when nothing was requested or derived.
                return _SmileDesignOnlyModeRequested ?? false;
            }
            set { _SmileDesignOnlyModeRequested = value; }
        }

        public void SmileDesignOnlyModeRequestedReset()
        {
            // Clears both an explicit value and a cached derived value, so the next read derives
            // it again.
            _SmileDesignOnlyModeRequested = null;
        }
        public bool? SmileDesignForceShowInWizard { get; set; }

        private bool? _ThimbleCrownWorkflowTriggeredByUser;
        public bool? ThimbleCrownWorkflowTriggeredByUser
        {
            get
            {
                return this._ThimbleCrownWorkflowTriggeredByUser;
            }
            set
            {
                // A session event is logged only when the value actually changes: true logs the
                // trigger, false or null logs the cancellation.
                if (value != this._ThimbleCrownWorkflowTriggeredByUser)
                {
                    if (value == true)
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("ThimbleCrownWorkflowTriggeredByUser");
                    }
                    else
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("ThimbleCrownWorkflowTriggeredByUserCancled");
                    }
                }
                this._ThimbleCrownWorkflowTriggeredByUser = value;
            }
        }

        private bool? _OverdentureWorkflowTriggeredByUser;
        public bool? OverdentureWorkflowTriggeredByUser
        {
            get
            {
                return this._OverdentureWorkflowTriggeredByUser;
            }
            set
            {
                // Same change-only logging as ThimbleCrownWorkflowTriggeredByUser.
                if (value != this._OverdentureWorkflowTriggeredByUser)
                {
                    if (value == true)
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("OverdentureWorkflowTriggeredByUser");
                    }
                    else
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("OverdentureWorkflowTriggeredByUserCancled");
                    }
                }
                this._OverdentureWorkflowTriggeredByUser = value;
            }
        }

        private bool? _VirtualPreparationExpertModeShallBeUsed;
        public bool? VirtualPreparationExpertModeShallBeUsed
        {
            get
            {
                return this._VirtualPreparationExpertModeShallBeUsed;
            }
            set
            {
                // Stored without side effects, unlike the workflow trigger flags.
                this._VirtualPreparationExpertModeShallBeUsed = value;
            }
        }

        private bool? _VirtualPreparationWorkflowTriggeredByUser;
        public bool? VirtualPreparationWorkflowTriggeredByUser
        {
            get
            {
                return this._VirtualPreparationWorkflowTriggeredByUser;
            }
            set
            {
                // Same change-only session logging as the other workflow trigger flags.
                if (value != this._VirtualPreparationWorkflowTriggeredByUser)
                {
                    if (value == true)
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("VirtualPreparationWorkflowTriggeredByUser");
                    }
                    else
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("VirtualPreparationWorkflowTriggeredByUserCancled");
                    }
                }
                this._VirtualPreparationWorkflowTriggeredByUser = value;
            }
        }

        private bool? _OrthoWorkflowTriggeredByUser;
        public bool? OrthoWorkflowTriggeredByUser
        {
            get
            {
                return this._OrthoWorkflowTriggeredByUser;
            }
            set
            {
                // Same change-only logging; the cancellation event has its own name.
                if (value != this._OrthoWorkflowTriggeredByUser)
                {
                    if (value == true)
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("OrthoWorkflowTriggeredByUser");
                    }
                    else
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("OrthoWorkflowTriggeredByUserByUserCancled");
                    }
                }
                this._OrthoWorkflowTriggeredByUser = value;
            }
        }

        /// <summary>
        /// Always initialized, and recreated in OnDeserialized when a loaded scene has none.
        /// </summary>
        public EvreNor.SyriBex.PatientIdDto PatientIdDto { get; set; } = new SyriBex.PatientIdDto();

        public List<EvreNor.SmileDesign.Helpers.SmileVideoGeneratedVideoMetaData> SmileVideoGeneratedVideoData { get; set; } = new List<EvreNor.SmileDesign.Helpers.SmileVideoGeneratedVideoMetaData>();

        /// <summary>
        /// Backing value kept in the scene so OnDeserialized can move it into a newly created
        /// PatientIdDto.
        /// </summary>
        private string _patientIdForSyriBexBackend;
        public bool PatientIdForSyriBexBackendOverwritten { get; set; }
        /// <summary>
        /// The patient id used for the ortho backend.
        /// </summary>
        public string PatientIdForSyriBexBackend
        {
            get
            {
                // In random patient id mode the current id is reset on the first read and the
                // overwritten flag is set, so later reads return the stored id unchanged.
                // OnDeserialized clears the flag, so this happens again after each load.
                if (Config.ApplicationSettings.UseRandomPatientId && !this.PatientIdForSyriBexBackendOverwritten)
                {
                    this.PatientIdDto.CurrentPatientId = "";
                    this.PatientIdForSyriBexBackendOverwritten = true;
                }
                return PatientIdDto.CurrentPatientId;
            }
            set
            {
                // The value goes to the DTO, when one exists, and to the legacy field.
                if (PatientIdDto != null)
                {
                    PatientIdDto.CurrentPatientId = value;
                }
                _patientIdForSyriBexBackend = value;
            }
        }

        private string _PatientIdForCloudDesignBackend;
        public string PatientIdForCloudDesignBackend
        {
            get
            {
                // The dedicated value wins; otherwise the DTO's current id is used; when both are
                // blank, the blank dedicated value is returned.
                if (!string.IsNullOrWhiteSpace(_PatientIdForCloudDesignBackend)) return _PatientIdForCloudDesignBackend;
                if (PatientIdDto != null && !string.IsNullOrWhiteSpace(PatientIdDto.CurrentPatientId))
                    return PatientIdDto.CurrentPatientId;

                return _PatientIdForCloudDesignBackend;
            }
            set
            {
                _PatientIdForCloudDesignBackend = value;
            }
        }

        /// <summary>
        /// For use in logging only.
        /// </summary>
        public string ProjectIdentifiersForLogging
        {
            get
            {
                var sb = new StringBuilder();
                // Example result: "Project=A, ProjectGUID=g1, DesignGUID=g2, ImportedOrderId=o".
                // The database GUID and the imported order id are appended only when not empty.
                sb.Append($"Project={ProjectName}, ProjectGUID={ProjectGUID}, DesignGUID={DesignGUID}");
                if (!string.IsNullOrEmpty(DatabaseGUID))
                {
                    sb.Append($", DatabaseGUID={DatabaseGUID}");
                }
                if (!string.IsNullOrEmpty(ImportedOrderId))
                {
                    sb.Append($", ImportedOrderId={ImportedOrderId}");
                }
                return sb.ToString();
            }
        }

        public string PatientNameForDisplay
        {
            get
            {
                string patientName = String.Empty;
                // Example: PatientName "B" and PatientNameFirst "A" give "B, A"; when only one of
                // them is set, that one is returned alone; when neither is set, the result is
                // empty.
                if (!String.IsNullOrEmpty(this.PatientName) && !String.IsNullOrEmpty(this.PatientNameFirst))
                    patientName = this.PatientName + ", " + this.PatientNameFirst;
                else if (!String.IsNullOrEmpty(this.PatientName))
                    patientName += this.PatientName;
                else if (!String.IsNullOrEmpty(this.PatientNameFirst))
                    patientName += this.PatientNameFirst;

                return patientName;
            }
        }

        /// <summary>
        /// Not serialized: these names are used for the %f and %l title tokens and for
        /// anonymization, but are not written to the scene file.
        /// </summary>
        [NonSerialized] 
        public string PatientNameNonSerializing;

        [NonSerialized]
        public string PatientNameFirstNonSerializing;

        public void AnonymizationForNamesRegisterToErrorReporting()
        {
            // Registers the stored names, the non-serialized names, the display form and the
            // technician names, so every spelling that may appear in logs is known to the
            // anonymizer.
            DentalConfig.ErrorReporting.PatientNameToAnonymizeRegister(this.PatientName, this.PatientNameFirst);
            DentalConfig.ErrorReporting.PatientNameToAnonymizeRegister(this.PatientNameNonSerializing, this.PatientNameFirstNonSerializing);
            DentalConfig.ErrorReporting.PatientNameToAnonymizeRegister(this.PatientNameForDisplay);
            DentalConfig.ErrorReporting.PatientNameToAnonymizeRegister(this.TechnicianName, this.TechnicianNameFirst);
        }

        public bool ImplantPositionsFromExternalSource = false;

        public string PatientName;
        public string PatientNameFirst;

        /// <summary>
        /// gets or sets the ID of the patient. This is an optional parameter
        ///  that will be displayed together with the patient name / technician name.
        ///  If zero is given as ID it will be interpreted as not available.
        /// </summary>
        public int PatientId = 0;

        public DateTime? PatientDateOfBirth = null;

        public string TechnicianName;
        public string TechnicianNameFirst;
        public int? TechnicianId = null;
        public int PracticeId;
        public string PracticeName;
        public string PracticeEmail;

        public string DentalDBBuildDate;
        public string DentalDBProductName;

        public string DatabaseGUID;
        public string WorkParamsSHA;
        public string ProjectGUID;

        /// <summary>
        /// Each new jaw gets a fresh GUID. OnDeserialized replaces a loaded value only when it is
        /// empty.
        /// </summary>
        public string DesignGUID = Guid.NewGuid().ToString();

        public string ProjectGUIDHistory;

        /// <summary>
        /// for use in case data import scenarios
        /// </summary>
        public string ImportedOrderId;

        public string PritaTrajectFileHashSHA256 { get; set; }

        /// <summary>
        /// First part of SHA and length for comparism of file contents.
        /// </summary>
        public string WorkParamsSignature;

        /// <summary>
        /// Hash of user that created the job.
        /// Otherwise uninitialized.
        /// </summary>
        public string DentalDBLoggedInUserHashWhoCreatedTheCase;
        /// <summary>
        /// Hash of last user that saved the job.
        /// Otherwise uninitialized.
        /// </summary>
        public string DentalDBLoggedInUserHashWhoLastSavedTheCase;

        /// <summary>
        /// Explicitly set nasal axis. When null, AxisNasal falls back to settings or assumptions.
        /// </summary>
        private Vec3? _AxisNasal = null;

        /// <summary>
        /// ProjectMatrix * PritaTrajectMatrixFile leads to right world coordinates.
        /// Otherwise uninitialized - so equals to identity.
        /// </summary>
        public Matrix4? PritaTrajectMatrixFile { get; set; }

        /// <summary>
        /// Underlay / custom 2D background image matrix.
        /// Otherwise uninitialized - so equals to identity.
        /// </summary>
        public Matrix4? PritaTrajectMatrixFileOfFaceScan { get; set; }

        public void PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCADAdd(String rm)
        {
            // Entries are kept as a semicolon-terminated list. Example: "X,Y" is stored as "X;Y;";
            // adding "X" later finds "X;" already contained and changes nothing.
            if (String.IsNullOrWhiteSpace(rm)) return;
            rm = rm.Replace(",", ";");
            if (!rm.EndsWith(";")) rm += ";";
            if (String.IsNullOrWhiteSpace(PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCAD))
            {
                PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCAD = rm;
            }
            else if (!PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCAD.Contains(rm))
            {
                PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCAD += rm;
            }
        }

        public DentalBaseDotNet.Vec3? AxisNasal
        {
            get
            {
                // Priority order: explicit axis, then the scanner axis from the settings, then the
                // Y axis for articulator antagonist types when enabled, then the Y axis when it is
                // assumed from an imported matrix.
                if (_AxisNasal != null)
                {
                    return _AxisNasal.Value;
                }
                if (Config.ApplicationSettings.ScannerAxisNasal != null)
                {
                    return Config.ApplicationSettings.ScannerAxisNasal.Value;
                }
                if (Config.ApplicationSettings.AssumeAxisYAsAxisNasalForArticulatorAntagonistType
                    && this.AntagonistType.IsArticulatorType())
                {
                    // For backwards compatibility
                    return Vec3.AxisY;
                }
                if (AxisNasalIsAssumedFromMatrix4 == true)
                {
                    // Project information exchange filters are
                    // assuming the AxisNasal for Constellation import.
                    return Vec3.AxisY;
                }
                // Reached only when ScannerAxisNasal is null, so the result here is null.
                return Config.ApplicationSettings.ScannerAxisNasal;
            }
            set
            {
                _AxisNasal = value;
            }
        }
        public bool AxisNasalIsDefinedExplictely
        {
            get {
                // An unset axis is treated as the zero vector, so it counts as not defined, just
                // like a NaN or zero axis.
                var v = this._AxisNasal == null ? Vec3.Zero : this._AxisNasal.Value;
                if (v.isNaN_Or_Infinity || v.isZeroVector)
                    return false;
                return true;
            }
        }
        public bool AxisNasalIsAssumedFromMatrix4
        {
            get
            {
                // The checks mirror the branches of AxisNasal: this is true only when the
                // imported-matrix branch is the one that supplies the axis.
                if (_AxisNasal != null)
                {
                    return false;
                }
                if (Config.ApplicationSettings.ScannerAxisNasal != null)
                {
                    return false;
                }
                if (Config.ApplicationSettings.AssumeAxisYAsAxisNasalForArticulatorAntagonistType
                    && this.AntagonistType.IsArticulatorType())
                {
                    return false;
                }
                if (Config.ApplicationSettings.AssumeAxisYAsAxisNasalForMatrix4)
                {
                    // True only when some tool part carries an imported matrix; see
                    // PritaTrajectImportedMatrix4.
                    return (PritaTrajectImportedMatrix4 != null);
                }
                return false;
            }
        }

        /// <summary>
        /// May be defined by Constellation import... Used for transform AxisNasal correctly
        /// </summary>
        public Matrix4? PritaTrajectImportedMatrix4
        {
            get
            {
                // Scans all parts in order and uses the first live part that stores the matrix;
                // disposed parts are skipped.
                foreach (ToothPart tp in this.AllParts)
                {
                    if (tp != null && !tp.IsDisposedViewerObject)
                    {
                        if (tp.GetMeshData_Matrix4("PritaTrajectImportedMatrix4") != null)
                        {
                            Matrix4? ret = tp.GetMeshData_Matrix4("PritaTrajectImportedMatrix4");
                            // A new Matrix4 is built from the stored value before it is returned.
                            return new Matrix4(ret.Value);
                        }
                    }
                }
                return null;
            }
        }
        public bool TransformAxisNasalIfStored(DentalBaseDotNet.Matrix4 mat)
        {
            // A NaN, infinite or zero matrix is refused and leaves the axis unchanged.
            if (mat.isNaN_Or_Infinity || mat.isZero) return false;
            // Only an explicitly stored, valid axis is transformed; fallback axes from the
            // settings are not changed.
            if (_AxisNasal != null && !_AxisNasal.Value.isNaN_Or_Infinity && !_AxisNasal.Value.isZeroVector)
            {
                _AxisNasal = mat.MultDirMatrix(_AxisNasal.Value);
                return true;
            }
            return false;
        }

        public Vec3 AggregateOcclusalAxisForJaw(bool upperElseLowerJaw, bool noFallbackAxis = false)
        {
            // A part counts as lower when its jaw is known, it is not in both jaws, it is not
            // upper, and it is neither an antagonist nor a healthy tooth.
            Func<ToothPart, bool> checkLower = (tp) => tp.IsUpper.HasValue && !tp.IsInBothJaws && !tp.IsUpper.Value && (tp.PartType != ToothPartType.Antagonist) && (tp.PartType != ToothPartType.HealthyTooth);
            Func<Vec3, bool> checkValid = (axis) => !axis.isNaN_Or_Infinity && !axis.isZeroVector;
            var lowers = AllParts.Where(checkLower);
            // The upper group is every part that fails the lower test, so antagonists, healthy
            // teeth, both-jaw parts and parts of unknown jaw are all counted here.
            var uppers = AllParts.Where((tp) => !checkLower(tp));

            // Distinct teeth only, so a tooth shared by several parts adds its axis once; only
            // teeth with reconstructions and a valid occlusal axis take part.
            var reconLower = lowers.SelectMany(tp => tp.Teeth)
                .Distinct()
                .Where(t => checkValid(t.AxisOcclusal) && ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType))
                .Select(t => t.AxisOcclusal);

            var reconUpper = uppers.SelectMany(tp => tp.Teeth)
                .Distinct()
                .Where(t => checkValid(t.AxisOcclusal) && ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType))
                .Select(t => t.AxisOcclusal);

            // Several axes are summed. One axis is taken as it is, and none gives the default Vec3
            // value through FirstOrDefault.
            var preferLower = reconLower.Count() > 1 ? reconLower.Aggregate((axisA, axisB) => axisA + axisB) : reconLower.FirstOrDefault();
            var preferUpper = reconUpper.Count() > 1 ? reconUpper.Aggregate((axisA, axisB) => axisA + axisB) : reconUpper.FirstOrDefault();
            // Example: lower axes (0,0,1) and (0,0,1) sum to (0,0,2); an upper axis (0,0,-1) gives
            // (0,0,2)-(0,0,-1) = (0,0,3), which normalizes to (0,0,1) for the lower jaw and
            // (0,0,-1) for the upper jaw.
            var axis = preferLower - preferUpper;

            if (!noFallbackAxis)
            {
                if (axis.isNaN_Or_Infinity || axis.isZeroVector)
                {
                    // Without usable reconstruction axes, the lower-jaw default orientation axis
                    // is used unless noFallbackAxis was requested.
                    axis = GetDefaultScanDataOrientationAxisForLowerJaw();
                }
            }

            // The upper jaw gets the negated axis. A zero result normalizes to Vec3.Zero instead
            // of NaN.
            return (upperElseLowerJaw ? -axis : axis).GetNormalizedOrDefault(Vec3.Zero);
        }

        public Vec3 AxisOcclusalFromAllPartsUpper => AggregateOcclusalAxisForJaw(true, false);
        public Vec3 AxisOcclusalFromAllPartsLower => AggregateOcclusalAxisForJaw(false, false);


        private string _LastSceneSavedFileName;

        /// <summary>
        /// gets/sets the most recent / latest filename where this project / jaw is saved.
        /// This is important to let the viewer remember all used control point files.
        /// </summary>
        public string LastSceneSavedFileName
        {
            // Once a scene has been saved, the last written file name is returned instead of the
            // stored field, which then only decides whether that substitution happens.
            get {
                if (!String.IsNullOrWhiteSpace(_LastSceneSavedFileName) && this.LastSceneSaveDateTime > DateTime.MinValue) return this.LastSceneFileName;
                return _LastSceneSavedFileName;
            }
            set { _LastSceneSavedFileName = value; }
        }

        /// <summary>
        /// NeedSaveScene checks this path to decide whether the scene file still exists.
        /// </summary>
        public string LastSceneFileName;

        /// <summary>
        /// Set by OnSerializingMethod when the jaw is serialized; MinValue means it has never been
        /// saved.
        /// </summary>
        public DateTime LastSceneSaveDateTime = DateTime.MinValue;

        private DateTime _LastSceneLoadedDateTime = DateTime.MinValue;

        public DateTime LastSceneLoadedDateTime
        {
            get { return _LastSceneLoadedDateTime; }
            set { _LastSceneLoadedDateTime = value; }
        }

        private string _LastSceneLoadedFileName;

        public string LastSceneLoadedFileName
        {
            get { return _LastSceneLoadedFileName; }
            set { _LastSceneLoadedFileName = value; }
        }

        public bool IsSceneLoaded
        {
            get
            {
                // Only a non-blank loaded file name counts as a loaded scene.
                return !string.IsNullOrWhiteSpace(_LastSceneLoadedFileName);
            }
        }

        /// <summary>
        /// Remember last selected Wizard with SceneFile together for using this
        /// in safe exit auto restart.
        /// </summary>
        public string LastSceneOpenedWizardProcessorTypeWhenSceneFileWasSaved;

        public List<string> UsedScanPlugins
        {
            get
            {
                // Each plugin name is listed once, across all parts, in the order found.
                List<string> ret = new List<string>();
                foreach (var tp in this.AllParts)
                {
                    foreach (string wS in tp.ScanPlugins)
                    {
                        if (!ret.Contains(wS))
                            ret.Add(wS);
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Not serialized, so a loaded jaw starts with null here.
        /// </summary>
        [NonSerialized]
        private bool? _NeedSaveScene = null;

        /// <summary>
        /// Set true if values should be updated always and setting should be discarded.
        /// This value is not serialized in .pritaTraject file and get reset to false
        /// persistent if the file is successfully stored.
        /// Set to null: Trigger only a single time, get NeedSaveSceneForcedYet.
        /// </summary>
        public bool? NeedSaveSceneForcedYet => _NeedSaveScene;

        /// <summary>
        /// If set to true a warning message the next time occure in safe exit interrupts.
        /// Project must be saved!
        /// </summary>
        public bool? NeedSaveScene
        {
            get
            {
                // Reports no need to save in DICOM data selection mode, and for an empty jaw
                // unless an implant planning project has a directory and a name.
                if (Config.ApplicationSettings.DicomDataSelectionMode) return false;
                if (this.AllParts.Count == 0)
                {
                    if (!(Config.ApplicationSettings.ImplantPlanningMode && ProjectDir != null && ProjectName != null)) return false;
                }
                try
                {
                    // A jaw never written, or whose scene file has disappeared, always needs
                    // saving; errors while checking the file also count as "needs saving".
                    if (String.IsNullOrEmpty(LastSceneFileName)) return true;
                    if (!System.IO.File.Exists(LastSceneFileName)) return true;
                }
                catch (Exception)
                {
                    return true;
                }
                // Otherwise the explicitly stored value is returned, which may be null.
                return _NeedSaveScene;
            }
            set { _NeedSaveScene = value; }
        }

        private bool? _errorReportingExceptionOccured = false;

        /// <summary>
        /// Only setting to true is allowed.
        /// </summary>
        public bool? ErrorReportingExceptionOccured
        {
            get
            {
                return _errorReportingExceptionOccured;
            }
            set
            {
                // Assigning false or null is ignored while the flag is not set, and throws once it
                // is true.
                if (value != true)
                {
                    if (_errorReportingExceptionOccured == true)
                    {
                        throw new ArgumentException("ErrorReportingExceptionOccured cannot be deactivated once its set");
                    }
                }
                else
                {
                    // Each true assignment updates the last time; the first time is recorded only
                    // on the transition to true.
                    DateTime wNow = DateTime.UtcNow;
                    _ErrorReportingExceptionOccuredLastDateTime = wNow;
                    if (_errorReportingExceptionOccured != true) _ErrorReportingExceptionOccuredFirstDateTime = wNow;
                    _errorReportingExceptionOccured = true;
                }
            }
        }

        public bool HasLoadedDICOMDatasetsWithIssues
        {
            get
            {
                // The head scan is checked first; the prosthesis scans are checked only in implant
                // planning mode, and reading ImplantPlanningData there may create it lazily.
                if (this.DicomHeadScans != null && this.DicomHeadScans.Count > 0 && this.DicomHeadScans[0] != null && this.DicomHeadScans[0].HasAnyDetectedDicomDataIssues)
                {
                    return true;
                }
                if (Config.ApplicationSettings.ImplantPlanningMode && this.ImplantPlanningData != null)
                {
                    if (this.ImplantPlanningData.HasProsthesisDICOMInfoForStaticJaw &&
                        this.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw.DicomScan != null &&
                        this.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw.DicomScan.HasAnyDetectedDicomDataIssues)
                    {
                        return true;
                    }
                    if (this.ImplantPlanningData.HasProsthesisDICOMInfoForMovingJaw &&
                        this.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw.DicomScan != null &&
                        this.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw.DicomScan.HasAnyDetectedDicomDataIssues)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private DateTime? _ErrorReportingExceptionOccuredLastDateTime = null;

        public DateTime? ErrorReportingExceptionOccuredLastDateTime
        {
            get { return _ErrorReportingExceptionOccuredLastDateTime; }
        }

        private DateTime? _ErrorReportingExceptionOccuredFirstDateTime = null;

        public DateTime? ErrorReportingExceptionOccuredFirstDateTime
        {
            get { return _ErrorReportingExceptionOccuredFirstDateTime; }
        }

        /// <summary>
        /// If true the file load layout pawn will propose different options. This helper control will not disappear. Can be reset.
        /// </summary>
        public bool IsProjectOrScanDataLoadedButNoSceneFile
        {
            // True after loading a project or raw jaw scans without a scene file; loading a scene
            // file makes it false.
            get { return (IsProjectFileLoaded == true || WasCreatedWithLoadJawInsteadOfLoadProject == true) && !IsSceneLoaded; }
        }

        /// <summary>
        /// Not serialized, so the flag covers only the current software run.
        /// </summary>
        [NonSerialized] private bool _DistanceToAntagonistOpenedInCurrentSoftwareExecution;

        /// <summary>
        /// Optimizing a bit about warning dialogs that the antagonist is missing.
        /// </summary>
        public bool DistanceToAntagonistOpenedInCurrentSoftwareExecution
        {
            get { return _DistanceToAntagonistOpenedInCurrentSoftwareExecution; }
            set { _DistanceToAntagonistOpenedInCurrentSoftwareExecution = value; }
        }
        public bool DistanceToAntagonistOpenedAutomatically { get; set; }

        /// <summary>
        /// Checks if main settings abous Articulator Auto Run are enabled. 
        /// </summary>
        /// <returns></returns>
        public bool ArticulatorAutoRunPossible => (Config.ApplicationSettings.ArticulatorAutoRun);

        public bool? ArticulatorSettingsMoveLowerJawDefault;

        #region Articulator Settings Fields

        /// <summary>
        /// Important: If multimovement articulator settings are not empty!!!
        /// Other than that: The articulator was used - either auto or manual, independent of error status / hasResult!
        /// </summary>
        public bool? AutoArticulatorWasUsed
        {
            // When a results dictionary exists, the flag comes from its entries, and an empty
            // dictionary gives false. Without a dictionary, the value remembered when the results
            // were cleared is returned.
            get
            {
                if (this.m_ArticulatorResults != null)
                    return this.m_ArticulatorResults.Any(ar => ar.Value.CreatedByAutoArticulator);

                return _autoArticulatorWasUsedBeforeClear;
            }
        }

        /// <summary>
        /// Lazily created by SetArticulatorResult and set to null by Clear. The dictionary object
        /// itself is used as the lock.
        /// </summary>
        private Dictionary<ArticulatorMovementType, ArticulatorResult> m_ArticulatorResults;

        /// <summary>
        /// Remembers whether the last cleared results came from the auto articulator.
        /// SetArticulatorResult resets it to null, and ClearArticulatorResult and
        /// ClearArticulatorResults set it.
        /// </summary>
        private bool? _autoArticulatorWasUsedBeforeClear;

        private string m_ArticulatorResults_ArticulatorName;
        public string ArticulatorResults_ArticulatorName
        {
            get { return m_ArticulatorResults_ArticulatorName; }
            set
            {
                // Every assignment raises the move-lower-jaw-default changed event, even when the
                // name is unchanged.
                m_ArticulatorResults_ArticulatorName = value;
                RaiseOnArticulatorSettingsMoveLowerJawDefaultChanged();
            }
        }
        public Dictionary<ArticulatorMovementType, ArticulatorResult> ArticulatorResults
        {
            get
            {
                if (m_ArticulatorResults == null)
                    return null;
                // A copy is made under the lock; null means no result was ever set.
                lock (m_ArticulatorResults)
                    return new Dictionary<ArticulatorMovementType, ArticulatorResult>(this.m_ArticulatorResults);
            }
        }
        /// <summary>
        /// Not serialized: the intersection removal result lives only in memory.
        /// </summary>
        [NonSerialized]
        private IRemoveIntersectionsBetweenJawScanData_Result _tmpRemoveIntersectionsResults;
        public IRemoveIntersectionsBetweenJawScanData_Result TmpRemoveIntersectionsResults
        {
            get { return _tmpRemoveIntersectionsResults; }
            set { _tmpRemoveIntersectionsResults = value; }
        }

        public Dictionary<string, ArticulatorSettingsXML.articulator>
            ArticulatorSettingsUsedByArticulatorName;
        public string ArticulatorNamePreferredForFirstStartOfArticulator;
        private bool? m_ArticulatorUseModelPartsAsScanData;
        public bool ArticulatorUseModelPartsAsScanData
        {
            get
            {
                // The stored choice, or the application default when the choice is null, is
                // honored only while model builder result parts exist; otherwise the flag is
                // false.
                return (m_ArticulatorUseModelPartsAsScanData == true || (m_ArticulatorUseModelPartsAsScanData == null && Config.ApplicationSettings.ArticulatorUseModelPartsAsScanData))
                        && (AllPartsOfType(ToothPartTypeCollection.ModelBuilderResults).Count > 0);
            }
            set { m_ArticulatorUseModelPartsAsScanData = value; }
        }

        private bool? m_ArticulatorUseOrthoPlannedToothAsScanData;
        public bool ArticulatorUseOrthoPlannedToothAsScanData
        {
            get
            {
                // Same rule as ArticulatorUseModelPartsAsScanData, applied to ortho planned tooth
                // parts.
                return (m_ArticulatorUseOrthoPlannedToothAsScanData == true || (m_ArticulatorUseOrthoPlannedToothAsScanData == null && Config.ApplicationSettings.ArticulatorUseOrthoPlannedToothAsScanDataDefault))
                        && (AllPartsOfType(ToothPartType.OrthoPlannedTooth).Count > 0);
            }
            set { m_ArticulatorUseOrthoPlannedToothAsScanData = value; }
        }

        private bool? m_ArticulatorHelperPlanesCheckboxChecked;
        public bool ArticulatorHelperPlanesCheckboxChecked
        {
            get
            {
                // The planes tool setting overrides everything; otherwise an explicit true wins,
                // and null falls back to the application default.
                if (!Config.ApplicationSettings.AllowArticulatorPlanesTool) return false;
                if (m_ArticulatorHelperPlanesCheckboxChecked == true)
                    return true;
                return (m_ArticulatorHelperPlanesCheckboxChecked == null && Config.ApplicationSettings.ArticulatorHelperPlanesCheckboxChecked);
            }
            set
            {
                m_ArticulatorHelperPlanesCheckboxChecked = value;
            }
        }

        private bool? m_ArticulatorIgnoreSituScans;
        public bool ArticulatorIgnoreSituScans
        {
            get
            {
                // True only when situ scans exist and ignoring is selected explicitly or by the
                // default.
                return (m_ArticulatorIgnoreSituScans == true || (m_ArticulatorIgnoreSituScans == null && Config.ApplicationSettings.ArticulatorIgnoreSituScans))
                        && (AllPartsOfType(ToothPartType.SituScan).Count > 0);
            }
            set
            {
                m_ArticulatorIgnoreSituScans = value;
            }
        }


        private bool? m_ArticulatorIgnoreWaxupScans;
        public bool ArticulatorIgnoreWaxupScans
        {
            get
            {
                // Same rule as ArticulatorIgnoreSituScans, applied to wax-up scans.
                return (m_ArticulatorIgnoreWaxupScans == true || (m_ArticulatorIgnoreWaxupScans == null && Config.ApplicationSettings.ArticulatorIgnoreWaxupScans))
                        && (AllPartsOfType(ToothPartType.WaxupScan).Count > 0);
            }
            set
            {
                m_ArticulatorIgnoreWaxupScans = value;
            }
        }

        /// <param name="InUpper_otherwise_lower_jaw_only">Use "null" to accept any. Always returns
        /// false if IsDynamicImprintRangeImageOfUpperJaw returns null</param>
        /// <returns>True if any ArticulatorResult does contain MovementTransformations
        /// matching the InUpper_otherwise_lower_jaw_only.
        /// </returns>
        public bool HasArticulatorResultsOrJawMovementPath(bool? InUpper_otherwise_lower_jaw_only)
        {
            if (this.m_ArticulatorResults != null)
            {
                foreach (var ro in this.m_ArticulatorResults)
                {
                    // Only results that actually contain movement transformations count.
                    if (ro.Value != null && ro.Value.MovementTransformations != null && ro.Value.MovementTransformations.Count > 0)
                    {
                        // With a jaw filter, a result whose upper-jaw flag differs, including a
                        // null flag, is skipped.
                        if (InUpper_otherwise_lower_jaw_only.HasValue
                            && ro.Value.IsDynamicImprintRangeImageOfUpperJaw != InUpper_otherwise_lower_jaw_only)
                            continue;
                        return true;
                    }
                }
            }
            // Any jaw movement data with data also counts, whatever jaw filter was given.
            if (this.JawMovementData != null)
            {
                if (this.JawMovementData.HasData)
                {
                    return true;
                }
            }
            return false;
        }

        public DateTime? ProjectCreationDate = null;

        public DateTime? LastModificationTimeProject
        {
            get
            {
                // A stored creation date wins over the file time stamp.
                if (ProjectCreationDate != null) return ProjectCreationDate;

                if (ProjectFile != null && System.IO.File.Exists(ProjectFile))
                {
                    System.IO.FileInfo wInfo = null;
                    try
                    {
                        wInfo = new System.IO.FileInfo(ProjectFile);
                    }
                    catch
                    {
                        return null;
                    }
                    DateTime? wLast = null;
                    try
                    {
                        // Any failure while reading the file information yields null instead of
                        // throwing.
                        wLast = wInfo?.Exists == true ? wInfo.LastWriteTime : default(DateTime?);
                    }
                    catch
                    {
                        return null;
                    }
                    return wLast;
                }
                return null;
            }
        }

        public void SetArticulatorResult(ArticulatorMovementType type, ArticulatorResult r)
        {
            // Passing null is the same as clearing that movement type.
            if (r == null)
            {
                this.ClearArticulatorResult(type);
                return;
            }
            if (m_ArticulatorResults == null)
            {
                m_ArticulatorResults = new Dictionary<ArticulatorMovementType, ArticulatorResult>();
            }

            lock (m_ArticulatorResults)
            {
                // A different previous result is disposed before being replaced; assigning the
                // same instance again keeps it alive.
                if (m_ArticulatorResults.TryGetValue(type, out ArticulatorResult wOldResult) && wOldResult != r)
                {
                    wOldResult.Dispose();
                    m_ArticulatorResults.Remove(type);
                }
                m_ArticulatorResults[type] = r;
                // A fresh result makes the remembered "auto articulator used before clear" value
                // obsolete.
                this._autoArticulatorWasUsedBeforeClear = null;
            }

            // Raised after the lock is released; the handlers run later on the dispatcher.
            RaiseOnArticulatorResultChanged(type);
        }

        public bool AutoArticulatorRerunRequired { get; set; }


        public void ClearArticulatorResult(ArticulatorMovementType t)
        {
            if (m_ArticulatorResults != null)
            {
                lock (m_ArticulatorResults)
                {
                    if (m_ArticulatorResults.ContainsKey(t))
                    {
                        // When the last result goes, whether it came from the auto articulator is
                        // remembered, so AutoArticulatorWasUsed can still answer.
                        if (m_ArticulatorResults.Count == 1)
                        {
                            // last articulator result => store whether it was from autoArticulator or not...
                            this._autoArticulatorWasUsedBeforeClear = this.m_ArticulatorResults[t].CreatedByAutoArticulator;
                        }

                        m_ArticulatorResults[t].Dispose();
                        m_ArticulatorResults.Remove(t);
                    }
                }
                // Raised whenever a dictionary exists, even when no result of that type was
                // stored.
                RaiseOnArticulatorResultChanged(t); // Raise event, that the result was deleted locally
            }
        }

        /// <summary>
        /// Cleans up results generated accidentally due to reopening a project in a wrong orientation.
        /// Cause of this behaviour is the capability to reopen the project even within the wizard step articulator.
        /// </summary>
        public void ClearArticulatorResultsWithUnappliedTiltProjectMatrices()
        {
            if (m_ArticulatorResults != null)
            {
                var needsClear = new List<ArticulatorMovementType>();
                lock (m_ArticulatorResults)
                {
                    // The loop runs over a copy, so entries can be removed from the dictionary
                    // inside it.
                    foreach (var armo in m_ArticulatorResults.ToList())
                    {
                        if (armo.Value.ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix != null)
                        {
                            armo.Value.Dispose();
                            m_ArticulatorResults.Remove(armo.Key);
                            needsClear.Add(armo.Key);
                        }
                    }
                }
                // Events and session logging happen after the lock is released, once for each
                // removed type.
                foreach (var c in needsClear)
                {
                    RaiseOnArticulatorResultChanged(c);
                    DentalConfig.ErrorReporting.AddSessionEvent("ClearArticulatorResultsWithUnappliedTiltProjectMatrices(Type=" + c.ToString() + ")");
                }
            }
        }

        /// <summary>
        /// Clears articulator results. Raises ArticulatorResultChanged
        /// * Clears markup objects related to movementData and related to antagonist.
        /// * Calls ToothPart.Dispose on dynamic image
        /// </summary>
        public void ClearArticulatorResults()
        {
            if (m_ArticulatorResults != null)
            {
                var needsClear = new List<ArticulatorMovementType>();
                lock (m_ArticulatorResults)
                {
                    // The auto-articulator flag is read before clearing, while the results still
                    // exist; Monitor locks are re-entrant, so the getter may be called while the
                    // lock is held.
                    this._autoArticulatorWasUsedBeforeClear = this.AutoArticulatorWasUsed;
                    foreach (var type in m_ArticulatorResults.Keys)
                    {
                        if (m_ArticulatorResults.ContainsKey(type))
                        {
                            m_ArticulatorResults[type].Dispose();
                            needsClear.Add(type);
                        }
                    }
                    // Disposal happens in the loop without changing the dictionary, so the key
                    // enumeration stays valid; the entries are removed at once here.
                    m_ArticulatorResults.Clear();
                }
                foreach (var c in needsClear)
                {
                    RaiseOnArticulatorResultChanged(c);
                }
            }
        }
        #endregion //Articulator Settings Fields
        public string Notes
        {
            get { return m_Notes; }
            set { m_Notes = value; }
        }
        private string m_Notes;

        /// <summary>
        /// True only when both arches count as being modeled.
        /// </summary>
        public bool SimultaneousUpperLowerModeling => this.UpperModeling && this.LowerModeling;

        public bool SimultaneousUpperLowerModelingOrOtherCasesWhereUpperAndLowerAreBothImportantForInteraction
        {
            get
            {
                // These application modes always treat both jaws as important.
                if (Config.ApplicationSettings.OrthoMode || Config.ApplicationSettings.PreoperativeRestorativeTreatmentPlanningMode || Config.ApplicationSettings.SyriBexMode || Config.ApplicationSettings.SmileDesignOnlyMode)
                {
                    return true;
                }
                ToothPartTypeCollection colImportantForRegularInteractionOrSeparateShowHide = ToothPartTypeCollection.SegmentedToothPartTypesIncludingOrthoPlannedTooth.
                        Join(ToothPartTypeCollection.Reconstructions.Join(ToothPartTypeCollection.ModelBuilderResults));
                // Otherwise a jaw counts when it is modeled or holds segmented, ortho planned,
                // reconstruction or model builder parts.
                bool wUpper = UpperModeling || UpperTeeth.Any(t => t.GetPartByType(colImportantForRegularInteractionOrSeparateShowHide) != null);
                bool wLower = LowerModeling || LowerTeeth.Any(t => t.GetPartByType(colImportantForRegularInteractionOrSeparateShowHide) != null);
                return wUpper && wLower;
            }
        }

        public bool EvenForAntagonistOrHealthyToothWeDoModeling
        {
            get
            {
                // Ortho mode, model creator mode or a required model build make even antagonist
                // and healthy-tooth jaws count as modeled.
                if (Config.ApplicationSettings.OrthoMode || Config.ApplicationSettings.ModelCreatorMode || ModelBuildingRequired == true)
                {
                    return true;
                }
                return false;
            }
        }

        public bool UpperModeling
        {
            get
            {
                // A jaw without upper teeth is never modeled; the forcing modes are checked only
                // after that.
                if (UpperTeeth.Count == 0)
                {
                    return false;
                }
                if (this.EvenForAntagonistOrHealthyToothWeDoModeling)
                {
                    return true;
                }
                foreach (Tooth t in UpperTeeth)
                {
                    // Ortho segmented or planned parts, segmented teeth in SyriBex mode, or any
                    // reconstruction type other than None and the missing or
                    // without-reconstruction types make the upper jaw count as modeled.
                    if (t[ToothPartType.OrthoSegmentedTooth] != null || t[ToothPartType.OrthoPlannedTooth] != null)
                    {
                        return true;
                    }
                    if (Config.ApplicationSettings.SyriBexMode && t[ToothPartType.SegmentedTooth] != null) return true;
                    if (!ReconstructionTypeCollection.TeethMissingOrWithoutReconstruction.Contains(t.ReconstructionType) && t.ReconstructionType != ReconstructionType.None)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool LowerModeling
        {
            get
            {
                // Mirrors UpperModeling for the lower teeth.
                if (LowerTeeth.Count == 0)
                {
                    return false;
                }
                if (this.EvenForAntagonistOrHealthyToothWeDoModeling)
                {
                    return true;
                }
                foreach (Tooth t in LowerTeeth)
                {
                    if (t[ToothPartType.OrthoSegmentedTooth] != null || t[ToothPartType.OrthoPlannedTooth] != null)
                    {
                        return true;
                    }
                    if (Config.ApplicationSettings.SyriBexMode && t[ToothPartType.SegmentedTooth] != null) return true;
                    if (!ReconstructionTypeCollection.TeethMissingOrWithoutReconstruction.Contains(t.ReconstructionType) && t.ReconstructionType != ReconstructionType.None)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Built from ProjectDir and ProjectName, e.g. "dir\A.pritaTraject" gives
        /// "dir\A.scanInfo".
        /// </summary>
        public string ScanInfoFile => ProjectDir + "\\" + ProjectName + ".scanInfo";

        /// <summary>
        /// Built the same way as ScanInfoFile, with the .modelInfo extension.
        /// </summary>
        public string ModelInfoFile => ProjectDir + "\\" + ProjectName + ".modelInfo";

        public string ConstructionInfoFile => ProjectDir + "\\" + ProjectName + ".constructionInfo";

        /// <summary>
        /// gets or sets the ".pritaTraject" project file path associatied with this jaw instance.
        /// Doesn't need to exist.
        /// </summary>
        public string ProjectFile
        {
            get
            {
                return m_ProjectFile;
            }
            set
            {
                // The path is made absolute against the process's current directory; a null value
                // throws from GetFullPath.
                m_ProjectFile = System.IO.Path.GetFullPath(value);
                try
                {
                    // Records whether the project directory contains .jawMotion files; errors
                    // during the lookup leave the previous value unchanged.
                    var wMotionFiles = System.IO.Directory.GetFiles(this.ProjectDir, "*.jawMotion").ToList();
                    this._ProjectDirContainedJawMotionFilesOnLoad = wMotionFiles.Count > 0;
                }
                catch (Exception) { }
            }
        }
        private string m_ProjectFile;

        [NonSerialized]
        private bool _ProjectDirContainedJawMotionFilesOnLoad = false;
        /// <summary>
        /// Not serialized: it reflects the last ProjectFile assignment in this run.
        /// </summary>
        public bool ProjectDirContainedJawMotionFilesOnLoad {
            get {
                return _ProjectDirContainedJawMotionFilesOnLoad;
            }
        }
        /// <summary>
        /// The ProjectFile is the file which was loaded at the start of the Viewer.
        /// </summary>
        public string ProjectFileOriginallyLoaded
        {
            get { return m_ProjectFileOriginallyLoaded; }
            set { m_ProjectFileOriginallyLoaded = value; }
        }
        private string m_ProjectFileOriginallyLoaded;
        public string ProjectImportedFromDevice;
        /// <summary>
        /// null: Unknown, not sure whether a project was loaded or not.
        /// true: A project was loaded
        /// false: No projct was loaded
        /// </summary>
        public bool? IsProjectFileLoaded
        {
            get
            {
                // Priority: a jaw created by loading scans is never a project load, a reader
                // version descriptor proves a load, and otherwise the originally loaded file
                // decides (null gives unknown, blank gives false).
                if (WasCreatedWithLoadJawInsteadOfLoadProject == true) return false;
                if (this.PritaTrajectReaderVersionDescriptor != null) return true;
                if (m_ProjectFileOriginallyLoaded == null) return null;
                if (String.IsNullOrWhiteSpace(m_ProjectFileOriginallyLoaded)) return false;
                return true;
            }
        }
        public string ProjectDir
        {
            get
            {
                if (m_ProjectFile == null)
                {
                    // Null when no project file was assigned; ProjectName behaves the same way.
                    return null;
                }
                return System.IO.Path.GetDirectoryName(m_ProjectFile);
            }
        }
        public string ProjectName
        {
            get
            {
                if (m_ProjectFile == null)
                {
                    return null;
                }
                return System.IO.Path.GetFileNameWithoutExtension(m_ProjectFile);
            }
        }

        /// <summary>
        /// One formatted piece of a project title, with a flag that marks pieces that contain
        /// patient names.
        /// </summary>
        public struct FormatProjectInfoPart
        {
            public string Value { get; set; }
            public bool IsSensitiveData { get; set; }

            public FormatProjectInfoPart(string value)
            {
                Value = value;
                IsSensitiveData = false;
            }
        }
        
        public List<FormatProjectInfoPart> FormatProjectInfoStringInParts(string format)
        {
            // IndexOf finds only the first occurrence of each token. A repeat of the same token
            // stays inside the preceding piece and is still replaced there, because Replace
            // replaces every occurrence.
            List<int> tokenPos = new List<int>
            {
                format.IndexOf("%j", StringComparison.Ordinal),
                format.IndexOf("%d", StringComparison.Ordinal),
                format.IndexOf("%n", StringComparison.Ordinal),
                format.IndexOf("%p", StringComparison.Ordinal),
                format.IndexOf("%f", StringComparison.Ordinal),
                format.IndexOf("%l", StringComparison.Ordinal),
                format.IndexOf("%I", StringComparison.Ordinal),
                format.IndexOf("%D", StringComparison.Ordinal),
                format.IndexOf("%T", StringComparison.Ordinal),
                format.IndexOf("%O", StringComparison.Ordinal)
            };
            // Tokens that do not occur are dropped; without any token, the whole format string
            // becomes one unchanged piece.
            tokenPos.RemoveAll(id => id == -1);

            if (tokenPos.IsNullOrEmpty())
            {
                return new List<FormatProjectInfoPart>() { new FormatProjectInfoPart(){Value = format} };
            }

            // Sorting the positions turns them into cut points. Example: "%j - %d" has positions 0
            // and 5, giving the pieces "%j - " and "%d".
            tokenPos.Sort();
            List<string> substrings = new List<string>();
            if (tokenPos.Count > 0 && tokenPos[0] > 0)
            {
                // Text before the first token becomes its own piece. Example: "Case %j" gives
                // "Case " and "%j".
                substrings.Add(format.Substring(0, tokenPos[0]));
            }
            for (var i = 0; i < tokenPos.Count - 1; i++)
            {
                var idx = tokenPos[i];
                var nextIdx = tokenPos[i + 1];
                substrings.Add(format.Substring(idx, nextIdx - idx));
            }

            if (tokenPos.Count > 0)
            {
                // The last piece runs from the final token to the end of the string.
                substrings.Add(format.Substring(tokenPos[tokenPos.Count - 1]));
            }

            var parts = new List<FormatProjectInfoPart>();
            foreach (var substring in substrings)
            {
                // Each piece is replaced separately, so a piece whose token is empty collapses
                // together with its trailing delimiters. Example: with project "A" and no creation
                // date, "%j - %d" gives "A - " and "", which join to "A - ".
                parts.Add(ReplaceTokenOrCleanDelimiterIfEmpty(substring));
            }
            return parts;
        }

        /// <summary>
        /// Matches any run of characters other than colon, dot, comma, slash, dash, underscore,
        /// semicolon and space, so IsMatch is false for an empty piece or a piece made only of
        /// those delimiters.
        /// </summary>
        readonly static Regex ProjectTitleFormatDelimitorsRegex = new Regex("[^\\:\\.,\\/\\-_; ]+", RegexOptions.Compiled);
        
        /// <summary>
        /// See: ConfigBase.ProjectTitleFormat
        /// Replaces the tokens %j, %d, %n, %p, %f, %l, %I, %O, %D and %T.
        /// A part consisting only of delimiters is cleared.
        /// </summary>
        private FormatProjectInfoPart ReplaceTokenOrCleanDelimiterIfEmpty(string format)
        {
            var part = new FormatProjectInfoPart(format);
            // String.Replace with a null replacement removes the token, so an unset project name
            // simply disappears.
            part.Value = part.Value.Replace("%j", this.ProjectName);
            part.Value = part.Value.Replace("%d", (this.ProjectCreationDate == null ? "" : this.ProjectCreationDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
            // The practice id is padded with leading zeros; example: 42 becomes "00042".
            part.Value = part.Value.Replace("%n", string.Format("{0:0000#}", this.PracticeId));
            part.Value = part.Value.Replace("%p", this.PracticeName);
            // The stored names are preferred; the non-serialized names are used only when the
            // stored ones are null.
            part.Value = part.Value.Replace("%f", (this.PatientNameFirst ?? this.PatientNameFirstNonSerializing));
            part.Value = part.Value.Replace("%l", (this.PatientName ?? this.PatientNameNonSerializing));
            part.Value = part.Value.Replace("%I", this.PatientId.ToString());
            string wImportedOrderId = this.ImportedOrderId;
            if (!String.IsNullOrWhiteSpace(wImportedOrderId))
            {
                string wID;
                // Only the order id without its import prefix is shown; the parsed id output is
                // not used.
                wImportedOrderId = DentalConfig.Utils.DentalScannerHelper.ParseImportedOrderIdWithoutImportPrefix(wImportedOrderId, out wID);
                part.Value = part.Value.Replace("%O", wImportedOrderId);
            }
            else
            {
                part.Value = part.Value.Replace("%O", "");
            }
            // %D and %T use the local time at the moment of formatting, not a stored date.
            part.Value = part.Value.Replace("%D", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            part.Value = part.Value.Replace("%T", DateTime.Now.ToString("HH:mm", CultureInfo.InvariantCulture));
            // Sensitivity is decided from the raw piece, so a name token marks the piece even when
            // the name was empty.
            if (format.Contains("%f") || format.Contains("%l")) part.IsSensitiveData = true;
            
            if (!ProjectTitleFormatDelimitorsRegex.IsMatch(part.Value))
            {
                part.Value = ""; // Do not show only delimiters
            }
            return part;
        }

        public string FormatProjectInfoString(string format)
        {
            // Joins the pieces without extra separators; the delimiters stay inside the pieces.
            return string.Concat(FormatProjectInfoStringInParts(format).Select(x => x.Value));
        }

        /// <summary>
        /// Returns true on success otherwise false.
        /// </summary>
        /// <returns></returns>
        public bool ProjectDirSetCurrentDirectoryToCheckWriteAccess(bool showErrorMessageBox)
        {
            String wfwd = this.ProjectDir;
            try
            {
                // A missing or nonexistent directory is turned into an exception, so it reaches
                // the same error path as failing access.
                if (String.IsNullOrEmpty(wfwd) || !System.IO.Directory.Exists(wfwd))
                {
                    throw new System.IO.DirectoryNotFoundException();
                }
                // Side effect: on success the whole process's current directory changes, which
                // also affects later relative paths such as in ProjectFile.
                System.IO.Directory.SetCurrentDirectory(wfwd);
                return true;
            }
            catch (Exception e)
            {
                if (showErrorMessageBox)
                {
                    DentalConfig.SolverenMessageBox.Show(Environment.NewLine + "Error:" + e.Message + Environment.NewLine + wfwd + Environment.NewLine + Environment.NewLine + DentalConfig.ConfigBase.Translation["ProjectDirSetCurrentDirectoryToCheckWriteAccessError"],
                        e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return false;
            }
        }

        private string _JawScannerGuess = null;
        public string JawScannerGuess
        {
            get { return _JawScannerGuess; }
            set { _JawScannerGuess = value; }
        }

        /// <summary>
        /// Not serialized; an int, and OnArticulatorActiveChanged receives the new value.
        /// </summary>
        [NonSerialized]
        int _IsArticulatorActive = 0;
        [field:NonSerialized]
        public event ArticulatorActiveChangedEventHandler OnArticulatorActiveChanged;

        public int IsArticulatorActive
        {
            get
            {
                return _IsArticulatorActive;
            }
            set
            {
                // Handlers are called synchronously and only when the value actually changes.
                if (_IsArticulatorActive != value)
                {
                    _IsArticulatorActive = value;
                    var handler = this.OnArticulatorActiveChanged;
                    handler?.Invoke(this, _IsArticulatorActive);
                }
            }
        }
        
        /// <summary>
        /// ModelBuilderSettings does normaly hold this information.
        /// Returns false if antagonist type is used, except articulator based.
        /// </summary>
        public bool HasArticulatorDataAlignmentAssumed => IsArticulatorDataAlignmentAssumed(ModelBuilderSettings);

        /// <summary>
        /// Per default the article will share the jaw aligenment with the antagonist type.
        /// </summary>
        public bool HasArticulatorDataAlignmentAssumedIgnoringAntagonistType => IsArticulatorDataAlignmentAssumed(ModelBuilderSettings, false, true);
        /// <summary>
        /// Determines if the article is assumed do output the correct model builder alignment
        /// for unregistered scandata not concerning the scan of the segmentation dataset if available. This assumption happen for instance for articulator workflows.
        /// </summary>
        /// <param name="modelBuilderSettings">The current ModelBuilderSettings used in Jaw.ModelBuilderSettings</param>
        /// <param name="ignoreExistingAutoArticulatorResults"></param>
        /// <returns></returns>
        public bool IsArticulatorDataAlignmentAssumed(ModelBuilderSettings modelBuilderSettings, bool ignoreExistingAutoArticulatorResults = false, bool ignoreAntagonistType = false)
        {
            // Once auto-articulator results existed and were all cleared, the alignment is no
            // longer assumed, whatever the other checks would say.
            if (_autoArticulatorWasUsedBeforeClear == true && (m_ArticulatorResults == null || m_ArticulatorResults.Count() == 0))
                return false;

            // In case of present articulator results (auto results only if not ignored) the articulator alignment is assumed
            if (m_ArticulatorResults != null && m_ArticulatorResults.Count(ar => (!ignoreExistingAutoArticulatorResults || !ar.Value.CreatedByAutoArticulator)) > 0)  
                return true;
            // A part still marked with the articulator registration processor also implies
            // articulator alignment.
            bool? running = AllParts?.Any(tp => tp.GetProcessorsUsed("PritaTracessors.ArticulatorRegistrationProcessor"));
            if (running == true)
            {
                return true;
            }
            // The antagonist type is considered only when not ignored: articulator types, and
            // registered jaws when the settings force the articulator, imply the alignment.
            if (!ignoreAntagonistType)
            {
                AntagonistType antagonistType = this.AntagonistType;
                if (antagonistType.IsArticulatorType())
                {
                    return true;
                }
                else if (antagonistType == AntagonistType.RegisteredJaws && Config.ApplicationSettings.ForceArticulatorInWizardForRegisteredJaws)
                {
                    return true;
                }
            }
            // Finally, a model type with an articulator alignment type set implies the alignment.
            if (modelBuilderSettings != null && modelBuilderSettings.ModelType != null && !string.IsNullOrEmpty(modelBuilderSettings.ModelType.ArticulatorAlignmentType))
            {
                return true;
            }
            return false;
        }

        public void SmileVideoGeneratedVideoDataAdded()
        {
            // Raised synchronously with a null sender.
            OnSmileVideoGeneratedVideoDataAdded?.Invoke(null, System.EventArgs.Empty);
        }

        public bool? HasArticulatorOrientation
        {
            get
            {
                // Sums the normalized occlusal axes per jaw, skipping antagonists and NaN axes,
                // and compares only the z parts of the sums.
                Vec3 wLowerSum = new Vec3(0d, 0d, 0d);
                foreach (Tooth t in LowerTeeth)
                {
                    if (t.ReconstructionType != ReconstructionType.Antagonist && !t.AxisOcclusal.isNaN)
                    {
                        wLowerSum += t.AxisOcclusal.GetNormalized();
                    }
                }
                Vec3 wUpperSum = new Vec3(0d, 0d, 0d);
                foreach (Tooth t in UpperTeeth)
                {
                    if (t.ReconstructionType != ReconstructionType.Antagonist && !t.AxisOcclusal.isNaN)
                    {
                        wUpperSum += t.AxisOcclusal.GetNormalized();
                    }
                }
                // Example: lower z 2 and upper z -2 give true; lower -2 and upper 2 give false;
                // both 0 give null; lower 1 and upper 1 match neither rule and give null.
                if (wLowerSum.z == 0d && wUpperSum.z == 0d) return null;
                if (wLowerSum.z >= 0d && wUpperSum.z <= 0d) return true;
                if (wUpperSum.z >= 0d && wLowerSum.z <= 0d) return false;
                return null;
            }
        }

        private JawMovementData _JawMovementData;

        public JawMovementData JawMovementData
        {
            get
            {
                return _JawMovementData;
            }
            set
            {
                _JawMovementData = value;
            }
        }

        /// <summary>
        /// Gets all the teeth of the jaw that are of the given reconstruction type.
        /// </summary>
        public List<Tooth> AllTeethOfType(ReconstructionType type)
        {
            List<Tooth> ret = new List<Tooth>();
            foreach (Tooth tooth in this.Teeth)
            {
                if (tooth.ReconstructionType == type)
                {
                    // The Contains check only prevents duplicates; AddTooth already refuses a
                    // tooth added twice.
                    if (ret.Contains(tooth) == false)
                        ret.Add(tooth);
                }
            }
            return ret;
        }
        public List<Tooth> AllTeethOfType(ReconstructionType type, bool onlyUpperIfTrue_otherwise_only_lower)
        {
            List<Tooth> ret = new List<Tooth>();
            foreach (Tooth tooth in this.Teeth)
            {
                if (tooth.ReconstructionType != type) continue;
                // With true only upper teeth pass, with false only lower teeth; teeth whose flag
                // is not true are skipped either way.
                if (onlyUpperIfTrue_otherwise_only_lower == true && tooth.IsUpper != true) continue;
                if (onlyUpperIfTrue_otherwise_only_lower == false && tooth.IsLower != true) continue;
                if (ret.Contains(tooth) == false)
                    ret.Add(tooth);
            }
            return ret;
        }
        public List<Tooth> AllTeethOfTypes(ReconstructionTypeCollection types)
        {
            List<Tooth> ret = new List<Tooth>();
            // A null or empty collection returns an empty list instead of matching nothing through
            // the loop.
            if (types == null || types.Count == 0)
            {
                return ret;
            }
            foreach (Tooth tooth in this.Teeth)
            {
                if (types.Contains(tooth.ReconstructionType) == true && ret.Contains(tooth) == false)
                {
                    ret.Add(tooth);
                }
            }
            return ret;
        }
        public List<Tooth> AllTeethOfTypes(ReconstructionTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower)
        {
            List<Tooth> ret = new List<Tooth>();
            if (types == null || types.Count == 0)
            {
                return ret;
            }
            foreach (Tooth tooth in this.Teeth)
            {
                // A null filter accepts teeth of both jaws.
                if (onlyUpperIfTrue_otherwise_only_lower == true && tooth.IsUpper != true) continue;
                if (onlyUpperIfTrue_otherwise_only_lower == false && tooth.IsLower != true) continue;
                if (types.Contains(tooth.ReconstructionType) == true && ret.Contains(tooth) == false)
                {
                    ret.Add(tooth);
                }
            }
            return ret;
        }

        public List<ToothPart> AllPartsOfType(ToothPartType type)
        {
            // Wraps the single type in a collection and uses the collection overload.
            return AllPartsOfType((ToothPartTypeCollection)(new ToothPartTypeCollection() { type }));
        }

        public List<ToothPart> AllPartsOfType(ToothPartTypeCollection type)
        {
            List<ToothPart> ret = new List<ToothPart>();
            if (type == null || type.Count == 0)
            {
                // A part shared by several teeth is returned once, because of the Contains check
                // below.
                return ret; // not searching for no type...
            }
            foreach (Tooth tooth in this.Teeth)
            {
                foreach (ToothPart part in tooth.Parts)
                {
                    if (type.Contains(part.PartType) && !ret.Contains(part))
                    {
                        ret.Add(part);
                    }
                }
            }
            return ret;
        }
        public List<ToothPart> AllPartsOfType(ToothPartTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower)
        {
            List<ToothPart> ret = new List<ToothPart>();
            if (types == null || types.Count == 0)
            {
                return ret; // not searching for no type...
            }
            foreach (Tooth tooth in this.Teeth)
            {
                // The jaw filter is applied per tooth, so a part spanning both jaws is found
                // through whichever of its teeth passes.
                if (onlyUpperIfTrue_otherwise_only_lower == true && tooth.IsUpper != true) continue;
                if (onlyUpperIfTrue_otherwise_only_lower == false && tooth.IsLower != true) continue;
                foreach (ToothPart part in tooth.Parts)
                {
                    if (types.Contains(part.PartType) && !ret.Contains(part))
                    {
                        ret.Add(part);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Collects the parts of the given types from all teeth, including the surfaces
        /// loaded from DICOM before the project was loaded.
        /// </summary>
        public List<ToothPart> AllPartsOfTypes(ToothPartTypeCollection types)
        {
            List<ToothPart> ret = new List<ToothPart>();
            if (types == null || types.Count == 0)
            {
                return ret; // not searching for no type...
            }
            foreach (Tooth tooth in this.Teeth)
            {
                foreach (ToothPart part in tooth.Parts)
                {
                    if (types.Contains(part.PartType) && !ret.Contains(part))
                    {
                        ret.Add(part);
                    }
                }
            }
            // When any requested type equals the type of any stored DICOM surface, the whole
            // surface list is appended, not only the matching surfaces.
            if (_beforeProjectLoadDicomSurfaces != null)
            {
                if (types.Any(tpt => _beforeProjectLoadDicomSurfaces.Select(x => x.PartType).Any(tpt2 => tpt == tpt2)))
                {
                    ret.AddRange(_beforeProjectLoadDicomSurfaces);
                }
            }
            return ret;
        }

        public List<ToothPart> AllPartsOfTypes(ToothPartTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower)
        {
            // Unlike the one-argument overload, this one does not add the DICOM surfaces.
            return AllPartsOfType(types, onlyUpperIfTrue_otherwise_only_lower);
        }

        public List<ToothPart> AllPartsThatAreNotOfTypes(ToothPartTypeCollection types)
        {
            List<ToothPart> ret = new List<ToothPart>();
            if (types == null || types.Count == 0)
            {
                return ret;
            }
            foreach (Tooth tooth in this.Teeth)
            {
                foreach (ToothPart part in tooth.Parts)
                {
                    if (!types.Contains(part.PartType) && !ret.Contains(part))
                    {
                        ret.Add(part);
                    }
                }
            }
            if (_beforeProjectLoadDicomSurfaces != null)
            {
                // The DICOM surfaces are appended only when none of the excluded types matches any
                // surface type.
                if (!types.Any(tpt => _beforeProjectLoadDicomSurfaces.Select(x => x.PartType).Any(tpt2 => tpt == tpt2)))
                {
                    ret.AddRange(_beforeProjectLoadDicomSurfaces);
                }
            }
            return ret;
        }

        public List<ToothPart> GetAllPartsByTypeOrderedByTypeList(ToothPartTypeCollection types)
        {
            return GetAllPartsByTypeOrderedByTypeList(types, null);
        }
        public List<ToothPart> GetAllPartsByTypeOrderedByTypeList(ToothPartTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower)
        {
            List<ToothPart> ret = AllPartsOfType(types, onlyUpperIfTrue_otherwise_only_lower);
            // Zero or one type needs no sorting, so the list is returned as found.
            if (ret == null || types == null || types.Count <= 1)
            {
                return ret;
            }
            // OrderBy is stable, so parts of the same type keep their found order. Example: types
            // [A,B] and found [B1,A1,B2] give [A1,B1,B2].
            return ret.OrderBy(p => types.IndexOf(p.PartType)).ToList();
        }

        /// <summary>
        /// The list object is its own lock; OnDeserialized recreates it when the loaded scene has
        /// none.
        /// </summary>
        private List<DentalMarkupObject> m_MarkupObjects = new List<DentalMarkupObject>();

        public void AddMarkupObject(DentalMarkupObject dmo)
        {
            if (dmo == null) return;
            lock (m_MarkupObjects)
            {
                // Duplicates are ignored without raising the event.
                if (!m_MarkupObjects.Contains(dmo))
                {
                    m_MarkupObjects.Add(dmo);
                    OnMarkupObjectsChanged(this, dmo, DentalMarkupObjectChangeType.AddedMarkupObject);
                }
            }
        }
        public bool RemoveMarkupObject(DentalMarkupObject dmo)
        {
            // The membership check runs before the lock. The removal event is raised with a null
            // markup object, so handlers cannot tell which one was removed.
            if (!m_MarkupObjects.Contains(dmo))
            {
                return false;
            }
            lock (m_MarkupObjects)
            {
                m_MarkupObjects.Remove(dmo);
                OnMarkupObjectsChanged(this, null, DentalMarkupObjectChangeType.RemovedMarkupObject);
            }
            return true;
        }

        /// <summary>
        /// Returns a new list containing all Markup Objects contained in this jaw.
        /// </summary>
        public List<DentalMarkupObject> MarkupObjects
        {
            get
            {
                lock (m_MarkupObjects)
                {
                    // Returns a copy, so callers can enumerate it while markups are added or
                    // removed.
                    return new List<DentalMarkupObject>(m_MarkupObjects);
                }
            }
        }
        /// <summary>
        /// Adjusts all markup object for the matrix mat. That means that markup objects are: MatrixToWorld *= mat;
        /// applied. If specialToothNumberList is non-null, only those markup objects are Transformed which having at least one of the teeth
        /// stored in this list.
        /// </summary>
        public List<DentalMarkupObject> MarkupObjectsTransformAllToothRelated(Matrix4 mat, List<Tooth> specialToothNumberList = null)
        {
            // Throws for an unusable matrix, and returns an empty list for the identity matrix or
            // an empty filter list, because then nothing would move.
            if (mat.isNaN_Or_Infinity || mat.isZero) throw new ArgumentException("mat is NaN or zero");
            List<DentalMarkupObject> wMoList = new List<DentalMarkupObject>();
            if (mat.isIdentity) return wMoList;
            if (specialToothNumberList != null && specialToothNumberList.Count == 0) return wMoList;
            foreach (var wMo in this.MarkupObjects)
            {
                var wTList = wMo.ClickTeeth;
                // Markups that are not attached to any tooth are never transformed.
                if (wTList == null || wTList.Count == 0) continue;
                // Without a filter, every tooth-related markup moves; with one, a markup moves
                // when it shares at least one tooth with the filter.
                if (specialToothNumberList == null || specialToothNumberList.Any(s => wTList.Contains(s)))
                {
                    wMo.TransformWithDataUpdate(mat);
                    wMoList.Add(wMo);
                }
            }
            return wMoList;
        }
        /// <summary>
        /// Adjusts all Helpers for the matrix mat and also for world. That means that all SmileDesign Part's MatrixToWorld *= mat;
        /// applied if Not matrixToWorldAlreadySet.
        /// </summary>
        public List<SmileDesign.Helpers.Helper> SmileDesignHelpersTransformAllToothRelated(Matrix4 mat, bool matrixToWorldAlreadySet)
        {
            // Same matrix checks as MarkupObjectsTransformAllToothRelated.
            if (mat.isNaN_Or_Infinity || mat.isZero) throw new ArgumentException("mat is NaN or zero");
            List<SmileDesign.Helpers.Helper> wHl = new List<SmileDesign.Helpers.Helper>();
            if (mat.isIdentity) return wHl;
            foreach (var wMo in this.AllPartsOfType(ToothPartType.SmileDesignHelper))
            {
                // The world matrix is multiplied only when the caller has not applied it already;
                // the axes are always transformed.
                if (!matrixToWorldAlreadySet) wMo.MatrixToWorld = wMo.MatrixToWorld * mat;
                wMo.ApplyTransformationToToothPartAxes(mat);
                wHl.Add(wMo as SmileDesign.Helpers.Helper);
            }
            return wHl;
        }

        /// <summary>
        /// If true is returned the lock could be done. If false is returned the lock could not be done, maybe this.Teeth == null.
        /// At the end of lock processing, ThreadLockJawDisable must be called.
        /// </summary>
        /// <returns></returns>
        public bool ThreadLockJawEnable()
        {
            // Enters the monitor of the tooth list that the Teeth getter and the tooth list
            // changes lock, so other threads block on the tooth list until ThreadLockJawDisable.
            if (this.m_Teeth == null) return false;
            System.Threading.Monitor.Enter(this.m_Teeth);
            return true;
        }

        /// <summary>
        /// This must be called after successful call to ThreadLockJawEnable in a finally block!
        /// </summary>
        /// <returns></returns>
        public bool ThreadLockJawDisable()
        {
            if (this.m_Teeth == null) return false;
            // Exiting requires that the calling thread holds the monitor, so this must pair with a
            // successful ThreadLockJawEnable on the same thread.
            System.Threading.Monitor.Exit(this.m_Teeth);
            return true;
        }


        /// <summary>
        /// In case that scene file loaded here is later information import etc. ... 
        /// Warning: Can be incorrect. All meshes may have own scenes!
        /// </summary>
        public Scene SceneOfFirstPart
        {
            get
            {
                foreach (var v in this.Teeth)
                {
                    foreach (var p in v.Parts)
                    {
                        // Returns the scene of the first part of the first tooth that has parts;
                        // teeth without parts are skipped.
                        return p.Scene;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns all parts of this jaw merged in a single list.
        /// </summary>
        public List<ToothPart> AllParts
        {
            get
            {
                List<ToothPart> ret = new List<ToothPart>();
                foreach (var v in this.Teeth)
                {
                    foreach (var p in v.Parts)
                    {
                        // A part shared by several teeth is listed once; the Contains check makes
                        // this quadratic in the number of parts.
                        if (!ret.Contains(p))
                            ret.Add(p);
                    }
                }
                return ret;
            }
        }
        /// <summary>
        /// Returns all parts of this jaw merged in a single list filtering for given upper/lower argument.
        ///</summary>
        /// <param name="InUpper_otherwise_lower_jaw_only">If not null only teeth of upper/lower jaw are returned.</param>
        /// <returns>findings or mepty array, non-null</returns>
        public List<ToothPart> AllPartsOfOneJaw(bool? InUpper_otherwise_lower_jaw_only)
        {
            List<ToothPart> ret = new List<ToothPart>();
            foreach (var tea in this.Teeth)
            {
                // With a filter, both the tooth and each of its parts must match; a null IsUpper
                // never matches a filter.
                if (InUpper_otherwise_lower_jaw_only != null && InUpper_otherwise_lower_jaw_only != tea.IsUpper) continue;
                foreach (var p in tea.Parts)
                {
                    if (InUpper_otherwise_lower_jaw_only != null && InUpper_otherwise_lower_jaw_only != p.IsUpper) continue;
                    if (!ret.Contains(p))
                        ret.Add(p);
                }
            }
            return ret;
        }
        public List<ToothPartType> AllPartTypes
        {
            get
            {
                List<ToothPartType> ret = new List<ToothPartType>();
                foreach (var t in this.Teeth)
                {
                    foreach (var p in t.Parts)
                    {
                        // Each part type is listed once, in the order first found.
                        if (!ret.Contains(p.PartType))
                            ret.Add(p.PartType);
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// The tooth list; guarded by locking the list itself, and also the lock for the
        /// removed-tooth storage.
        /// </summary>
        private List<Tooth> m_Teeth = new List<Tooth>();
        public List<Tooth> Teeth
        {
            get
            {
                lock (m_Teeth)
                {
                    // Returns a copy made under the lock, so callers can iterate while teeth are
                    // added or removed.
                    var q = new List<Tooth>(m_Teeth);
                    return q;
                }
            }
        }

        /// <summary>
        /// Teeth are sorted by their tooth term sequence
        /// (BEWARE !!! ... so (positive) tooth numbers are first, and then negative (in other words lower, then upper),
        /// then 0)
        /// Name should be better: TeethSortedInAscendingOrderByToothTermSequence
        /// </summary>
        public List<Tooth> TeethSortedInAscendingOrder
        {
            get
            {
                lock (m_Teeth)
                {
                    var q = m_Teeth.OrderBy(t => t.ToothNumber);
                    return q.ToList();
                }
            }
        }

        /// <summary>
        /// Teeth are sorted along their jaw (the anterior order is lower inner 1, lower outer 1, upper inner 1, upper outer 1, ..., lower inner 8, upper inner 8, lower outer 8, upper outer 8!
        /// see also method Tooth.ToothSorterHierarchy
        /// </summary>
        public List<Tooth> TeethSortedAlongJaw
        {
            get
            {
                lock (m_Teeth)
                {
                    // Sorted by the extended tooth number, the same key used by the scan hash
                    // property.
                    var q = m_Teeth.OrderBy(t => ToothSorter.TOOTH_NUMBER_TO_EXTENDED(t.ToothNumber));
                    return q.ToList();
                }
            }
        }

        public String ToothLibrary
        {
            get
            {
                // Falls back to the application's default library when nothing was preselected.
                if (this.PreselectedToothLibrary == null) return Config.ApplicationSettings.DefaultToothLibrary;
                return this.PreselectedToothLibrary;
            }
        }
        public String PreselectedToothLibrary;


        public void AddTooth(Tooth t)
        {
            lock (m_Teeth)
            {
                // Adding a tooth that is already present throws instead of being ignored.
                if (m_Teeth.Contains(t))
                {
                    throw new Exception("Jaw.AddTooth was called on existing tooth!");
                }
                m_Teeth.Add(t);
            }
            // Back-reference and events are set up outside the lock, after the tooth is in the
            // list.
            t.Jaw = this;
            RegisterEventsForTooth(t);
            // First the tooth-added event, then one part-added notification per existing part,
            // sent synchronously to OnToothPartChanged.
            RaiseOnToothChanged(t, true, ToothChangedReason.PartAdded);
            foreach (var p in t.Parts)
            {
                this.ToothPartChanged(t, new ChangedEventArgs(true, p, ToothChangedReason.PartAdded, new List<Tooth>() { t }));
            }
        }

        private void RegisterEventsForTooth(Tooth t)
        {
            // These subscriptions must be repeated after deserialization, because events are not
            // serialized; OnDeserialized does that.
            t.OnSelectionChanged += ToothSelectionChanged;
            t.OnChanged += ToothPartChanged;
            t.OnChangedInAnyThread += ToothOnChangedInAnyThread;
            t.OnToothNumberChanged += ToothNumberChanged;
        }

        private void ToothOnChangedInAnyThread(object sender, ChangedEventArgs e)
        {
            // Forwarded synchronously on whatever thread the tooth raised the event.
            if (this.OnToothPartChangedInAnyThread != null)
            {
                this.OnToothPartChangedInAnyThread(sender, e);
            }
        }

        #region serilaize - deserialize

        [OnSerializing()]
        internal void OnSerializingMethod(StreamingContext context)
        {
            // The save time is stamped when serialization starts, so the file contains the time of
            // this save.
            this.LastSceneSaveDateTime = DateTime.Now;
        }

        [OnDeserialized()]
        internal void OnDeserialized(StreamingContext context)
        {
            // The formatter does not run field initializers or constructors, so the list and the
            // lock counter are recreated here.
            if (this.m_MarkupObjects == null)
            {
                this.m_MarkupObjects = new List<DentalMarkupObject>();
            }
            this.m_ToothSelectionDisabledLockCount = new InterlockedInteger(0);

            // A zero or invalid stored jaw transformation is replaced by the identity, so an older
            // file cannot leave a degenerate matrix.
            if (this._currentJawTransformationUpperJaw.isNaN_Or_Infinity || this._currentJawTransformationUpperJaw.isZero)
            {
                this._currentJawTransformationUpperJaw = Matrix4.Identity;
            }
            if (this._currentJawTransformationLowerJaw.isNaN_Or_Infinity || this._currentJawTransformationLowerJaw.isZero)
            {
                this._currentJawTransformationLowerJaw = Matrix4.Identity;
            }
            if (string.IsNullOrEmpty(this.DesignGUID))
            {
                this.DesignGUID = Guid.NewGuid().ToString();
            }
            
            // The tooth events have to be registered again, because event fields are not
            // serialized.
            foreach (var t in this.Teeth)
            {
                RegisterEventsForTooth(t);
            }

            try
            {
                // Every load adds a history token; a failure here is ignored so loading continues.
                this.AddJawSceneHistoryToken();
            }
            catch (Exception)
            {
            }

            // An application setting can force the digital impression flag; an undefined
            // antagonist type is switched to match.
            if (Config.ApplicationSettings.PritaTrajectForceDigitalImpressionScan)
            {
                this._DigitalImpressionScan = true;
                if (this.AntagonistType == AntagonistType.Undefined)
                {
                    this.AntagonistType = AntagonistType.DigitalImpressionScan;
                }
            }
            // With this setting, anatomic inlays become veneers when the scene is loaded.
            if(Config.ApplicationSettings.LoadInlaysAsVeneer)
            {
                foreach(var v in this.Teeth)
                {
                    if(v.ReconstructionType == ReconstructionType.AnatomicInlay)
                    {
                        v.ReconstructionType = ReconstructionType.Veneer;
                    }
                }
            }

            // Articulator results computed with a tilt matrix that was never applied are dropped
            // right after loading.
            this.ClearArticulatorResultsWithUnappliedTiltProjectMatrices();

            if (_TreatmentPlanOptions != null)
            {
                // Removing before adding keeps the subscription single even if one already exists.
                TreatmentPlanOptions.PropertyChanged -= this._TreatmentPlanOptions_PropertyChanged;
                TreatmentPlanOptions.PropertyChanged += this._TreatmentPlanOptions_PropertyChanged;
            }

            // Scenes without a PatientIdDto get a new one; the legacy patient id becomes its
            // original id and the first entry in its history.
            if (PatientIdDto == null)
            {
                this.PatientIdDto = new SyriBex.PatientIdDto();
                if (DentalConfig.Extensions.StringExtension.IsNotNullNorEmpty(this._patientIdForSyriBexBackend))
                {
                    PatientIdDto.OriginalPatientId = this._patientIdForSyriBexBackend;
                    PatientIdDto.PatientIdHistory.Add(PatientIdDto.OriginalPatientId);
                }
            }
            // The overwrite flag is reset, so random patient id mode resets the id again on the
            // next read.
            this.PatientIdForSyriBexBackendOverwritten = false;
        }

        /// <summary>
        /// Weak references, so parts collected before OnDeserializedSceneFile runs are simply
        /// skipped.
        /// </summary>
        [NonSerialized]
        private List<WeakReferenceT<ToothPart>> m_OnDeserializedSceneFileEnqueueLostToothPart;
        /// <summary>
        /// After deserialization (loading project with a new software version)
        /// it is possible that some ToothParts are not called again via loop from the software.
        /// If they were missing and found again as valid meshes in reflection list of this project / 
        /// scene file we store them here. They get lost otherwise !!!
        /// </summary>
        /// <param name="tp">not null to be stored in m_OnDeserializedSceneFileEnqueueLostToothPart</param>
        public void OnDeserializedSceneFileEnqueueLostToothPart(ToothPart tp)
        {
            if (tp == null)
                return;
            // The list is created on first use and set to null again after OnDeserializedSceneFile
            // has processed it.
            if (m_OnDeserializedSceneFileEnqueueLostToothPart == null)
                m_OnDeserializedSceneFileEnqueueLostToothPart = new List<WeakReferenceT<ToothPart>>();
            m_OnDeserializedSceneFileEnqueueLostToothPart.Add(new WeakReferenceT<ToothPart>(tp));
        }
        public void OnDeserializedSceneFile()
        {
            if (this.m_ArticulatorResults != null)
            {
                // Loaded articulator results get their jaw back-reference restored.
                foreach (var type in this.m_ArticulatorResults.Keys)
                {
                    var result = this.m_ArticulatorResults[type];
                    if (result != null)
                    {
                        result.Jaw = this;
                    }
                }
            }
            if (this.m_Teeth != null)
            {
                foreach (ToothPart tp in this.AllParts)
                {
                    tp.OnDeserializedSceneFile();
                }
            }
            if (this.m_OnDeserializedSceneFileEnqueueLostToothPart != null)
            {
                foreach (var wtpr in this.m_OnDeserializedSceneFileEnqueueLostToothPart)
                {
                    var tp = wtpr.Target;
                    // A queued part is processed only when it is still alive, not disposed and not
                    // attached to a tooth, because attached parts were already handled through
                    // AllParts.
                    if (tp == null || tp.IsDisposedViewerObject || tp.Tooth != null) continue;
                    tp.OnDeserializedSceneFile();
                }
                this.m_OnDeserializedSceneFileEnqueueLostToothPart = null;
            }
            // A stored non-identity jaw movement transformation means the scene was saved in the
            // middle of a movement.
            if (CurrentJawTransformationLowerJawActive || CurrentJawTransformationUpperJawActive)
            {
                // The scene file was stored with an active jaw movement transformation - try to revert it.
                DentalConfig.ErrorReporting.AddSessionEvent("WarningSceneFileWasStoredWithActiveJawMovementBuildMax");
                Action wAction = () =>
                {
                    try
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("WarningSceneFileWasStoredWithActiveJawMovementBuildMax.RevertExistingJawMovement");
                        IJawMovementControl.RevertExistingJawMovement(this);
                        if (Config.ApplicationSettings.ShowWarningIfSceneFileWasStoredWithActiveJawMovementBuildMax)
                            DentalConfig.SolverenMessageBox.Show("Developer Warning: SceneFileWasStoredWithActiveJawMovement");
                    }
                    catch (Exception e)
                    {
                        DentalConfig.ErrorReporting.AddSessionEvent("ErrorSceneFileWasStoredWithActiveJawMovementBuildMax.RevertExistingJawMovementCrashed");
                        DentalConfig.ErrorReporting.HandleException(new Exception("SceneFileWasStoredWithActiveJawMovement resolve issue", e), false);
                    }
                };
                // The revert runs at once on the dispatcher thread, and otherwise is queued at
                // Send priority, without waiting for it.
                if (this.Dispatcher.CheckAccess())
                {
                    wAction();
                }
                else
                {
                    this.Dispatcher.BeginInvoke(wAction, DispatcherPriority.Send);
                }
            }
            // Runs again at the end, after the parts have finished their own deserialization.
            ClearArticulatorResultsWithUnappliedTiltProjectMatrices();
        }
        #endregion serilaize - deserialize

        #region RaiseEvent

        public void RaiseOnArticulatorResultChanged(ArticulatorMovementType type)
        {
            // Always queued on the dispatcher, even when called on its thread, so handlers run
            // after the current operation.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new SendOrPostCallback((a) =>
            {
                if (this.OnArticulatorResultChanged != null)
                {
                    this.OnArticulatorResultChanged(this, new ArticulatorEventArgs(type));
                }
            }), null);
        }

        [field:NonSerialized]
        public event SelectionChangedEventHandler OnSelectionChanged;
        [field:NonSerialized]
        public event ToothPartChangedEventHandler OnToothPartChanged;
        [field:NonSerialized]
        public event ToothPartChangedEventHandler OnToothPartChangedInAnyThread;
        [field:NonSerialized]
        public event ToothChangedEventHandler OnToothChanged;
        [field:NonSerialized]
        public event ArticulatorChangedEventHandler OnArticulatorResultChanged;

        /// <summary>
        /// This event is forwarded from the TreatMentPlanOption type to plain jaw type.
        /// </summary>
        [field: NonSerialized]
        public event TreatmentPlanOptionsChangedEventHandler OnTreatmentPlanOptionsChanged;

        [field:NonSerialized]
        public event System.EventHandler OnArticulatorSettingsMoveLowerJawDefaultChanged;

        /// <summary>
        /// Raised when the articulator results were saved to the jaw.
        /// </summary>
        [field: NonSerialized]
        public event System.EventHandler OnArticulatorSaveResultsToJawCompleted;

        [field: NonSerialized]
        public event System.EventHandler OnSmileVideoGeneratedVideoDataAdded;

        public void RaiseOnArticulatorSaveResultsToJawCompleted()
        {
            // Queued on the dispatcher at Input priority, like the other articulator events.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new SendOrPostCallback((a) =>
            {
                if (this.OnArticulatorSaveResultsToJawCompleted != null)
                {
                    this.OnArticulatorSaveResultsToJawCompleted(this, new System.EventArgs());
                }
            }), null);
        }
        
        public void RaiseOnArticulatorSettingsMoveLowerJawDefaultChanged()
        {
            // Queued at Input priority; ArticulatorResults_ArticulatorName raises this on every
            // assignment.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new SendOrPostCallback((a) =>
            {
                if (this.OnArticulatorSettingsMoveLowerJawDefaultChanged != null)
                {
                    this.OnArticulatorSettingsMoveLowerJawDefaultChanged(this, new System.EventArgs());
                }
            }), null);
        }

        #region Implant Planning
        /// <summary>
        /// Only change triggered via Jaw.ImplantPlanningData set will trigger this event!!!
        /// </summary>
        [field:NonSerialized]
        public event ImplantPlanningDataChangedEventHandler OnImplantPlanningDataChanged;

        /// <summary>
        /// Only change triggered via Jaw.ImplantPlanningData set will trigger this event!!!
        /// </summary>
        public void RaiseOnImplantPlanningDataChanged(ImplantPlanningData oldData, ImplantPlanningData newData)
        {
            // On the dispatcher thread the handlers run at once, and otherwise they are queued.
            // With no dispatcher assigned, Dispatcher returns the current one, so this branch is
            // always taken.
            if (this.Dispatcher == Dispatcher.CurrentDispatcher)
            {
                if (this.OnImplantPlanningDataChanged != null)
                {
                    this.OnImplantPlanningDataChanged(this, new ImplantPlanningDataEventArgs(oldData, newData));
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new SendOrPostCallback((a) =>
                {
                    if (this.OnImplantPlanningDataChanged != null)
                    {
                        this.OnImplantPlanningDataChanged(this, new ImplantPlanningDataEventArgs(oldData, newData));
                    }
                }), null);
            }
        }
        #endregion Implant Planning

        public void RaiseOnToothChanged(Tooth t, bool? WasAdded, ToothChangedReason Reasons = ToothChangedReason.Unspecified)
        {
            List<Tooth> tList = null;
            if (t != null)
            {
                // A null tooth gives a null tooth list in the event arguments.
                tList = new List<Tooth>() { t };
            }
            // Same synchronous-or-queued rule as RaiseOnImplantPlanningDataChanged.
            if (this.Dispatcher == System.Windows.Threading.Dispatcher.CurrentDispatcher)
            {
                if (this.OnToothChanged != null)
                {
                    this.OnToothChanged(t, new ChangedEventArgs(WasAdded, null, Reasons, tList));
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new SendOrPostCallback((a) =>
                {
                    if (this.OnToothChanged != null)
                    {
                        this.OnToothChanged(t, new ChangedEventArgs(WasAdded, null, Reasons, tList));
                    }
                }), null);
            }
        }

        /// <summary>
        /// Triggers the OnAntagonistTypeChanged event
        /// </summary>
        public void RaiseOnAntagonistTypeChanged()
        {
            // Always queued on the dispatcher at Input priority.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new SendOrPostCallback((a) =>
            {
                if (this.OnAntagonistTypeChanged != null)
                {
                    this.OnAntagonistTypeChanged(this, new System.EventArgs());
                }
            }), null);
        }

        [field:NonSerialized]
        public event System.EventHandler OnAntagonistTypeChanged;

        /// <summary>
        /// RebuildAllGroupTreesAndUIsSoon => For debugging it is good to call
        /// See TreeView.ModelCreatorGroupTreeView
        /// </summary>
        public void RaiseRebuildAllGroupTreesAndUIsSoon()
        {
            // Raises one tooth changed event per tooth with the rebuild reason, so listeners
            // refresh everything.
            foreach (var t in this.Teeth)
            {
                RaiseOnToothChanged(t, null, ToothChangedReason.RebuildAllGroupTreesAndUIsSoon);
            }
        }

        #endregion RaiseEvent    
        /// <summary>
        /// Entries pair a weak reference to a removed part with the part's text and a flag value
        /// made from bits.
        /// </summary>
        public class DebugHelper_PartsRemovedLately :
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.WeakReference, KeyValuePair<string, int>>>
        {

        }

        /// <summary>
        /// This property returns a debug helper object.
        /// Never released ToothPart are e.g. a common problem.
        /// </summary>
        public DebugHelper_PartsRemovedLately m_DebugHelper_PartsRemovedLately
        {
            get
            {
                // A garbage collection runs first, so only parts that survive it are reported.
                DentalBaseDotNet.Viewer.GarbageCollector();
                var q = new DebugHelper_PartsRemovedLately();
                List<ToothPart> wProcessedToothParts = new List<ToothPart>();
                foreach (var t in Teeth)
                {
                    if (t.m_DebugHelper_PartsRemovedLately != null) // is not a jaw ToothPart (may be ok)
                    {
                        foreach (var w in t.m_DebugHelper_PartsRemovedLately)
                        {
                            // Bit 1 means the reference is still alive and bit 2 that it tracks
                            // resurrection. Example: a live part without resurrection tracking
                            // gives 1; a flag of 0 is never reported.
                            int wWeakRef = 0;
                            if (w.IsAlive)
                            {
                                wWeakRef = wWeakRef | 1;
                            }
                            if (w.TrackResurrection)
                            {
                                wWeakRef = wWeakRef | 2;
                            }
                            if (wWeakRef != 0)
                            {
                                if (w.Target != null)
                                {
                                    var wp = w.Target as EvreNor.ToothPart;
                                    // A part removed from several teeth is reported once.
                                    if (wp != null && !wProcessedToothParts.Contains(wp))
                                    {
                                        wProcessedToothParts.Add(wp);
                                        q.Add(new System.Collections.Generic.KeyValuePair<WeakReference, KeyValuePair<string, int>>(w, new KeyValuePair<string, int>(wp.ToString(), wWeakRef)));
                                    }
                                }
                            }
                        }
                    }
                }
                return q;
            }
        }
        /// <summary>
        /// The final part removed from the jaw is also unregistered, not only the tooth is set repurpsed for gum or abutment. 
        /// (previously only gum was considered)
        /// </summary>
        public void RemovePart(ToothPart part)
        {
            if (part == null) return;
            // The part is removed from every tooth it belongs to; a part without a tooth list is
            // ignored.
            List<Tooth> wTl = part.Teeth;
            if (wTl == null) return;
            foreach (Tooth t in wTl)
            {
                t.RemovePart(part);
            }
        }

        public void RemoveParts(List<ToothPart> parts)
        {
            if (parts == null || parts.Count == 0) return;
            // Iterates a copy, so the caller's list may change while parts are removed.
            foreach (var t in new List<ToothPart>(parts))
            {
                RemovePart(t);
            }
        }

        public void RemovePart(ToothPartType type)
        {
            // The single type is wrapped in a collection and passed to RemoveParts.
            RemoveParts(new ToothPartTypeCollection(type));
        }

        public void RemoveParts(ToothPartTypeCollection partTypes)
        {
            if (partTypes == null || partTypes.Count == 0) return;
            // Removal is done per tooth on a copy of the tooth list.
            List<Tooth> foreachMe = this.Teeth;
            if (foreachMe == null) return;
            foreach (var t in foreachMe)
            {
                t.RemoveParts(partTypes);
            }
        }

        public bool RemoveTooth(Tooth t)
        {
            // Returns false for a tooth that does not belong to this jaw.
            if (!this.Teeth.Contains(t))
                return false;
            // The parts go first, then the tooth leaves the list under the lock, and the removal
            // event is raised last.
            t.RemoveAllParts();
            lock (m_Teeth)
            {
                m_Teeth.Remove(t);
            }
            // Three of the four handlers registered by RegisterEventsForTooth are removed here.
            t.OnSelectionChanged -= this.ToothSelectionChanged;
            t.OnChanged -= this.ToothPartChanged;
            t.OnToothNumberChanged -= this.ToothNumberChanged;
            RaiseOnToothChanged(t, false, ToothChangedReason.PartRemoved);
            return true;
        }



        /// <summary>
        /// Removed teeth kept for reuse, keyed by tooth number; created on the first add and
        /// guarded by the tooth list lock.
        /// </summary>
        private Dictionary<int, Tooth> m_RemovedToothStorageForLaterRepurposing;

        /// <summary>
        /// Meshes are stored without any MatrixToWorld Applied... This data can be reused inside DentalApps meshes, but without any Nodes-> 
        /// =>When regenerating these meshes ... The Nodes are copied
        /// </summary>
        public Dictionary<int, Tooth> RemovedToothStorageForLaterRepurposing
        {
            get
            {
                lock (m_Teeth)
                {
                    if (this.m_RemovedToothStorageForLaterRepurposing == null)
                    {
                        // Returns a copy, or an empty dictionary before the first add.
                        return new Dictionary<int, Tooth>();
                    }
                    return new Dictionary<int, Tooth>(this.m_RemovedToothStorageForLaterRepurposing);
                }
            }
        }

        public bool RemovedToothStorageAdd(Tooth t, bool overwriteExisting)
        {
            lock (m_Teeth)
            {
                if (t == null)
                {
                    return false;
                }
                // The tooth must belong to no jaw or to this jaw and must have no parts left;
                // Trace.Assert reports a violation but does not stop.
                System.Diagnostics.Trace.Assert(t.Jaw == null || ReferenceEquals(t.Jaw, this), "t.Jaw == null || ReferenceEquals(t.Jaw, this)");
                System.Diagnostics.Trace.Assert(t.Parts.Count == 0, "t.Parts.Count == 0");
                if (this.m_RemovedToothStorageForLaterRepurposing == null)
                {
                    this.m_RemovedToothStorageForLaterRepurposing = new Dictionary<int, Tooth>();
                }
                // An existing entry for the same tooth number is kept and false is returned,
                // unless overwriting is requested.
                if (this.m_RemovedToothStorageForLaterRepurposing.ContainsKey(t.ToothNumber) && !overwriteExisting)
                {
                    return false;
                }
                this.m_RemovedToothStorageForLaterRepurposing[t.ToothNumber] = t;
                return true;
            }
        }
        public bool RemovedToothStorageDelete(int toothNumber)
        {
            lock (m_Teeth)
            {
                if (this.m_RemovedToothStorageForLaterRepurposing == null)
                {
                    return false;
                }
                return this.m_RemovedToothStorageForLaterRepurposing.Remove(toothNumber);
            }
        }
        /// <summary>
        /// Returns null for an unknown number; with removeFromStorage the tooth is taken out of the
        /// storage.
        /// </summary>
        public Tooth RemovedToothStorageGet(int toothNumber, bool removeFromStorage)
        {
            lock (m_Teeth)
            {
                if (this.m_RemovedToothStorageForLaterRepurposing == null)
                {
                    return null;
                }
                if (!this.m_RemovedToothStorageForLaterRepurposing.ContainsKey(toothNumber))
                {
                    return null;
                }
                var wRet = this.m_RemovedToothStorageForLaterRepurposing[toothNumber];
                if (removeFromStorage)
                {
                    this.m_RemovedToothStorageForLaterRepurposing.Remove(toothNumber);
                }
                return wRet;
            }
        }
        /// <summary>
        /// Returns a list containing all upper teeth
        /// </summary>
        /// <returns></returns>
        public List<Tooth> UpperTeeth
        {
            get
            {
                List<Tooth> ret = new List<Tooth>();
                foreach (Tooth t in this.Teeth)
                {
                    // Teeth whose IsUpper is not true are left out.
                    if (t.IsUpper == true)
                    {
                        ret.Add(t);
                    }
                }
                return ret;
            }
        }
        /// <summary>
        /// Returns a list containing all lower teeth
        /// </summary>
        /// <returns></returns>
        public List<Tooth> LowerTeeth
        {
            get
            {
                List<Tooth> ret = new List<Tooth>();
                foreach (Tooth t in this.Teeth)
                {
                    // Teeth whose IsLower is not true are left out.
                    if (t.IsLower == true)
                    {
                        ret.Add(t);
                    }
                }
                return ret;
            }
        }

        public List<Tooth> UpperTeethWithReconstructions => UpperTeethWithReconstructionTypes(ReconstructionTypeCollection.TeethWithReconstructions);
        public List<Tooth> LowerTeethWithReconstructions => LowerTeethWithReconstructionTypes(ReconstructionTypeCollection.TeethWithReconstructions);
        public List<Tooth> TeethWithReconstructions => AllTeethOfTypes(ReconstructionTypeCollection.TeethWithReconstructions);
        public List<Tooth> TeethMissingOrWithoutReconstruction => AllTeethOfTypes(ReconstructionTypeCollection.TeethMissingOrWithoutReconstruction);

        public List<Tooth> UpperTeethWithReconstructionTypes(ReconstructionTypeCollection col)
        {
            // A null collection returns all upper teeth instead of none.
            if (col == null) return UpperTeeth;
            return this.AllTeethOfTypes(col, true);
        }

        public List<Tooth> LowerTeethWithReconstructionTypes(ReconstructionTypeCollection col)
        {
            if (col == null) return LowerTeeth;
            return this.AllTeethOfTypes(col, false);
        }

        public static bool? JawTypeToBoolUpperLowerForTeethOfSameJaw(JawType jawType)
        {
            // JawType.None, and any value not listed, throws; Both maps to null, which means both
            // jaws.
            switch (jawType)
            {
                case JawType.Lower: return false;
                case JawType.Upper: return true;
                case JawType.Both: return null;
                case JawType.None: throw new ArgumentOutOfRangeException("Invalid jawType=" + jawType.ToString());
            }
            throw new ArgumentOutOfRangeException("Invalid jawType=" + jawType.ToString());
        }

        public List<Tooth> TeethOfSameJaw(JawType jawType)
        {
            // None yields an empty list here instead of the exception from the mapping.
            if (jawType == JawType.None) return new List<Tooth>();
            return TeethOfSameJaw(JawTypeToBoolUpperLowerForTeethOfSameJaw(jawType));
        }

        public List<Tooth> TeethOfSameJaw(bool? onlyUpperIfTrue_otherwise_only_lower)
        {
            // Null returns all teeth, true the upper teeth, false the lower teeth.
            if (onlyUpperIfTrue_otherwise_only_lower == null) return Teeth;
            if (onlyUpperIfTrue_otherwise_only_lower == true) return UpperTeeth;
            return LowerTeeth;
        }

        public List<Tooth> TeethOfSameJaw(Tooth t)
        {
            if (t == null) return new List<Tooth>();
            return TeethOfSameJaw(t.IsUpper);
        }
        public List<Tooth> TeethOfOtherJaw(Tooth t)
        {
            if (t == null) return new List<Tooth>();
            // Passing IsLower selects the opposite arch: a lower tooth yields the upper teeth, an
            // upper tooth the lower teeth, and an unknown jaw all teeth.
            return TeethOfSameJaw(t.IsLower);
        }

        public List<Tooth> SelectedTeeth
        {
            get
            {
                List<Tooth> ret = new List<Tooth>();
                foreach (Tooth t in this.Teeth)
                {
                    if (t.Selected)
                    {
                        ret.Add(t);
                    }
                }
                return ret;
            }
        }

        public List<Tooth> SelectedOrAllTeeth
        {
            get
            {
                // Falls back to all teeth when nothing is selected; SelectedTeeth is computed
                // again for the result.
                if (SelectedTeeth.Count == 0)
                    return Teeth;
                return SelectedTeeth;
            }
        }


        /// <summary>
        /// Both are not serialized; the getters check them against the current selection on every
        /// read.
        /// </summary>
        [NonSerialized]
        private ObjectPartInfo _SelectedTeethPartInfoIfUnique;
        [NonSerialized]
        private ObjectPartInfo _SelectedTeethPartInfoLast;

        /// <summary>
        /// Gets valid unique value if it does exist and setting does lead silently to null.
        /// </summary>
        public ObjectPartInfo SelectedTeethPartInfoIfUnique
        {
            get
            {
                // Valid only when the part is alive, attached to one of this jaw's teeth, and its
                // teeth in this jaw are exactly the selected teeth.
                var wp = _SelectedTeethPartInfoIfUnique;
                if (wp == null) return null;
                var wT = wp.ViewerObject as EvreNor.ToothPart;
                if (wT == null) return null;
                if (wT.Tooth == null) return null;
                if (wT.IsDisposedViewerObject) return null;
                if (this.Teeth.Contains(wT.Tooth) == false) return null;
                List<Tooth> wSel = SelectedTeeth;
                if (wSel.Count == 0 || !ToothList.AreEqual(wSel, wT.Teeth.Where(t => this.Teeth.Contains(t)).ToList())) return null;
                return wp;
            }
        }
        /// <summary>
        /// Returns null for invalid candidates: invalid ToothPart, selection inconsistent ToothPart.Teeth
        /// </summary>
        public ObjectPartInfo SelectedTeethPartInfoLast
        {
            get
            {
                // Looser than the unique check: the selection must contain all of the part's teeth
                // but may contain more.
                var wp = this._SelectedTeethPartInfoLast;
                if (wp == null) return null;
                var wT = wp.ViewerObject as EvreNor.ToothPart;
                if (wT == null) return null;
                if (wT.Tooth == null) return null;
                if (wT.IsDisposedViewerObject) return null;
                if (this.Teeth.Contains(wT.Tooth) == false) return null;
                var sel = SelectedTeeth;
                if (sel.Count == 0 || !wT.Teeth.All(t => sel.Contains(t))) return null;
                return wp;
            }
            set
            {
                bool wEventNotify = false;
                {
                    // The unique value is stored first; when the getter rejects it, the field is
                    // cleared, so an invalid assignment silently becomes null.
                    var wOldP = SelectedTeethPartInfoIfUnique?.ViewerObject as ToothPart;
                    this._SelectedTeethPartInfoIfUnique = value;
                    var wP = SelectedTeethPartInfoIfUnique?.ViewerObject as ToothPart;
                    if (wP == null) this._SelectedTeethPartInfoIfUnique = null;
                    if (wOldP != wP)
                    {
                        wEventNotify = true;
                    }
                }
                {
                    var wOldP = this._SelectedTeethPartInfoLast?.ViewerObject as ToothPart;
                    this._SelectedTeethPartInfoLast = value;
                    var wP = this._SelectedTeethPartInfoLast?.ViewerObject as ToothPart;
                    // Otherwise every tooth of the part records the info when selected and clears
                    // it when not.
                    if (wP == null) this._SelectedTeethPartInfoLast = null;
                    else foreach (var wT in wP.Teeth)
                        {
                            if (wT.Selected)
                                wT.SelectedToothPartInfo = value;
                            else
                                wT.SelectedToothPartInfo = null;
                        }
                    if (wOldP != wP)
                    {
                        wEventNotify = true;
                    }
                }
                // The event is raised once when either stored part changed, not for every check.
                if (wEventNotify && this.OnSelectedTeethPartDirectlyChangedEvent != null)
                {
                    this.OnSelectedTeethPartDirectlyChangedEvent(this, null);
                }
            }
        }
        /// <summary>
        /// Make valid setting in case that SelectedTeeth has changed
        /// </summary>
        private void UpdateValidityOfSelectedTeethPartInfoLast()
        {
            // When the last part info no longer fits the selection, the first selected tooth that
            // has part info supplies the replacement.
            bool wEventNotify = false;
            if (this._SelectedTeethPartInfoLast != null && this.SelectedTeethPartInfoLast == null)
            {
                this._SelectedTeethPartInfoLast = null;
                foreach (var wT in this.SelectedTeeth)
                {
                    if (wT.SelectedToothPartInfo != null)
                    {
                        this._SelectedTeethPartInfoLast = wT.SelectedToothPartInfo;
                        break;
                    }
                }
                wEventNotify = true;
            }
            // When the unique value became invalid, the last value is tried instead and dropped
            // again when it is not unique either.
            if (this._SelectedTeethPartInfoIfUnique != null && this.SelectedTeethPartInfoIfUnique == null)
            {
                wEventNotify = true;
                if (this._SelectedTeethPartInfoLast == null)
                {
                    this._SelectedTeethPartInfoIfUnique = null;
                }
                else
                {
                    this._SelectedTeethPartInfoIfUnique = this._SelectedTeethPartInfoLast;
                    if (this._SelectedTeethPartInfoIfUnique != null && this.SelectedTeethPartInfoIfUnique == null)
                    {
                        this._SelectedTeethPartInfoIfUnique = null;
                    }
                }
            }
            if (wEventNotify && this.OnSelectedTeethPartDirectlyChangedEvent != null)
            {
                this.OnSelectedTeethPartDirectlyChangedEvent(this, null);
            }

        }

        [field: NonSerialized]
        public event System.EventHandler OnSelectedTeethPartDirectlyChangedEvent;

        public delegate void OnMarkupObjectsChangedEventHandler(object sender, MarkupObjectsChangedEventArgs e);

        [field: NonSerialized]
        public event OnMarkupObjectsChangedEventHandler OnMarkupObjectsChangedEvent;
        private void OnMarkupObjectsChanged(object sender, DentalMarkupObject dmo, DentalMarkupObjectChangeType changeType)
        {
            var hdlr = new MarkupObjectsChangedEventArgs();
            hdlr.ChangedDentalMarkupObject = dmo;
            hdlr.ChangeType = changeType;
            if (this.OnMarkupObjectsChangedEvent != null)
            {
                this.OnMarkupObjectsChangedEvent(sender, hdlr);
            }

        }
        public void UnselectAllTeeth(bool? upper_or_otherwise_lower_only = null)
        {
            foreach (var t in Teeth)
            {
                // A tooth with an unknown jaw counts as lower for the filter.
                if (upper_or_otherwise_lower_only != null && (t.IsUpper ?? false) != upper_or_otherwise_lower_only.Value)
                {
                    continue;
                }
                t.Selected = false;
            }
            // The part info is validated after the selection change; the tooth selection events
            // run separately.
            UpdateValidityOfSelectedTeethPartInfoLast();
        }
        public void SelectAllTeeth(bool? upper_or_otherwise_lower_only = null)
        {
            foreach (var t in Teeth)
            {
                if (upper_or_otherwise_lower_only != null && (t.IsUpper ?? false) != upper_or_otherwise_lower_only.Value)
                {
                    continue;
                }
                t.Selected = true;
            }
            UpdateValidityOfSelectedTeethPartInfoLast();
        }
        /// <summary>
        /// Not serialized, and recreated in OnDeserialized, because the formatter skips the field
        /// initializer.
        /// </summary>
        [NonSerialized]
        private InterlockedInteger m_ToothSelectionDisabledLockCount = new InterlockedInteger(0);
        /// <summary>
        /// Disposable token that counts nested selection locks: the event fires when the count goes
        /// from 0 to 1 and from 1 to 0. Only a weak reference to the jaw is kept.
        /// </summary>
        private class ToothSelectionDisabledLockHolder : IDisposable
        {
            private WeakReferenceT<EvreNor.Jaw> jawRef;
            protected internal ToothSelectionDisabledLockHolder(EvreNor.Jaw jaw)
            {
                if (jaw != null)
                {
                    this.jawRef = new WeakReferenceT<Jaw>(jaw);
                    var wOldCount = jaw.m_ToothSelectionDisabledLockCount;
                    jaw.m_ToothSelectionDisabledLockCount = (InterlockedInteger)((int)wOldCount + 1);
                    // The event is raised only for the first holder; on other threads it is queued
                    // at Send priority instead of waiting.
                    if ((int)wOldCount == 0 && jaw.OnDisableToothSelectionChanged != null)
                    {
                        if (jaw.Dispatcher == null || jaw.Dispatcher.CheckAccess())
                        {
                            jaw.OnDisableToothSelectionChanged(jaw, null);
                        }
                        else
                        {
                            jaw.Dispatcher.BeginInvoke(new System.Action(() => {
                                var wT = jaw;
                                if (wT != null && jaw.OnDisableToothSelectionChanged != null)
                                    jaw.OnDisableToothSelectionChanged(jaw, null);
                            }), System.Windows.Threading.DispatcherPriority.Send, null);
                        }
                    }
                }
            }
            public void Dispose()
            {
                // The reference is cleared first, so a second Dispose call does nothing.
                var wJ2 = jawRef;
                this.jawRef = null;
                if (wJ2 != null)
                {
                    Jaw wJ = (Jaw)wJ2;
                    if (wJ != null)
                    {
                        var wOldCount = wJ.m_ToothSelectionDisabledLockCount;
                        wJ.m_ToothSelectionDisabledLockCount = (InterlockedInteger)((int)wOldCount - 1);
                        // Only the release that brings the count from 1 to 0 raises the event.
                        if ((int)wOldCount == 1 && wJ.OnDisableToothSelectionChanged != null)
                        {
                            if (wJ.Dispatcher == null || wJ.Dispatcher.CheckAccess())
                            {
                                wJ.OnDisableToothSelectionChanged(wJ, null);
                            }
                            else
                            {
                                wJ.Dispatcher.BeginInvoke(new System.Action(() => {
                                    var wT = wJ;
                                    if (wT != null && wJ.OnDisableToothSelectionChanged != null)
                                        wJ.OnDisableToothSelectionChanged(wJ, null);
                                }), System.Windows.Threading.DispatcherPriority.Send, null);
                            }
                        }
                        // A negative count is reset to zero, so ToothSelectionDisabled cannot stay
                        // false forever after extra releases.
                        if ((int)wJ.m_ToothSelectionDisabledLockCount < 0)
                        {
                            wJ.m_ToothSelectionDisabledLockCount = new InterlockedInteger(0);
                        }
                    }
                }
            }
        }
        public IDisposable ToothSelectionDisabledLock()
        {
            // Each call returns a new holder that must be disposed to release its share of the
            // lock.
            return new EvreNor.Jaw.ToothSelectionDisabledLockHolder(this);
        }
        public bool ToothSelectionDisabled => ((int)this.m_ToothSelectionDisabledLockCount > 0);
        [field: NonSerialized]
        public event System.EventHandler OnDisableToothSelectionChanged;

        public List<Tooth> AntagonistsOf(Tooth t)
        {
            return AntagonistsOf(t.ToothNumber);
        }

        private List<Tooth> AntagonistsOf(int toothNumber)
        {
            // For an invalid tooth number, the antagonists are the teeth without a valid number
            // that carry an Antagonist part.
            if (!Tooth.ValidToothNumber(toothNumber))
            {
                List<Tooth> res = new List<Tooth>();
                foreach (Tooth t in Teeth)
                {
                    if (!t.HasValidToothNumber && t[ToothPartType.Antagonist] != null)
                        res.Add(t);
                }
                return res;
            }
            // A valid upper number returns all lower teeth, and any other valid number returns all
            // upper teeth.
            if (Tooth.IsUpperNumber(toothNumber) == true)
            {
                return LowerTeeth;
            }
            return UpperTeeth;
        }

        /// <summary>
        /// Returns true if there are antagonistScans or if the jaw has both upper and lower scandata.
        /// </summary>
        public bool HasAntagonistScan(bool alsoCheckForScandataOfJaw)
        {
            // An antagonist part always counts, including DICOM surfaces of that type.
            if (AllPartsOfTypes(new ToothPartTypeCollection(ToothPartType.Antagonist)).Any())
            {
                return true;
            }
            else if (alsoCheckForScandataOfJaw)
            {
                // Otherwise, when requested, jaw scan data on both sides counts; parts with an
                // unknown jaw are ignored.
                List<ToothPart> tpl = AllPartsOfTypes(ToothPartTypeCollection.ScanDataOfJaw);
                var up = tpl.Any(tp => tp.IsUpper != null && (bool)tp.IsUpper);
                var low = tpl.Any(tp => tp.IsUpper != null && !(bool)tp.IsUpper);
                return (up && low);
            }
            return false;
        }

        public bool HasMultiDie => this.Teeth.Exists(t => t.IsMultidie);
        public bool HasReconstructionsInLowerJaw => LowerTeeth.Exists(t => ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType));
        public bool HasReconstructionsInUpperJaw => UpperTeeth.Exists(t => ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType));
        public bool HasZeroToothNumber => this.Teeth.Exists(t => t.ToothNumber == 0);

        public bool HasProstheticModelAnalysis
        {
            get
            {
                // True only when the storage part exists and has the model analysis mode stored.
                ToothPart tp = ProstheticModelAnalysisData.GetToothPartForStorage(this);
                if (tp != null && tp.GetMeshData_Int("ModelAnalysis.Mode") != null)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Gets the Tooth with the specified Toothnumber. Note that specified toothnumber
        /// must be a valid tooth number (QMLDefinition.TOOTHNUMBER_*) or an index exception is raised
        /// </summary>
        public Tooth this[int index]
        {
            get
            {
                // Zero is accepted, though it is not a valid tooth number; other invalid numbers
                // throw, and an unused valid number yields null.
                if (!Tooth.ValidToothNumber(index) && index != 0)
                {
                    throw new Exception("Invalid Tooth Number used in Jaw.GetByNumber");
                }
                // Searched in the list directly, without taking the tooth list lock.
                foreach (Tooth t in m_Teeth)
                {
                    if (t.ToothNumber == index)
                    {
                        return t;
                    }
                }
                return null;
            }
        }
        public void ToothSelectionChanged(object source, EventArgs e)
        {
            // The part info is checked again only when some is stored.
            if (_SelectedTeethPartInfoIfUnique != null || _SelectedTeethPartInfoLast != null)
            {
                UpdateValidityOfSelectedTeethPartInfoLast();
            }
            if (this.OnSelectionChanged != null)
            {
                this.OnSelectionChanged(source, e);
            }

        }
        public void RaiseOnSelectionChanged()
        {
            if (this.OnSelectionChanged != null)
            {
                this.OnSelectionChanged(this, EventArgs.Empty);
            }
        }
        public void Clear()
        {
            // Fire Selection changed, but only if a tooth was clicked
            if (this.SelectedTeeth.Count != 0 && this.OnSelectionChanged != null)
            {
                this.OnSelectionChanged(this, EventArgs.Empty);
            }
            // Every part is removed and disposed, then every tooth; iteration uses the copy
            // returned by Teeth.
            foreach (Tooth t in this.Teeth)
            {
                foreach (ToothPart p in t.Parts)
                {
                    t.RemovePart(p);
                    if (p != null && !p.IsDisposedViewerObject)
                    {
                        p.Dispose();
                    }
                }
                this.RemoveTooth(t);
            }
            // Articulator results are disposed and the dictionary is set to null without raising
            // result changed events.
            if (m_ArticulatorResults != null)
            {
                foreach (ArticulatorMovementType armt in m_ArticulatorResults.Keys)
                {
                    if (m_ArticulatorResults.ContainsKey(armt))
                    {
                        m_ArticulatorResults[armt].Dispose();
                    }
                }
            }
            m_ArticulatorResults = null;
        }

        public void ToothPartChanged(object source, ChangedEventArgs e)
        {
            if (this.OnToothPartChanged != null)
            {
                this.OnToothPartChanged(source, e);
            }
        }

        public void ToothNumberChanged(object source, EventArgs e)
        {
            if (this.OnToothChanged != null)
            {
                // A number change is forwarded as a tooth change whose reason marks the tooth
                // number terms as updated.
                this.OnToothChanged(source, new ChangedEventArgs(null, null, ToothChangedReason.PartTermsUpdatedEncapsulatedPartsToothNumber, (source is Tooth) ? (new List<Tooth>() { (source as Tooth) }) : null));
            }
        }

        public Tooth GetOrCreateByNumber(int number)
        {
            // The indexer validates the number, so an invalid number throws before any tooth is
            // created.
            Tooth t = this[number];
            if (t == null)
            {
                t = new Tooth(number);
                AddTooth(t);
            }
            return t;
        }
        public Tooth GetOrCreateByNumber(int number, ReconstructionType recoType)
        {
            Tooth t = this[number];
            if (t == null)
            {
                t = new Tooth(number);
                t.ReconstructionType = recoType;
                AddTooth(t);
            }
            else if (t.ReconstructionType != recoType)
            {
                // Throws when an existing tooth has a different reconstruction type, so the
                // existing tooth is never changed.
                throw new System.ArgumentException("Tooth already exits with different reconstructionType"); //ArgumentException because GetOrCreate can be used to check whether a certain tooth exists..
            }
            return t;
        }


        public delegate void JawTransformChangedHandler(object sender);
        [field: NonSerialized]
        public event JawTransformChangedHandler OnCurrentJawTransformationUpperJawChanged;
        [field: NonSerialized]
        public event JawTransformChangedHandler OnCurrentJawTransformationLowerJawChanged;

        // Instead of observing this property ...
        // which might be Identity OR non-initialized IF this.CurrentJawTransformationLowerJawActive == true
        // observe:  OnCurrentJawTransformationLowerJawChanged or OnCurrentJawTransformationUpperJawChanged
        public Matrix4 CurrentJawTransformationUpperJaw
        {
            get
            {
                // A zero matrix is normalized to the identity on read and stored.
                if (this._currentJawTransformationUpperJaw == Matrix4.Zero) this._currentJawTransformationUpperJaw = Matrix4.Identity;
                return this._currentJawTransformationUpperJaw;
            }
            set
            {
                this._currentJawTransformationUpperJaw = value;
                // Handlers are called synchronously on each assignment, even when the value is
                // unchanged.
                if (OnCurrentJawTransformationUpperJawChanged != null) OnCurrentJawTransformationUpperJawChanged(this);
            }
        }
        private Matrix4 _currentJawTransformationUpperJaw = Matrix4.Identity;

        // Instead of observing this property ...
        // which might be Identity OR non-initialized IF this.CurrentJawTransformationUpperJawActive == true
        // observe:  OnCurrentJawTransformationLowerJawChanged or OnCurrentJawTransformationUpperJawChanged
        public Matrix4 CurrentJawTransformationLowerJaw
        {
            get
            {
                // This field has no initializer, so the zero-to-identity conversion matters here
                // on first read.
                if (this._currentJawTransformationLowerJaw == Matrix4.Zero) this._currentJawTransformationLowerJaw = Matrix4.Identity;
                return this._currentJawTransformationLowerJaw;
            }
            set
            {
                this._currentJawTransformationLowerJaw = value;
                if (OnCurrentJawTransformationLowerJawChanged != null) OnCurrentJawTransformationLowerJawChanged(this);
            }
        }
        private Matrix4 _currentJawTransformationLowerJaw;

        /// <summary>
        /// Active means valid, not zero and not the identity; OnDeserializedSceneFile uses this to
        /// detect a scene saved during a movement.
        /// </summary>
        public bool CurrentJawTransformationLowerJawActive => !this._currentJawTransformationLowerJaw.isNaN_Or_Infinity && !this._currentJawTransformationLowerJaw.isZero && this._currentJawTransformationLowerJaw != Matrix4.Identity;
        public bool CurrentJawTransformationUpperJawActive => !this._currentJawTransformationUpperJaw.isNaN_Or_Infinity && !this._currentJawTransformationUpperJaw.isZero && this._currentJawTransformationUpperJaw != Matrix4.Identity;

        private Matrix4 _tiltProjectMatrix = Matrix4.Identity;

        /// <summary>
        /// Used for 'yet unknown antagonist' projects, when the antagonist scan is taken later
        /// after dentist disposed the jaw.
        /// 
        /// For instance it could be permissible to check plausibility of computed wall thicknesses
        /// in contrast to original scan data (which is outside the dataset and corrupt because of the
        /// computation) in this case.
        /// 
        /// May also be stored in the constructionInfo.
        /// 
        /// Note that not transformation matrix is applied, only for storage ad 
        /// "byproduct" when the true jaw is actually unknown
        /// </summary>
        public Matrix4 TiltProjectMatrix
        {
            get
            {
                // A zero matrix reads as the identity.
                if (!this._tiltProjectMatrix.isZero)
                {
                    return this._tiltProjectMatrix;
                }
                return Matrix4.Identity;
            }
            set
            {
                var wOld = this._tiltProjectMatrix;
                this._tiltProjectMatrix = value;
                // Only real changes are logged, with the relative step old⁻¹·new and the new
                // matrix.
                if (wOld.isNaN_Or_Infinity != this._tiltProjectMatrix.isNaN_Or_Infinity || !wOld.isAlmostEqual(this._tiltProjectMatrix))
                {
                    var wIncr = wOld.Inverse() * this._tiltProjectMatrix;
                    DentalConfig.ErrorReporting.AddSessionEvent("TiltProjectMatrixChange(Relative(" + wIncr.ToString().Replace(Environment.NewLine, "") + "), Now(" + this._tiltProjectMatrix.ToString().Replace(Environment.NewLine, "") + " )");
                }
            }
        }

        /// <summary>
        /// Not serialized: the flag applies only in the current run.
        /// </summary>
        [NonSerialized]
        public bool IgnoreGenericVisualisationOnTiltProject;

        public void TiltProject(Matrix4 rot, string Reason)
        {
            // Each tooth's axes are rotated at most once, although many parts share teeth.
            HashSet<Tooth> wModifiedTeeth = new HashSet<Tooth>();

            var wOutsideParts = AllParts;
            // Parts are ordered by how many ancestors they have, so parts with fewer ancestors are
            // handled first.
            wOutsideParts = wOutsideParts.OrderBy(x => x.ChildObjectsParentsRecursiveInAnyViewer?.Count() ?? 0).ToList();
            foreach (var wPart in wOutsideParts)
            {
                if (wPart.PartType == ToothPartType.ExtraMultiDieScan) continue; // already contained in the Scandata mapping to single parttypes
                if (IgnoreGenericVisualisationOnTiltProject && wPart.PartType == ToothPartType.GenericVisualization) continue;

                // Scan and preparation parts rotate their teeth's axes; the HashSet makes sure
                // that happens once per tooth.
                if (ToothPartTypeCollection.ScanDataOfJaw.Contains(wPart.PartType) ||
                    ToothPartTypeCollection.PreparationsOrAbutmentSupports.Contains(wPart.PartType))
                {
                    foreach (Tooth tooth in wPart.Teeth)
                    {
                        if (wModifiedTeeth.Add(tooth))
                            // Could be called twice for e.g. a UnsegmentedJaw being part of [a] and [b]
                            tooth.ApplyMatrixToToothAxes(rot);
                    }
                }

                // Scan parts are marked for articulator jaw correction unless the tilt comes from
                // the articulator or is almost the identity.
                if (ToothPartTypeCollection.ScanDataOfJaw.Contains(wPart.PartType))
                {
                    if (Reason == null || !Reason.Contains("Articulator"))
                    {
                        if (!rot.isAlmostEqual_SinglePrecision(Matrix4.Identity))
                            wPart.SetMeshData_Int("ArticulatorCorrectJawsRequired", 1);
                    }
                }
                // Only parts without a parent in this list get the matrix directly.
                if (wPart.ChildObjectParentFindFirstInThisList(wOutsideParts, true) == null)
                {   // as TransformWithDataUpdate* - without considering scene node mismatch debug warnings
                    wPart.MatrixToWorld = wPart.MatrixToWorld * rot;
                }
                // Implant, abutment, reconstruction, constructed and preparation parts rotate
                // their occlusal and mesial axes; invalid or zero axes stay unchanged.
                if (wPart.PartType == ToothPartType.AbutmentScrew ||
                    wPart.PartType == ToothPartType.AbutmentBottom ||
                    wPart.PartType == ToothPartType.AbutmentInterface ||
                    wPart.PartType == ToothPartType.AbutmentScrewChannel ||
                    wPart.PartType == ToothPartType.AbutmentSupport ||
                    wPart.PartType == ToothPartType.ScanAbutmentGeometry ||
                    wPart.PartType == ToothPartType.Implant ||
                    wPart.PartType == ToothPartType.EmergenceProfile ||
                    ToothPartTypeCollection.ImplantPartsToLoadFromLibrary.Contains(wPart.PartType) ||
                    ToothPartTypeCollection.ImplantDecorators.Contains(wPart.PartType) ||
                    ToothPartTypeCollection.Reconstructions.Contains(wPart.PartType) ||
                    ToothPartTypeCollection.ConstructedParts.Contains(wPart.PartType) ||
                    ToothPartTypeCollection.PreparationsOrAbutmentSupports.Contains(wPart.PartType))
                {
                    if (!wPart.AxisOcclusal.isNaN_Or_Infinity && !wPart.AxisOcclusal.isZeroVector)
                        wPart.AxisOcclusal = rot.MultDirMatrix(wPart.AxisOcclusal);
                    if (!wPart.AxisMesial.isNaN_Or_Infinity && !wPart.AxisMesial.isZeroVector)
                        wPart.AxisMesial = rot.MultDirMatrix(wPart.AxisMesial);

                }
                else if (wPart.PartType == ToothPartType.SmileDesignHelper)
                {
                    // Smile design helpers transform their own axes.
                    wPart.ApplyTransformationToToothPartAxes(rot);
                }
                // Every part not skipped above applies its transformation to the mesh.
                wPart.ApplyTransformationToMesh();
            }

            // Only a real rotation is logged.
            if (!rot.isIdentity)
            {
                DentalConfig.ErrorReporting.AddSessionEvent("TiltProjectBy" + Reason);
            }

            // Make old articulator information invalid
            foreach (var v in wOutsideParts)
            {
                if (v == null) continue;
                v.ClearProcessorsUsed("PritaTracessors.ArticulatorRegistrationProcessor");
                v.ClearProcessorsUsed("PritaTracessors.ArticulatorProcessor");
                v.ClearProcessorsUsed("PritaTracessors.AutoArticulatorProcessor");
                v.ClearProcessorsUsed("PritaTracessors.StartArticulatorProcessor");
                // With this setting, parts where the user adjusted occlusion also lose the
                // freeform processor and the counters of those adjustments.
                if (Config.ApplicationSettings.DeleteArticulatorResultRetriggerFreeforming)
                {
                    if (v.GetMeshData_Int("AdjustingOcclusionsExecutedByUser").GetValueOrDefault(0) > 0)
                    {
                        v.ClearProcessorsUsed("PritaTracessors.FreeformProcessor");
                        v.ClearMeshData("AdjustingOcclusionsExecutedByUser");
                        v.ClearMeshData("AdjustingNeighboringTeethExecutedByUser");
                        v.ClearMeshData("AdaptToGingivaLaunchCount");
                    }
                }
                v.ClearMeshData("Articulator_RaisedBiteAfterBiteOpening");
            }
            // All articulator results are discarded, because they were computed in the old
            // orientation.
            this.ClearArticulatorResults();

            // The rotation is accumulated, so TiltProjectMatrix holds the product of all tilts.
            TiltProjectMatrix *= rot;

            // Markups, DICOM scans, the cut view and a stored nasal axis follow the same rotation.
            MarkupObjectsTransformAllToothRelated(rot, null);
            TransformDicomHeadScans(rot);
            if (CutViewController != null) CutViewController.TransformCut(rot);

            this.TransformAxisNasalIfStored(rot);

            var sc = this.SceneOfFirstPart;
            // Without any part there is no scene whose views and rotation center could be
            // adjusted.
            if (sc == null) return;

            sc.CustomViewsTransformByMatrix(rot);
            // The rotation center is moved by the same rotation.
            sc.SetRotationCenter(rot * sc.GetRotationCenter(), false);
        }

        public Matrix4? ApplyUnappliedTiltProjectMatrixUsedForArticulatorResults(string reason)
        {
            // Works on a copy, so the results survive the clearing inside TiltProject.
            var res = this.ArticulatorResults;
            if (res != null && res.Count > 0)
            {
                var arWhereTiltProjectIsRequired = res.Values.FirstOrDefault(ar => ar != null && ar.ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix != null);
                if (arWhereTiltProjectIsRequired != null)
                {
                    // The movement type is looked up only for the reason text.
                    var type = res.First(v => v.Value == arWhereTiltProjectIsRequired).Key;
                    var mat = arWhereTiltProjectIsRequired.ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix.Value;
                    // The field is set to null first, so ClearArticulatorResults inside
                    // TiltProject finds nothing and does not dispose these results.
                    this.m_ArticulatorResults = null;
                    this.TiltProject(mat, "ApplyUnappliedTiltProjectMatrixUsedForArticulatorResults_For_" + type.ToString() + "_" + reason);
                    foreach (var armo in res.Values)
                    {
                        // All results are expected to carry the same pending matrix. Each dynamic
                        // imprint is then rotated and its pending matrix cleared.
                        System.Diagnostics.Trace.Assert(armo.ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix?.isAlmostEqual_SinglePrecision(mat) == true, "Articulator ApplyUnappliedTiltProjectMatrixUsedForArticulatorResults has mismatching ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix in dynamic imprint matrices");
                        armo.DynamicImprintRangeImage.MatrixToWorld *= mat;
                        armo.ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix = null;
                    }
                    // The kept results are restored after the tilt, and the applied matrix is
                    // returned; without pending results the result is null.
                    this.m_ArticulatorResults = res;
                    return mat;
                }
            }
            return null;
        }

        /// <summary>
        /// this function is essential for the ordered pair registration from ServiceFacadeDotNetTipProcessors
        /// Used for export of raw scan data...
        /// </summary>
        public Vec3 GetDefaultScanDataOrientationAxis(out bool tiltProjectOnUpperJaw)
        {
            // The result is the Z axis or its negation, and tiltProjectOnUpperJaw reports which
            // jaw it refers to.
            tiltProjectOnUpperJaw = false;
            bool upperScandata = AllPartsOfType(ToothPartTypeCollection.ScanTypesThatDefineJaws, true).Count > 0;
            bool lowerScandata = AllPartsOfType(ToothPartTypeCollection.ScanTypesThatDefineJaws, false).Count > 0;
            bool upperReconstructions = upperScandata && this.HasReconstructionsInUpperJaw;

            bool lowerReconstructions = lowerScandata && this.HasReconstructionsInLowerJaw;
            // Determine upward or downward tilt projection
            bool wIsMushbite_0_1 = this.AntagonistType != AntagonistType.MushBite && this.AntagonistType != AntagonistType.Undefined; // false for mushbite... true for other 0_1 cases
            bool wHasBothJaws = lowerScandata && upperScandata;
            Vec3 axis = Vec3.AxisZ; // Crown can be directed to neighboring crown / ambiguity that cannot be solved automatically
            // Read as (!(flag && both jaws) && upper reconstructions) || !lower reconstructions.
            // Example: no lower reconstructions always selects the upper jaw, with -Z when the
            // flag is true; an articulator case with both jaws and reconstructions in both keeps
            // +Z on the lower jaw.
            if (!(wIsMushbite_0_1 && wHasBothJaws) && upperReconstructions || !lowerReconstructions)
            {
                tiltProjectOnUpperJaw = true;
                if (wIsMushbite_0_1) axis = -axis;
            }
            return axis;
        }
        public Vec3 GetDefaultScanDataOrientationAxisForLowerJaw()
        {
            var wAxis = GetDefaultScanDataOrientationAxis(out bool wTiltProjectOnUpperJaw);
            // When the default axis refers to the upper jaw, it is negated to give the lower jaw's
            // axis.
            if (wTiltProjectOnUpperJaw) wAxis = -wAxis;
            return wAxis;
        }
        public void SetAxisOcclusalAfterTiltProject()
        {
            // Only the jaw flag of the default orientation is used.
            GetDefaultScanDataOrientationAxis(out bool wTrulyUp);
            bool wUp = wTrulyUp;
            bool wIsMushbite_0_1 = this.AntagonistType != AntagonistType.MushBite && this.AntagonistType != AntagonistType.Undefined; // false for mushbite... true for other 0_1 cases
            var wOUcc = DentalBaseDotNet.Vec3.AxisZ;
            var wOOcc = -DentalBaseDotNet.Vec3.AxisZ;
            // With an upper default and a MushBite or Undefined antagonist, both directions are
            // flipped.
            if (wUp && !wIsMushbite_0_1) { wOUcc = -wOUcc; wOOcc = -wOOcc; }
            foreach (var wPart in AllParts)
            {
                var wZr = !wPart.AxisOcclusal.isNaN_Or_Infinity && !wPart.AxisOcclusal.isZeroVector;
                // Parts of jaw-defining scan types always get the new axis; other scan data only
                // when their current axis is valid.
                if (ToothPartTypeCollection.ScanTypesThatDefineJaws.Contains(wPart.PartType) || (wZr && ToothPartTypeCollection.ScanData.Contains(wPart.PartType)))
                {
                    // Upper parts get the upper direction; lower parts and parts of unknown jaw
                    // get the lower direction.
                    var wA = wPart.IsUpper == true ? wOOcc : wOUcc;
                    // For MushBite or Undefined antagonists, an Antagonist part gets the opposite
                    // direction.
                    if (wPart.PartType == ToothPartType.Antagonist && !wIsMushbite_0_1)
                    {
                        wPart.AxisOcclusal = -wA;
                    }
                    else
                    {
                        wPart.AxisOcclusal = wA;
                    }
                    // The loop starts at index 1, so the first tooth's axis display is not updated
                    // here.
                    if (wPart.Teeth != null)
                        for (int i = 0; i < wPart.Teeth.Count; i++)
                        {
                            if (i == 0) continue;
                            wPart.Teeth[i].UpdateAxisVisualization();
                        }
                }
            }
        }

        /// <summary>
        /// Captured when an instance is constructed; a deserialized jaw keeps the value stored in
        /// the file, because the field is serialized.
        /// </summary>
        public readonly String DebugInformationConstructedByCallStack = Environment.StackTrace;

        public String DebugInformationDeveloperTag;

        private SceneFileDebugInformation _SceneFileDebugInformation = new SceneFileDebugInformation();
        /// <summary>
        /// Last written scene file debug information
        /// </summary>
        public SceneFileDebugInformation SceneFileDebugInformation
        {
            get {
                // Recreated when null, for example when the loaded scene has no value.
                if (_SceneFileDebugInformation == null) _SceneFileDebugInformation = new SceneFileDebugInformation();
                return _SceneFileDebugInformation;
            }
        }

        private DicomDataSettings dicom_data_settings;
        public DicomDataSettings DicomDataSettings
        {
            get
            {
                // Created lazily, so DicomDataSettings never returns null.
                if (dicom_data_settings == null)
                {
                    dicom_data_settings = new DicomDataSettings();
                }
                return dicom_data_settings;
            }
        }

        /// <summary>
        /// Returns UNC formatted path and filename
        /// </summary>
        /// <param name="SeriesUID"></param>
        /// <returns></returns>
        public string DicomRegistrationMatrixFileNameUNC(String SeriesUID)
        {
            // The series-specific file path made long-path capable through MakeUNC.
            return DentalConfig.Utils.FileUtil.FileIOLongPath.MakeUNC(GetDicomRegistrationMatrixFileName(SeriesUID));
        }

        public bool StoreDicomRegistrationMatrix(String SeriesUID, Matrix4 mat)
        {
            bool ret = false;
            try
            {
                // Serializes the matrix as XML into a file that is created or overwritten; errors
                // are shown in a message box and give false.
                var x = DentalConfig.ConfigBase.GetXmlSerializer(typeof(Matrix4));
                var wStream = Alphaleonis.Win32.Filesystem.File.Open(this.DicomRegistrationMatrixFileNameUNC(SeriesUID), System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
                x.Serialize(wStream, mat);
                wStream.Close();
                ret = true;
            }
            catch (Exception e)
            {
                string err = DentalConfig.ConfigBase.Translation["StoreDicomRegistrationMatrixErrorMessage"] + Environment.NewLine +
                             this.GetDicomRegistrationMatrixFileName(SeriesUID) + ". " + e?.ToString();
                DentalConfig.SolverenMessageBox.Show(err);
            }
            return ret;
        }


        public string GetDicomRegistrationMatrixFileName(String seriesUID)
        {
            // A null series id gives no file name; a missing project file does the same through
            // the prefix method.
            if (seriesUID == null) return null;
            return this.GetDicomSeriesUIDDependentFileNamePrefix(seriesUID) + ".matrix4";
        }

        public string GetDicomSeriesUIDDependentFileNamePrefix(String seriesUID)
        {
            if (seriesUID == null || this.ProjectDir == null || this.ProjectName == null) return null;
            // Example: project "dir\A.pritaTraject" and series "S" give "dir\A-dicom-S", which
            // becomes "dir\A-dicom-S.matrix4" for the registration matrix. Null when the series or
            // the project file is missing.
            return this.ProjectDir + "\\" + this.ProjectName + "-dicom-" + seriesUID;
        }

        /// <summary>
        /// A plain delegate field, not an event, and not serialized.
        /// </summary>
        [NonSerialized]
        public System.EventHandler OnDicomDataChanged;

        /// <summary>
        /// Invokes the DataChanged EventHandler (and casts it to the QMLViewers.DicomViewControl)
        ///  A list of the functions that listen on this handler:
        ///  QMLViewers.DicomViewControl            
        /// </summary>
        public void RaiseOnDicomDataChanged()
        {
            // A call from another thread is posted back to the dispatcher and returns at once.
            if (this.Dispatcher != null && !this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new System.Action(RaiseOnDicomDataChanged), DispatcherPriority.Input);
                return;
            }
            if (this.OnDicomDataChanged != null)
            {
                this.OnDicomDataChanged(this, new System.EventArgs());
            }
        }
        private DentalBaseDotNet.DicomInfo cur_dicom_info;
        private DicomScan cur_dicom_scan;

        public DentalBaseDotNet.DicomInfo DicomInfo
        {
            get
            {
                return cur_dicom_info;
            }
            set
            {
                // Every assignment raises the DICOM data changed event.
                cur_dicom_info = value;
                RaiseOnDicomDataChanged();
            }
        }
        public DicomScan DicomHeadScan
        {
            set
            {
                // The old scan loses its back-reference before the new one is attached, then
                // listeners are notified.
                if (this.cur_dicom_scan != null)
                {
                    this.cur_dicom_scan.Jaw = null;
                }
                this.cur_dicom_scan = value;
                if (this.cur_dicom_scan != null)
                {
                    this.cur_dicom_scan.Jaw = this;
                }
                RaiseOnDicomDataChanged();
            }
        }
        public List<DicomScan> DicomScansNotPopulatedYet
        {
            get
            {
                List<DicomScan> wH = new List<DicomScan>();
                // Collects scans that are not populated or are disposed, including the two
                // prosthesis scans of implant planning.
                foreach (DicomScan hs in this.DicomHeadScans)
                {
                    if (hs.IsPopulated == false || hs.IsDisposedViewerObject)
                    {
                        wH.Add(hs);
                    }
                }
                // Reading ImplantPlanningData here may create it lazily.
                if (this.ImplantPlanningData != null)
                {
                    if (this.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw != null &&
                        this.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw.DicomScan != null)
                    {
                        var hs = this.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw.DicomScan;
                        if (hs.IsPopulated == false || hs.IsDisposedViewerObject)
                        {
                            wH.Add(hs);
                        }
                    }
                    if (this.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw != null &&
                        this.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw.DicomScan != null)
                    {
                        var hs = this.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw.DicomScan;
                        if (hs.IsPopulated == false || hs.IsDisposedViewerObject)
                        {
                            wH.Add(hs);
                        }
                    }
                }
                return wH;


            }
        }
        public List<DicomScan> DicomHeadScans
        {
            get
            {
                // Holds at most one scan: the current head scan.
                List<DicomScan> wRetList = new List<DicomScan>();
                if (this.cur_dicom_scan != null)
                {
                    wRetList.Add(cur_dicom_scan);
                }
                return wRetList;
            }
        }
        public void TransformDicomHeadScans(Matrix4 Q)
        {
            // Multiplies each head scan's world matrix by Q, as TiltProject requires.
            foreach (DicomScan hs in this.DicomHeadScans)
            {
                hs.MatrixToWorld = hs.MatrixToWorld * Q;
            }
        }

        /// <summary>
        /// Gets teeth by tooth term value (+/- tooth number) and ordered by quadrant. 
        /// Note there is no method to get teeth by given tooth number because this is ambiguous. -23 and 23 have
        /// a different tooth term but the same tooth number.
        /// </summary>
        public List<Tooth> GetTeethByToothTerminology(Tooth.ToothTerminology terminlogy, int Quadrant)
        {
            // Filters the teeth of one quadrant by their terminology.
            return GetTeethInQuadrant(Quadrant).Where(t => t.ToothTermilogy == terminlogy).ToList();
        }

        public List<Tooth> GetTeethInQuadrant(int Quadrant)
        {
            return this.Teeth.Where(t => t.Quadrant == Quadrant).ToList();
        }

        private bool? _hasImportedImplantPlanningInformationWithPreciseRegistration;

        /// <summary>
        /// May be used for external servcies to signal that this information should be taken from the
        /// external source. If unknwon or not specified ImplantPlanningData there may not be a DicomHeadScan at the moment
        /// and no imported implant planning information.
        /// </summary>
        public bool? HasImportedImplantPlanningInformationWithPreciseRegistration
        {
            get { return _hasImportedImplantPlanningInformationWithPreciseRegistration; }
            set { _hasImportedImplantPlanningInformationWithPreciseRegistration = value; }
        }

        private bool? _hasImportedImplantPlanningInformationWithPreciseRegistrationInScanCoordinates;

        /// <summary>
        /// Value is only valid if HasImportedImplantPlanningInformationWithPreciseRegistration == true
        /// </summary>
        public bool? HasImportedImplantPlanningInformationWithPreciseRegistrationInScanCoordinates
        {
            get { return _hasImportedImplantPlanningInformationWithPreciseRegistrationInScanCoordinates; }
            set { _hasImportedImplantPlanningInformationWithPreciseRegistrationInScanCoordinates = value; }
        }

        private object _ImportedImplantPlanningInformationObject = null;

        /// <summary>
        /// Normally only type objects are returned in this list. May be DICOMTransferObject_callback_v2 or DICOMTransferObject_callback, possibly also DICOMTransferObject ...?!
        /// A single stored object is wrapped into a list.
        /// </summary>
        public object ImportedImplantPlanningInformationObject
        {
            get
            {
                // A list is returned as it stands.
                if(_ImportedImplantPlanningInformationObject is List<object>)
                {
                    return (_ImportedImplantPlanningInformationObject as List<object>);
                }
                if (_ImportedImplantPlanningInformationObject != null)
                {
                    // A single object is wrapped into a one-element list and stored, so the next
                    // read returns the same list.
                    _ImportedImplantPlanningInformationObject = new List<object>() { _ImportedImplantPlanningInformationObject };
                }
                return _ImportedImplantPlanningInformationObject; 
            }
            set { _ImportedImplantPlanningInformationObject = value; }
        }

        /// <summary>
        /// Not serialized: the value is only known during this run.
        /// </summary>
        [NonSerialized]
        private bool? _hasInstalledToothModelLibraries;

        public bool? HasInstalledToothModelLibraries
        {
            get { return _hasInstalledToothModelLibraries; }
            set { _hasInstalledToothModelLibraries = value; }
        }

        /// <summary>
        /// Not serialized, so the warning time is forgotten after a restart.
        /// </summary>
        [NonSerialized]
        private DateTime? _lastDateTimeOfWarningMessageAboutBlacklistedLibrariesInScene;

        public DateTime? LastDateTimeOfWarningMessageAboutBlacklistedLibrariesInScene
        {
            get { return _lastDateTimeOfWarningMessageAboutBlacklistedLibrariesInScene; }
            set { _lastDateTimeOfWarningMessageAboutBlacklistedLibrariesInScene = value; }
        }

        /// <summary>
        /// Prosthetic bite templates - which are identified by certain params or different computation needs.
        /// </summary>
        public bool IsProstheticBiteTemplateCase => ProstheticBiteTemplateChecks.IsProstheticBiteTemplateAndAllowed(this.m_Teeth, true) == true;

        /// <summary>
        /// This should be true if exactly one of upper and lower jaw has prosthetic teeth
        /// </summary>
        public bool IsSingleArchDentureCase => IsFullDentureOrSingleArchDentureCaseOnUpperJaw != IsFullDentureOrSingleArchDentureCaseOnLowerJaw;

        /// <summary>
        /// This should be true if both upper and lower jaw have prosthetic teeth
        /// </summary>
        public bool IsFullDentureCase => IsFullDentureOrSingleArchDentureCaseOnUpperJaw && IsFullDentureOrSingleArchDentureCaseOnLowerJaw;

        /// <summary>
        /// This should be true if any teeth of the jaw has a prostheticTooth
        /// </summary>
        public bool IsFullDentureOrSingleArchDentureCase => this.m_Teeth.Any(tooth => tooth.ReconstructionType == ReconstructionType.ProstheticTooth);

        /// <summary>
        /// Per jaw: any prosthetic tooth in that arch.
        /// </summary>
        public bool IsFullDentureOrSingleArchDentureCaseOnUpperJaw => this.m_Teeth.Any(tooth => tooth.ReconstructionType == ReconstructionType.ProstheticTooth && tooth.IsUpper == true);
        public bool IsFullDentureOrSingleArchDentureCaseOnLowerJaw => this.m_Teeth.Any(tooth => tooth.ReconstructionType == ReconstructionType.ProstheticTooth && tooth.IsLower == true);

        /// <summary>
        /// Gets the value indicating whether the gothic arch is visible and function is on - will be offered only for full or single arch denture case
        /// </summary>
        public bool GothicArchTracerMode
        {
            get
            {
                // Reads each tooth's tracer mode, with Default when the tooth has none.
                var wTracerModes = this.m_Teeth.Select(t => t.GetConstructionParamAsEnum<GothicArchTracerMode>(ConstructionParam.GothicArchTracerMode, EvreNor.GothicArchTracerMode.Default)).Cast<int>();
                // A forced disable on any tooth wins over everything; next, a forced enable on any
                // tooth wins; otherwise the application default decides.
                if (wTracerModes.Any(mode => mode <= (int)EvreNor.GothicArchTracerMode.GothicArchTracerDisabledForceAlways))
                {
                    return false;
                }
                if (wTracerModes.Any(mode => mode >= (int)EvreNor.GothicArchTracerMode.GothicArchTracerEnabledForceAlways))
                {
                    return true;
                }
                // The application default counts as on only when it is greater than zero.
                return Config.ApplicationSettings.GothicArchTracerModeDefault > 0;
            }
        }

        /// <summary>
        /// If not null: surfaces loaded from DICOM before the project was loaded.
        /// Included in AllPartsOfTypes(...)
        /// Initial constructed with first ever BeforeProjectLoadDicomSurface set.
        /// </summary>
        private List<ToothPart> _beforeProjectLoadDicomSurfaces = null;

        public List<ToothPart> BeforeProjectLoadDicomSurfaces
        {
            get
            {
                // Returns a copy, or null when no surface was ever added.
                if (this._beforeProjectLoadDicomSurfaces == null) { return null; }
                return new List<ToothPart>(this._beforeProjectLoadDicomSurfaces);
            }
            set
            {
                // Only null is stored, which drops the list; surfaces are added one at a time
                // through BeforeProjectLoadDicomSurface.
                if (value == null)
                {
                    this._beforeProjectLoadDicomSurfaces = value;
                }
            }
        }
        
        /// <summary>
        /// Adds a BeforeProjectLoadDicomSurface if it is not null and extracted from DICOM data
        /// </summary>
        public ToothPart BeforeProjectLoadDicomSurface
        {
            set
            {
                if (value == null) return;
                // Only mesh types extracted from DICOM data are accepted; others are ignored
                // without an error.
                if (!ToothPartTypeCollection.MeshesExtractedFromDicomData.Contains(value.PartType)) return;
                if (this._beforeProjectLoadDicomSurfaces == null) { _beforeProjectLoadDicomSurfaces = new List<ToothPart>(); }
                this._beforeProjectLoadDicomSurfaces.Add(value);
                this.RaiseOnDicomSurfacesChanged();
            }
        }

        private void RaiseOnDicomSurfacesChanged()
        {
            if (this.Dispatcher != null && !this.Dispatcher.CheckAccess())
            {
                // A call from another thread is posted to the dispatcher and returns at once.
                this.Dispatcher.BeginInvoke(new System.Action(RaiseOnDicomSurfacesChanged), DispatcherPriority.Input);
                return;
            }
            if (this.OnDicomSurfacesChanged != null)
            {
                this.OnDicomSurfacesChanged(this, new System.EventArgs());
            }
        }

        /// <summary>
        /// Removes the last BeforeProjectLoadDicomSurface if it is not null
        /// </summary>        
        public void RemoveLastBeforeProjectLoadDicomSurface()
        {
            // Removes only the most recently added surface and notifies listeners; an empty list
            // changes nothing.
            if (this._beforeProjectLoadDicomSurfaces != null && this._beforeProjectLoadDicomSurfaces.Count > 0)
            {
                this._beforeProjectLoadDicomSurfaces.RemoveAt(this._beforeProjectLoadDicomSurfaces.Count - 1);
                this.RaiseOnDicomSurfacesChanged();
            }
        }

        /// <summary>
        /// A plain delegate field, not serialized.
        /// </summary>
        [NonSerialized]
        public System.EventHandler OnDicomSurfacesChanged;

        /// <summary>
        /// Should only be accessed/changed when locked with jaw dispature DispatcherQueue.
        /// </summary>
        private SyriBex.OrthoDto _orthoDto;
        public SyriBex.OrthoDto OrthoData
        {
            get
            {
                // Created on first read, so OrthoData never returns null.
                if (this._orthoDto == null)
                {
                    this._orthoDto = new SyriBex.OrthoDto();
                }
                return this._orthoDto;
            }
            private set
            {
                // Null and the same instance are ignored.
                if (value != null && this._orthoDto != value)
                {
                    this._orthoDto = value;
                }
            }
        }

        /// <summary>
        /// Should only be accessed/changed when locked with jaw dispature DispatcherQueue.
        /// </summary>
        private SyriBex.RxFormDataModel _rxFormDataModel;
        public SyriBex.RxFormDataModel RxFormDataModel
        {
            get
            {
                return this._rxFormDataModel;
            }
            set
            {
                // Null cannot be assigned: the current model stays.
                if (value != null && this._rxFormDataModel != value)
                {
                    this._rxFormDataModel = value;
                }
            }
        }

        public PlanningId PlanningId { get; set; } = null;

        public bool PlanningIdAndPatientForBackendIsAvailable
        {
            get
            {
                // Reading PatientIdForSyriBexBackend may reset the id once in random patient id
                // mode.
                return this.PlanningId != null && !string.IsNullOrWhiteSpace(PatientIdForSyriBexBackend);
            }
        }

        private TreatmentPlanOptions _TreatmentPlanOptions;

        public TreatmentPlanOptions TreatmentPlanOptions
        {
            get
            {
                return this._TreatmentPlanOptions;
            }
            set
            {
                // Assigning the same instance does nothing. Otherwise the old options are
                // unsubscribed, the new ones subscribed once, and a change event is raised.
                if (value != this._TreatmentPlanOptions)
                {
                    if (this._TreatmentPlanOptions != null)
                    {
                        this._TreatmentPlanOptions.PropertyChanged -= _TreatmentPlanOptions_PropertyChanged;
                    }
                    this._TreatmentPlanOptions = value;
                    if (this._TreatmentPlanOptions != null)
                    {
                        this._TreatmentPlanOptions.PropertyChanged -= _TreatmentPlanOptions_PropertyChanged;
                        this._TreatmentPlanOptions.PropertyChanged += _TreatmentPlanOptions_PropertyChanged;
                    }
                    RaiseOnTreatmentPlanOptionsChanged(new System.EventArgs());
                }
            }
        }

        private void _TreatmentPlanOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property changes of the options are forwarded with their original event arguments.
            RaiseOnTreatmentPlanOptionsChanged(e);
        }

        #region Event forwards

        public void RaiseOnTreatmentPlanOptionsChanged(System.EventArgs args)
        {
            if (this.OnTreatmentPlanOptionsChanged != null)
            {
                // Handlers receive the jaw twice, then the current options and the arguments.
                this.OnTreatmentPlanOptionsChanged(this, this, this.TreatmentPlanOptions, args);
            }
        }
        #endregion Event forwards
    }
}
