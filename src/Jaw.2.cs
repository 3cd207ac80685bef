/*
 * Holds the in-memory state of one dental scene and the rules for reading and changing it: teeth
 * with their parts, scene history tokens, articulator results, DICOM scans, tooth and part
 * selection, workflow flags, and project and patient metadata. m_Teeth is the central store and
 * also the lock for tooth changes. Most queries iterate the Teeth snapshot and return fresh lists,
 * so callers usually work on copies. Changes reach listeners through events, raised directly or
 * posted through the jaw's Dispatcher; event fields, the dispatcher and other runtime state are
 * excluded from formatter serialization. On load, OnDeserialized repairs transient state and
 * appends a history token, and the separate public OnDeserializedSceneFile finishes part setup,
 * reverts a stored jaw movement and drops stale articulator results. TiltProject moves all spatial
 * data by one matrix and accumulates it into TiltProjectMatrix.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Xml.Serialization;

using DentalBaseDotNet;

using DentalConfig;
using DentalConfig.Annotations;
using DentalConfig.Utils.FileUtil;
using EvreNor.SyriBex;

using EnumerableExtensions;

using Exception = System.Exception;
using File = System.IO.File;
using FileAccess = System.IO.FileAccess;
using FileMode = System.IO.FileMode;
using FileShare = System.IO.FileShare;
using FileStream = System.IO.FileStream;

namespace EvreNor
{
    /// <summary>
    /// Scene file portable *.jaw representation
    /// The data is stored in scene files
    /// .jaw <=> IJaw Container
    /// IJaw provides an interface for unified software access to .jaw files that can not be changed.
    /// IJaw implements a proxy Container for the current .jaw data layout.
    /// Once Jaw needs a new structure, we build a Jaw2 : IJaw Container for the new data layout.
    /// Update Jaw => Jaw2 in a ConfigBase version compatible manner, which means Jaw2 might need plugins for code logic or use build3
    /// ConfigBase versions below limits cannot use plugins, but they need them to use Jaw2
    /// These softwares will not be able to use Jaw2 and therefore show the user a pinning and update warning
    /// This data independence also allows several IJaw Container implementations to be handled in the same way
    /// </summary>
    [Serializable]
    public class Jaw : IJaw
    {
        #region SmileDesign related
        /// <summary>
        /// Smile design options stored with the scene. Init fills the nullable members with
        /// defaults both on construction and after deserialization, so code sees the same values
        /// after either path: mouth shading off, shininess 0.25, custom preview unused, and
        /// non-null shading and field-of-view settings.
        /// </summary>
        [Serializable]
        public class SmileDesignSettings
        {
            /// <summary>
            /// old bool if smile design mouth shadding is active.
            /// kept for now to enable migration from old files to new settings related code
            /// to get the setting also use smileDesignSettings.mouthShadingSettings.Enabled in new code.
            /// </summary>
            [NonSerialized]
            private bool? isMouthShadingEnabled = null;
            /// <summary>
            /// old bool if smile design mouth shadding is active.
            /// kept for now to enable migration from old files to new settings related code
            /// to get the setting also use smileDesignSettings.mouthShadingSettings.Enabled in new code.
            /// </summary>
            public bool? IsMouthShadingEnabled
            {
                get => isMouthShadingEnabled;
                set => isMouthShadingEnabled = value;
            }
            public MouthShadingSettings mouthShadingSettings { get; set; }
            public FovSettings fovSettings { get; set; }

            /// <summary>
            /// Current, currently used only by smileDesign smileDesignTeethMaterial PropertyUI.
            /// </summary>
            public double? Shininess { get; set; } = null;
            /// <summary>
            /// Like the mouth shading flag, the calibration is skipped by formatter serialization,
            /// so it is null after a scene is loaded until it is set again; Init does not restore
            /// it.
            /// </summary>
            [NonSerialized]
            private RenderEffectSmileDesignTooth.Calibration? _calibration;
            public RenderEffectSmileDesignTooth.Calibration? Calibration
            {
                get => _calibration;
                set => _calibration = value;
            }

            public bool? SmileDesignCustomPreviewSetupUsed { get; set; } = false;

            /// <summary>
            /// Named colors. CloneDeep copies this dictionary, so a clone's entries can change
            /// without affecting the source; Color is a value type, so the copied entries are
            /// independent.
            /// </summary>
            public Dictionary<string, System.Drawing.Color> colors = new Dictionary<string, System.Drawing.Color>();

            public SmileDesignSettings()
            {
                Init();
            }
            /// <summary>
            /// Formatter-based deserialization does not run the constructor, so Init is called here
            /// to give missing nullable values the same defaults the constructor applies.
            /// </summary>
            [OnDeserialized]
            internal void OnDeserialized(StreamingContext context)
            {
                Init();
            }
            /// <summary>
            /// Keeps any value already present and fills only unset ones. For example, a loaded
            /// Shininess of 0.6 stays 0.6, while a missing one becomes 0.25. The NonSerialized
            /// mouth shading flag is null after formatter deserialization and therefore becomes
            /// false here.
            /// </summary>
            private void Init()
            {
                IsMouthShadingEnabled = IsMouthShadingEnabled.HasValue ? IsMouthShadingEnabled.Value : false;
                Shininess = Shininess.HasValue ? Shininess.Value : 0.25;
                SmileDesignCustomPreviewSetupUsed = SmileDesignCustomPreviewSetupUsed.HasValue ? SmileDesignCustomPreviewSetupUsed.Value : false;

                mouthShadingSettings = mouthShadingSettings ?? new MouthShadingSettings();
                fovSettings = fovSettings ?? new FovSettings();
            }
            /// <summary>
            /// MemberwiseClone shares reference members, so the dictionary and both nested settings
            /// objects are replaced by copies. The nested CloneDeep calls need those objects to be
            /// non-null, which Init ensures unless they were later set to null.
            /// </summary>
            public SmileDesignSettings CloneDeep()
            {
                SmileDesignSettings clone = (SmileDesignSettings)this.MemberwiseClone();
                clone.colors = new Dictionary<string, System.Drawing.Color>(colors);
                clone.mouthShadingSettings = mouthShadingSettings.CloneDeep();
                clone.fovSettings = fovSettings.CloneDeep();
                return clone;
            }
            /// <summary>
            /// Parameters for darkening inside the mouth. The constructor seeds offset, falloff,
            /// darkening and ambient color from application settings, parsing the color from an
            /// HTML color string, and starts FromWorldToMouthSpace as identity.
            /// </summary>
            [Serializable]
            public class MouthShadingSettings
            {
                /// <summary>
                /// The constructor leaves this null; no default is applied to it.
                /// </summary>
                public double? GingivaSpecular;

                public MouthShadingSettings()
                {
                    FromWorldToMouthSpace = Matrix4.Identity;
                    StartOffset = Config.ApplicationSettings.SmileDesignMouthShadingStartOffsetDefaultValue;
                    FalloffDistance = Config.ApplicationSettings.SmileDesignMouthShadingFalloffDistanceDefaultValue;
                    MaxDarkening = Config.ApplicationSettings.SmileDesignMouthShadingMaxDarkeningDefaultValue;
                    AmbientColor = System.Drawing.ColorTranslator.FromHtml(Config.ApplicationSettings.SmileDesignMouthShadingAmbientColorNameDefaultValue);
                }
                /// <summary>
                /// Every member is a value type: Matrix4 is used as a nullable struct elsewhere and
                /// Color is a struct. MemberwiseClone therefore yields a fully independent copy.
                /// </summary>
                public MouthShadingSettings CloneDeep()
                {
                    return (MouthShadingSettings)this.MemberwiseClone();
                }

                public Matrix4 FromWorldToMouthSpace { get; set; }

                public double StartOffset { get; set; }
                public double FalloffDistance { get; set; }
                public double MaxDarkening { get; set; }
                public System.Drawing.Color AmbientColor { get; set; }
            }
            /// <summary>
            /// Field-of-view reference values. The constructor sets every member to zero rather
            /// than null, so a new instance reports HasValue true on each property. Because all
            /// members are nullable structs, CloneDeep can use MemberwiseClone.
            /// </summary>
            [Serializable]
            public class FovSettings
            {
                public FovSettings()
                {
                    FovFrontDepth = 0.0;
                    FovReferenceWidth = 0.0;
                    FovReferenceValue = 0.0;
                    FovFocalPoint = Vec3.Zero;
                    RotationCenter = Vec3.Zero;
                }
                public FovSettings CloneDeep()
                {
                    return (FovSettings)this.MemberwiseClone();
                }
                public double? FovFrontDepth { get; set; }
                public double? FovReferenceValue { get; set; }
                public double? FovReferenceWidth { get; set; }
                public Vec3? FovFocalPoint { get; set; }
                public Vec3? RotationCenter { get; set; }
            }
        }
        #endregion
        /// <summary>
        /// Chronological history of the scene. New tokens are appended, so index 0 is the oldest
        /// and the last entry is the newest. Several accessors lock on this list; it may be null
        /// after loading, and each accessor handles that case.
        /// </summary>
        private List<JawSceneHistoryToken> _JawSceneHistory = new List<JawSceneHistoryToken>();
        public System.Nullable<PritaTrajectReaderVersionDescriptor> PritaTrajectReaderVersionDescriptor = null;
        public EvreNorSoftwareVersionConstraint PritaTrajectSoftwareVersionConstraint = null;
        /// <summary>
        /// Returns a new list so callers cannot alter the history; a null history yields an empty
        /// list.
        /// </summary>
        public List<JawSceneHistoryToken> JawSceneHistoryTokens
        {
            get
            {
                if (this._JawSceneHistory == null)
                    return new List<JawSceneHistoryToken>();
                return new List<JawSceneHistoryToken>(this._JawSceneHistory);
            }
        }
        /// <summary>
        /// Builds one descriptive string per distinct software combination found in the history.
        /// This summarizes which builds and products touched the scene.
        /// </summary>
        public List<string> JawSceneHistoryProductInformationsForExport
        {
            get
            {

                List<string> productInformationsForExport = new List<string>();
                if (this._JawSceneHistory == null)
                    return productInformationsForExport;
                foreach (JawSceneHistoryToken jawSceneHistoryToken in this._JawSceneHistory)
                {
                    JawSceneHistoryToken jawSceneHistoryTokenCurrent = jawSceneHistoryToken;
                    // Any ')' in the development type becomes '_' so it cannot close its bracket
                    // early. Example: build 5, modern UI true, type 'B (x)' and product P give
                    // 'EngineBuild(5),ModernUI(True),DevType(B (x_),ProductName(P)'.
                    string str = "EngineBuild(" + jawSceneHistoryTokenCurrent.EngineBuild.ToString() + "),ModernUI(" + jawSceneHistoryTokenCurrent.IsModernUI.ToString() + "),DevType(" + jawSceneHistoryTokenCurrent.DevelopmentTypeForDisplay.Replace(")", "_") + "),ProductName(" + jawSceneHistoryTokenCurrent.ProductName + ")";
                    // Tokens from the same software produce identical strings, so the result keeps
                    // one entry per combination, in the order first seen.
                    if (!productInformationsForExport.Contains(str))
                        productInformationsForExport.Add(str);
                }
                return productInformationsForExport;
            }
        }

        /// <summary>
        /// Used to determine the original import source of the project.
        /// </summary>
        public string ProductName
        {
            get
            {
                // Taken from the newest history token. With an empty history,
                // JawSceneHistoryTokenNewest returns a fresh default token, so the value is
                // whatever that default carries.
                return JawSceneHistoryTokenNewest.ProductName;
            }
        }
        public System.Nullable<DentalBaseDotNet.Matrix4> PritaTrajectMatrixFile { get; set; }
        public System.Nullable<DentalBaseDotNet.Matrix4> PritaTrajectMatrixFileOfFaceScan { get; set; }
        public string PritaTrajectFileHashSHA256 { get; set; }
        public string PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCAD = null;
        public int ExportConstructionInfoCount = 0;
        /// <summary>
        /// Builds a semicolon-terminated list of market codes. Commas in the input become
        /// semicolons and a trailing ';' is ensured; the text is then appended unless the stored
        /// string already contains it as a substring. Example: stored 'EU;' plus input 'US,CA'
        /// becomes 'US;CA;', giving 'EU;US;CA;'. Adding 'US,CA' again changes nothing, and blank
        /// input is ignored.
        /// </summary>
        public void PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCADAdd(string rm)
        {
            if (string.IsNullOrWhiteSpace(rm))
                return;
            rm = rm.Replace(",", ";");
            if (!rm.EndsWith(";"))
                rm += ";";
            if (string.IsNullOrWhiteSpace(PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCAD))
            {
                PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCAD = rm;
                return;
            }
            if (!PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCAD.Contains(rm))
                PritaTrajectRegulatoryMarketComplianceRequiredForAbutmentCAD += rm;
        }
        /// <summary>
        /// Joins the load-time file hashes of the scan parts with commas. Teeth are walked in
        /// along-jaw order, so the same scene always yields the same string.
        /// </summary>
        public string HashFromFileOnLoadOfUnsegmentedJawsScans
        {
            get
            {
                HashSet<ToothPart> hashedParts = new HashSet<ToothPart>();
                // Unsegmented part types plus denture scans and antagonists; each tooth
                // contributes at most one part of these types.
                ToothPartTypeCollection scansAllTypes = ToothPartTypeCollection.Unsegmented.Join(ToothPartType.DentureScan).Join(ToothPartType.Antagonist);
                string completeHash = "";
                List<Tooth> teethSortedAlongJaw = this.Teeth.OrderBy(t => Tooth.TOOTH_NUMBER_TO_EXTENDED(t.ToothNumber)).ToList();
                
                for (int i = 0; i < teethSortedAlongJaw.Count; i++)
                {
                    Tooth curTooth = teethSortedAlongJaw[i];
                    // A part spanning several teeth is met once per tooth; the HashSet makes sure
                    // it is processed only once.
                    ToothPart part = curTooth.GetPartByType(scansAllTypes);
                    if (part == null || !hashedParts.Add(part))
                        continue;
                    try
                    {
                        string hash = part.HashFromFileOnLoad;
                        // Blank hashes are skipped, and a hash already in the result is not added
                        // again. Example: parts with hashes a, b, a give 'a,b'. The duplicate
                        // check is a substring test on the accumulated text.
                        if (string.IsNullOrWhiteSpace(hash) || completeHash.Contains(hash) )
                            continue;
                        if (completeHash.Length > 0)
                            completeHash += ",";
                        completeHash += hash;
                    }
                    catch (System.Exception ex)
                    {
                        // A failure on one part is reported and the loop goes on, so the other
                        // hashes are still collected.
                        ErrorReporting.HandleException(ex, true);
                    }
                }
                return completeHash;
            }
        }
        /// <summary>
        /// For each jaw, maps a part type to the teeth that lack a mesh of that type. The removal
        /// methods delete emptied lists, so a key normally means at least one tooth is still
        /// missing that part.
        /// </summary>
        private Dictionary<ToothPartType, List<Tooth>> _missingFromUpperjaw = new Dictionary<ToothPartType, List<Tooth>>();
        private Dictionary<ToothPartType, List<Tooth>> _missingFromLowerjaw = new Dictionary<ToothPartType, List<Tooth>>();
        /// <summary>
        /// Replaces both dictionaries with new ones. Copies handed out earlier keep their old
        /// content.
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
        /// Drops one part type for one jaw. Returns true only when that type had an entry.
        /// </summary>
        public bool ClearMissingMeshListFromUpperOrLowerJawOfPartType(bool upper, ToothPartType tpt)
        {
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
        /// Returns a copy of the dictionary, but the List values are the same instances held by
        /// this jaw, so changing such a list changes the stored data. MissingMeshsLowerjaw behaves
        /// the same way.
        /// </summary>
        public Dictionary<ToothPartType, List<Tooth>> MissingMeshsUpperjaw { get { return new Dictionary<ToothPartType, List<Tooth>>(_missingFromUpperjaw); } }
        public Dictionary<ToothPartType, List<Tooth>> MissingMeshsLowerjaw { get { return new Dictionary<ToothPartType, List<Tooth>>(_missingFromLowerjaw); } }
        /// <summary>
        /// A tooth whose IsUpper is not true, whether false or null, is filed under the lower jaw.
        /// The list for the part type is created on first use, and each tooth appears in it at most
        /// once.
        /// </summary>
        public void AddMissingMesh(ToothPartType tpt, Tooth t)
        {
            Dictionary<ToothPartType, List<Tooth>> dict = (t.IsUpper == true) ? _missingFromUpperjaw : _missingFromLowerjaw;
            if (!dict.ContainsKey(tpt))
            {
                List<Tooth> li = new List<Tooth>();
                dict[tpt] = li;
            }
            if (dict[tpt].Contains(t))
                return;
            dict[tpt].Add(t);
        }
        /// <summary>
        /// Removes the tooth from its jaw's list for the type and deletes the list once it is
        /// empty, so ContainsKey shows whether anything is still missing. Returns false when the
        /// tooth was not listed.
        /// </summary>
        public bool RemoveMissingMesh(ToothPartType tpt, Tooth t)
        {
            Dictionary<ToothPartType, List<Tooth>> dict = (t.IsUpper == true) ? _missingFromUpperjaw : _missingFromLowerjaw;
            if (dict.ContainsKey(tpt))
            {
                List<Tooth> list = dict[tpt];
                if (list != null)
                {
                    if (list.Remove(t))
                    {
                        if (list.Count == 0)
                        {
                            dict.Remove(tpt);
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Takes every tooth of the given part out of both jaws' lists for the part's type,
        /// whichever side the tooth is on, then removes lists that became empty.
        /// </summary>
        public void RemoveMissingMesh(ToothPart noLongerMissing)
        {
            foreach (Tooth t in noLongerMissing.Teeth)
            {
                if (_missingFromLowerjaw.ContainsKey(noLongerMissing.PartType))
                    _missingFromLowerjaw[noLongerMissing.PartType].Remove(t);
                if (_missingFromUpperjaw.ContainsKey(noLongerMissing.PartType))
                    _missingFromUpperjaw[noLongerMissing.PartType].Remove(t);
            }

            // remove empty lists
            if (_missingFromLowerjaw.ContainsKey(noLongerMissing.PartType) && _missingFromLowerjaw[noLongerMissing.PartType].Count == 0)
                _missingFromLowerjaw.Remove(noLongerMissing.PartType);
            if (_missingFromUpperjaw.ContainsKey(noLongerMissing.PartType) && _missingFromUpperjaw[noLongerMissing.PartType].Count == 0)
                _missingFromUpperjaw.Remove(noLongerMissing.PartType);
        }
        /// <summary>
        /// MinValue means no save time is known. OnSerializingMethod sets this to local time just
        /// before a save, and new history tokens copy it.
        /// </summary>
        public DateTime LastSceneSaveDateTime = DateTime.MinValue;
        private DateTime _LastSceneLoadedDateTime = DateTime.MinValue;
        public void AddJawSceneHistoryToken()
        {
            this.AddJawSceneHistoryToken(JawSceneHistoryToken.NewToken);
        }
        /// <summary>
        /// Creates the list on demand. Then, under its lock, stamps the token with the last save
        /// time if it has none (MinValue) and appends it as the newest entry. The constructor and
        /// OnDeserialized both call this, so every load adds a token.
        /// </summary>
        public void AddJawSceneHistoryToken(JawSceneHistoryToken t)
        {
            if (this._JawSceneHistory == null)
                this._JawSceneHistory = new List<JawSceneHistoryToken>();
            lock (this._JawSceneHistory)
            {
                if (t.DateLastSceneSave == DateTime.MinValue)
                    t.DateLastSceneSave = this.LastSceneSaveDateTime;
                this._JawSceneHistory.Add(t);
            }
        }
        public string PreselectedToothLibrary = null;
        /// <summary>
        /// Only null falls back to the configured default library. An empty string counts as an
        /// explicit choice and is returned as it is.
        /// </summary>
        public string ToothLibrary
        {
            get
            {
                if (this.PreselectedToothLibrary == null)
                    return Config.ApplicationSettings.DefaultToothLibrary;
                return this.PreselectedToothLibrary;
            }
        }
        /// <summary>
        /// Distinct DIDs of all tokens, in the order they first appear. Example: tokens with DIDs
        /// 7, 7, 9 give [7, 9].
        /// </summary>
        public List<ulong> JawSceneDIDHistory
        {
            get
            {
                List<ulong> didHistory = new List<ulong>();
                if (this._JawSceneHistory != null)
                {
                    lock (this._JawSceneHistory)
                    {
                        for (int jh_i = 0; jh_i < this._JawSceneHistory.Count; jh_i++)
                        {
                            ulong uid = this._JawSceneHistory[jh_i].DID;
                            if (!didHistory.Contains(uid))
                                didHistory.Add(uid);
                        }
                    }
                }
                return didHistory;
            }
        }
        /// <summary>
        /// Creates the list if it is null so there is an object to lock. An empty history returns a
        /// new default token that is not stored.
        /// </summary>
        public JawSceneHistoryToken JawSceneHistoryTokenNewest
        {
            get
            {
                if (this._JawSceneHistory == null)
                    this._JawSceneHistory = new List<JawSceneHistoryToken>();
                lock (this._JawSceneHistory)
                {
                    if (this._JawSceneHistory.Count == 0)
                        return new JawSceneHistoryToken();
                    return this._JawSceneHistory[this._JawSceneHistory.Count - 1];
                }
            }
        }
        /// <summary>
        /// Same rules as JawSceneHistoryTokenNewest, but returns the first entry.
        /// </summary>
        public JawSceneHistoryToken JawSceneHistoryTokenOldest
        {
            get
            {
                if (this._JawSceneHistory == null)
                    this._JawSceneHistory = new List<JawSceneHistoryToken>();
                lock (this._JawSceneHistory)
                {
                    if (this._JawSceneHistory.Count == 0)
                        return new JawSceneHistoryToken();
                    return this._JawSceneHistory[0];
                }
            }
        }
        /// <summary>
        /// A copy taken under the list lock, safe to enumerate while other threads append tokens.
        /// </summary>
        public IEnumerable<JawSceneHistoryToken> JawSceneHistory
        {
            get
            {
                if (this._JawSceneHistory == null)
                {
                    return new List<JawSceneHistoryToken>();
                }
                lock (this._JawSceneHistory)
                {
                    return new List<JawSceneHistoryToken>(this._JawSceneHistory);
                }
            }
        }
        private bool? _DigitalImpressionScan = null;
        /// <summary>
        /// Until a value is assigned, this follows the antagonist type and is true only for
        /// DigitalImpressionScan. Assigning any value, false included, pins it, so later antagonist
        /// type changes no longer affect it.
        /// </summary>
        public bool DigitalImpressionScan
        {
            get
            {
                return _DigitalImpressionScan.GetValueOrDefault(this.AntagonistType == EvreNor.AntagonistType.DigitalImpressionScan);
            }
            set
            {
                _DigitalImpressionScan = value;
            }
        }
        public System.Nullable<bool> TiltProjectRequired = null;
        /// <summary>
        /// True when any part still flagged unregistered needs a registration step. Bite register
        /// parts count only if the jaw registration processor has not run on them. Articulator bite
        /// parts count only if the articulator registration processor has not run on them.
        /// Unsegmented jaws and teeth, antagonists and healthy teeth count whenever they are
        /// flagged. A null IsUnregistered is treated as registered.
        /// </summary>
        public bool BiteRegistrationRequired
        {
            get
            {
                foreach (ToothPart q in this.AllPartsOfType(ToothPartType.BiteRegister))
                {
                    if (!q.GetProcessorsUsed("PritaTracessors.JawRegistrationProcessor")
                        && q.IsUnregistered.GetValueOrDefault(false)
                        )
                        return true;
                }
                foreach (ToothPart q in this.AllPartsOfType(ToothPartType.BiteRegister_ArticulatorPart))
                {
                    if (!q.GetProcessorsUsed("PritaTracessors.ArticulatorRegistrationProcessor")
                        && q.IsUnregistered.GetValueOrDefault(false)
                        )
                        return true;
                }
                foreach (ToothPart q in this.AllPartsOfType(new ToothPartTypeCollection(new ToothPartType[] {
                    ToothPartType.UnsegmentedJaw,
                    ToothPartType.UnsegmentedTooth,
                    ToothPartType.Antagonist,
                    ToothPartType.HealthyTooth  ,
                })))
                {
                    if (
                        q.IsUnregistered.GetValueOrDefault(false)
                        )
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// True only if registration is required at all and unregistered scan parts exist in both
        /// jaws. A part reporting both IsLower and IsUpper satisfies both sides by itself. Bite
        /// register parts alone never make this true, because only the four scan types are checked
        /// for sides.
        /// </summary>
        public bool BiteRegistrationRequiredBothOfLowerJawAndOfUpperJaw
        {
            get
            {
                if (!this.BiteRegistrationRequired)
                    return false;
                bool lower = false;
                bool upper = false;
                foreach (ToothPart q in this.AllPartsOfType(new ToothPartTypeCollection(new ToothPartType[]
                {
                    ToothPartType.UnsegmentedJaw,
                    ToothPartType.UnsegmentedTooth,
                    ToothPartType.Antagonist,
                    ToothPartType.HealthyTooth,
                })))
                {
                    if (
                        q.IsUnregistered.GetValueOrDefault(false)
                        )
                    {
                        if (q.IsLower.GetValueOrDefault(false))
                            lower = true;
                        if (q.IsUpper.GetValueOrDefault(false))
                            upper = true;
                    }
                }
                return lower && upper;

            }
        }
        public bool CheckScandataIntersectionsInEditMeshs { get; set; }

        /// <summary>
        /// For a 3-die or 4-die (MultiDie) model the first die gets handled fully like a normal die.
        /// The other dies are only used, to have a better indication of the real antgonist.
        /// </summary>
        /// <returns></returns>
        public bool HasMultiDie
        {
            get
            {
                return Teeth.Exists(t => t.IsMultidie);
            }
        }
        public bool HasReconstructionsInLowerJaw
        {
            get
            {
                return LowerTeeth.Exists(t => ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType));
            }
        }
        public bool HasReconstructionsInUpperJaw
        {
            get
            {
                return UpperTeeth.Exists(t => ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType));
            }
        }
        /// <summary>
        /// The indexer accepts 0 as well as valid numbers, so teeth numbered 0 can be looked up and
        /// reported here.
        /// </summary>
        public bool HasZeroToothNumber
        {
            get
            {
                return Teeth.Exists(t => t.ToothNumber == 0);
            }
        }
        /// <summary>
        /// True when the storage part for model analysis exists and carries an integer
        /// 'ModelAnalysis.Mode' entry; the stored value itself is not inspected.
        /// </summary>
        public bool HasProstheticModelAnalysis
        {
            get
            {
                ToothPart tp = ProstheticModelAnalysisData.GetToothPartForStorage(this);
                if (tp != null)
                {
                    if (tp.GetMeshData_Int("ModelAnalysis.Mode").HasValue)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Starts the history with a freshly generated token.
        /// </summary>
        public Jaw(Dispatcher dispatcher) : this(dispatcher, JawSceneHistoryToken.NewToken)
        {
        }
        /// <summary>
        /// Uses the given token as the first history entry instead of generating one. The
        /// dispatcher is kept for posting events; with null, the Dispatcher property falls back to
        /// the current thread's dispatcher.
        /// </summary>
        public Jaw(Dispatcher dispatcher, JawSceneHistoryToken useThisSceneHistoryTokenInsteadOfGeneratingANewOne)
        {
            this.Dispatcher = dispatcher;
            this.AddJawSceneHistoryToken(useThisSceneHistoryTokenInsteadOfGeneratingANewOne);
        }
        /// <summary>
        /// A new GUID for each constructed jaw. OnDeserialized creates one only if the loaded value
        /// is empty, so a loaded scene keeps its stored id.
        /// </summary>
        public string DesignGUID = Guid.NewGuid().ToString();

        /// <summary>
        /// Runtime only, so it is null after loading until assigned; TiltProject skips it while it
        /// is null.
        /// </summary>
        [NonSerialized]
        private ToothCutViewController _cutViewController;
        /// <summary>
        /// The field target keeps subscribers out of the serialized scene. Every event here marked
        /// the same way starts empty after loading.
        /// </summary>
        [field: NonSerialized]
        public event OnOpenCutViewRequestHandler OnOpenCutViewRequest;
        public ToothCutViewController CutViewController
        {
            get { return _cutViewController; }
            set { _cutViewController = value; }
        }
        /// <summary>
        /// Invokes the subscribers synchronously on the calling thread.
        /// </summary>
        public void RequestOpenCutView()
        {
            if (OnOpenCutViewRequest != null)
            {
                OnOpenCutViewRequest(this);
            }
        }

        [field: NonSerialized]
        public event ToothColorChangedDelegate ToothColorChanged;
        public void RaiseToothColorsChanged(Tooth t)
        {
            if (ToothColorChanged != null)
                ToothColorChanged(t);
        }

        [field: NonSerialized]
        public event EventHandler OnSaveSceneStart;
        public void OnSaveSceneStartInvokeEventHandler(object sender, EventArgs args)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot cause a null invocation. The end-of-save
            // invoker below works the same way.
            EventHandler h = OnSaveSceneStart;
            if (h != null)
                h(sender, args);
        }
        [field: NonSerialized]
        public event EventHandler OnSaveSceneEnd;
        public void OnSaveSceneEndInvokeEventHandler(object sender, EventArgs args)
        {
            EventHandler h = OnSaveSceneEnd;
            if (h != null)
                h(sender, args);
        }
        [field: NonSerialized]
        public event OnCheckSaveScenePossibilityEventHandler OnCheckSaveScenePossibility;
        /// <summary>
        /// Convenience overload that discards the error message.
        /// </summary>
        public bool CheckSaveScenePossibility(bool preliminaryCheckWithoutRealAction)
        {
            string nono = null;
            return this.CheckSaveScenePossibility(out nono, preliminaryCheckWithoutRealAction);
        }
        /// <summary>
        /// Decides in a fixed order. While exception handling is running, saving is always allowed
        /// with no message. When output writing is disabled, it fails with the translated demo
        /// message. With no subscribers it succeeds. Otherwise subscribers may set the message, and
        /// any non-null message means failure.
        /// </summary>
        public bool CheckSaveScenePossibility(out string errorMessageTranslated, bool preliminaryCheckWithoutRealAction)
        {
            if (ErrorReporting.IsExceptionHandlingRunningNow)
            {
                errorMessageTranslated = null;
                return true;
            }
            if (Viewer.CustomerDisableOutputWritingScenes)
            {
                errorMessageTranslated = ConfigBase.Translation["DemoVersionSaveFail"];
                return false;
            }
            errorMessageTranslated = null;
            if (OnCheckSaveScenePossibility == null)
                return true;
            // All handlers of the multicast event get the same ref variable, so each sees the
            // message left by earlier handlers, and the last value written decides the result.
            OnCheckSaveScenePossibility(this, ref errorMessageTranslated, preliminaryCheckWithoutRealAction);
            if (errorMessageTranslated != null)
            {
                return false;
            }
            return true;
        }

        public bool? WasCreatedWithLoadJawInsteadOfLoadProject = null;

        public string SelectedPrinterPresetInScene { get; set; }

        public string SelectedMaterialPresetInScene { get; set; }

        public bool AntagonisTypeIsArticulatorType { get { return AntagonistTypeExtensionMethods.IsArticulatorType(this.AntagonistType); } }
        /// <summary>
        /// Defaults to DigitalFaceBow. The orientation rules further down treat DigitalFaceBow and
        /// MushBite alike.
        /// </summary>
        public AntagonistType AntagonistType = AntagonistType.DigitalFaceBow;
        /// <summary>
        /// store AntagonistType.ToString() before DentalDB.ParseDatabase call in SceneLoadingProgress.LoadProject(..,..) 
        /// used for DanglingArticulatorResult disposal by Jaw.OnDeserialized
        /// Do not store the actual enum value, because it can differ between old and new eumeration definitons in different versions
        /// </summary>
        public string AntagonistTypeNameFromProjectFile;

        /// <summary>
        /// Not serialized, so it is null after loading until set. The getter then returns
        /// Dispatcher.CurrentDispatcher of whichever thread asks. The property therefore never
        /// returns null, and comparing it with CurrentDispatcher succeeds on any thread while
        /// nothing is stored.
        /// </summary>
        [NonSerialized]
        private Dispatcher m_Dispatcher;
        public Dispatcher Dispatcher
        {
            get
            {
                if (m_Dispatcher == null)
                    return Dispatcher.CurrentDispatcher;
                else
                    return m_Dispatcher;
            }
            set
            {
                m_Dispatcher = value;
            }
        }

        /// <summary>
        /// Created on first read, so the getter never returns null; assigning null makes the next
        /// read create a new empty instance.
        /// </summary>
        private ScreenshotsData _screenshotsData;
        public ScreenshotsData ScreenshotsData
        {
            get
            {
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
        /// <summary>
        /// Same lazy pattern as ScreenshotsData.
        /// </summary>
        private MeasurementsData _measurementsData;
        public MeasurementsData MeasurementsData
        {
            get
            {
                if (_measurementsData == null)
                {
                    _measurementsData = new MeasurementsData();
                }
                return _measurementsData;
            }
            set
            {
                _measurementsData = value;
            }
        }
        private ImplantPlanningData _implantPlanningData;
        public ImplantPlanningData ImplantPlanningData
        {
            // Returns null whenever implant planning mode is off, even if data is stored.
            // Otherwise data is created on demand: from the first DICOM head scan if that scan is
            // populated with a non-empty bounding box, or without a scan if imported planning with
            // precise registration is flagged. Creation goes through the setter, so a read can
            // raise OnImplantPlanningDataChanged.
            get
            {
                if (!Config.ApplicationSettings.ImplantPlanningMode)
                {
                    return null;
                }

                if (_implantPlanningData == null)
                {
                    if (DicomHeadScans != null && DicomHeadScans.Count > 0 && DicomHeadScans.ElementAt(0) != null && DicomHeadScans.ElementAt(0).IsPopulated
                        && !DicomHeadScans.ElementAt(0).BoundingBoxO.IsEmpty)
                    {
                        ImplantPlanningData = new ImplantPlanningData(DicomHeadScans.ElementAt(0), this);
                    }
                    else
                    {
                        if (HasImportedImplantPlanningInformationWithPreciseRegistration.GetValueOrDefault(false))
                        {
                            this.ImplantPlanningData = new ImplantPlanningData(this);
                        }
                    }
                }
                
                return _implantPlanningData;
            }
            // Keeps the old instance for the change event and refreshes the ridge spline state of
            // the new one. The event is raised even when the same instance is assigned again.
            set
            {
                ImplantPlanningData clone = _implantPlanningData;
                _implantPlanningData = value;
                if (_implantPlanningData != null)
                {
                    _implantPlanningData.UpdateJawRidgeSplineCurveState();
                }
                RaiseOnImplantPlanningDataChanged(clone, _implantPlanningData);
            }
        }

        /// <summary>
        /// Legacy
        /// </summary>
        /// <returns></returns>
        public bool WasLoadedInImplantPlanningMode
        {
            // Reads the field directly, so unlike the ImplantPlanningData getter it never creates
            // data and ignores the implant planning mode setting; HasImplantPlanningData below
            // does the same.
            get { return _implantPlanningData != null; }
        }
        public bool HasImplantPlanningData
        {
            get { return _implantPlanningData != null; }
        }

        private SurgicalGuideData _surgicalGuideData;
        /// <summary>
        /// Created on first read with a reference to this jaw. HasSurgicalGuideData checks the
        /// field, so it becomes true as soon as this getter has been read once.
        /// </summary>
        public SurgicalGuideData SurgicalGuideData
        {
            get
            {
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
        public bool HasSurgicalGuideData
        {
            get { return _surgicalGuideData != null; }
        }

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
        private bool? _ModelBuildingRequired;
        public System.Nullable<bool> ModelBuildingRequired
        {
            get
            {
                if (Config.ApplicationSettings.ModelCreatorMode)
                {
                    // We do not check if ModelBuilderSettings.ModelType != null, because if no type is set explicitly, this is the same as ModelCreator.Anatomic
                    return true;
                }
                else
                {
                    // Outside model creator mode the stored flag is returned as it is, including
                    // null when it was never set.
                    return _ModelBuildingRequired;
                }
            }
            set
            {
                _ModelBuildingRequired = value;
            }
        }
        public System.Nullable<DentalApps> WasSavedInDentalAppsMode { get; set; }

        /// <summary>
        /// Runtime-only list, created on first read and returned without copying, so callers add
        /// and remove entries on this very list. It starts empty again after loading.
        /// </summary>
        [NonSerialized]
        private List<KeyValuePair<ToothPart, Type>> _removedButNotDisposedDICOMPartsFromDicomViewControlWhileApplicableProcessorWasOpen;
        public List<KeyValuePair<ToothPart, Type>> RemovedButNotDisposedDICOMPartsFromDicomViewControlWhileApplicableProcessorWasOpen
        {
            get
            {
                if (_removedButNotDisposedDICOMPartsFromDicomViewControlWhileApplicableProcessorWasOpen == null)
                    _removedButNotDisposedDICOMPartsFromDicomViewControlWhileApplicableProcessorWasOpen = new List<KeyValuePair<ToothPart, Type>>();
                return _removedButNotDisposedDICOMPartsFromDicomViewControlWhileApplicableProcessorWasOpen;
            }
        }


        #region SmileDesign parameter
        /// <summary>
        /// Null until smile design settings are assigned; SmileDesignWasStartedOnce falls back on
        /// whether this exists.
        /// </summary>
        public SmileDesignSettings smileDesignSettings = null;
        private bool? _SmileDesignWasStartedOnce = null;
        public System.Nullable<bool> SmileDesignWasStartedOnce
        {
            // An explicit value wins. Otherwise existing smile design settings imply true, and
            // with neither the result is null.
            get => _SmileDesignWasStartedOnce.HasValue
                ? _SmileDesignWasStartedOnce
                : smileDesignSettings != null ? true : _SmileDesignWasStartedOnce;

            set
            {
                _SmileDesignWasStartedOnce = value;
            }
        }


        private bool? _ThimbleCrownWorkflowTriggeredByUser = null;

        public System.Nullable<bool> ThimbleCrownWorkflowTriggeredByUser
        {
            get => _ThimbleCrownWorkflowTriggeredByUser;
            // A session event is logged only when the value actually changes: true logs the
            // trigger, and false or null logs the cancellation. Example: null to false logs a
            // cancellation, and false to false logs nothing. The value is stored in every case.
            set
            {
                if (value != _ThimbleCrownWorkflowTriggeredByUser)
                {
                    if (value == true)
                    {
                        ErrorReporting.AddSessionEvent("ThimbleCrownWorkflowTriggeredByUser");
                    }
                    else
                    {
                        ErrorReporting.AddSessionEvent("ThimbleCrownWorkflowTriggeredByUserCancled");
                    }
                }
                _ThimbleCrownWorkflowTriggeredByUser = value;
            }
        }

        private bool? _OverdentureWorkflowTriggeredByUser = null;

        public System.Nullable<bool> OverdentureWorkflowTriggeredByUser
        {
            get => _OverdentureWorkflowTriggeredByUser;
            // Same change-logging rule as ThimbleCrownWorkflowTriggeredByUser.
            set
            {
                if (value != _OverdentureWorkflowTriggeredByUser )
                {
                    if (value == true)
                    {
                        ErrorReporting.AddSessionEvent("OverdentureWorkflowTriggeredByUser");
                    }
                    else
                    {
                        ErrorReporting.AddSessionEvent("OverdentureWorkflowTriggeredByUserCancled");
                    }
                }
                _OverdentureWorkflowTriggeredByUser = value;
            }
        }

        private bool? _VirtualPreparationWorkflowTriggeredByUser = null;

        public System.Nullable<bool> VirtualPreparationWorkflowTriggeredByUser
        {
            get => _VirtualPreparationWorkflowTriggeredByUser;
            // Same change-logging rule as ThimbleCrownWorkflowTriggeredByUser.
            set
            {
                if (value != _VirtualPreparationWorkflowTriggeredByUser)
                {
                    if (value == true)
                    {
                        ErrorReporting.AddSessionEvent("VirtualPreparationWorkflowTriggeredByUser");
                    }
                    else
                    {
                        ErrorReporting.AddSessionEvent("VirtualPreparationWorkflowTriggeredByUserCancled");
                    }
                }
                _VirtualPreparationWorkflowTriggeredByUser = value;
            }
        }

        private bool? _OrthoWorkflowTriggeredByUser = null;

        public System.Nullable<bool> OrthoWorkflowTriggeredByUser
        {
            get => _OrthoWorkflowTriggeredByUser;
            // Same change-logging rule as ThimbleCrownWorkflowTriggeredByUser, with its own event
            // names.
            set
            {
                if (value != _OrthoWorkflowTriggeredByUser)
                {
                    if (value == true)
                    {
                        ErrorReporting.AddSessionEvent("OrthoWorkflowTriggeredByUser");
                    }
                    else
                    {
                        ErrorReporting.AddSessionEvent("OrthoWorkflowTriggeredByUserByUserCancled");
                    }
                }
                _OrthoWorkflowTriggeredByUser = value;
            }
        }

        #endregion
        public bool ImplantPositionsFromExternalSource = false;
        public string PatientName = "";
        public string PatientNameFirst = "";
        public int PatientId = 0;
        public string PatientIdForSyriBexBackend { get; set; }

        /// <summary>
        /// Always lists project name, project GUID and design GUID, then appends the database GUID
        /// and imported order id only when they are non-empty. Example: 'Project=A, ProjectGUID=,
        /// DesignGUID=g' when the optional values are empty. Without a project file the name is
        /// null and interpolates as empty text.
        /// </summary>
        public string ProjectIdentifiersForLogging
        {
            get
            {
                var builder = new System.Text.StringBuilder();
                builder.Append($"Project={this.ProjectName}, ProjectGUID={this.ProjectGUID}, DesignGUID={this.DesignGUID}");
                if (!string.IsNullOrEmpty(this.DatabaseGUID))
                {
                    builder.Append($", DatabaseGUID={this.DatabaseGUID}");
                }
                if (!string.IsNullOrEmpty(this.ImportedOrderId))
                {
                    builder.Append($", ImportedOrderId={this.ImportedOrderId}");
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Gives 'PatientName, PatientNameFirst' when both are set, only the one that is set
        /// otherwise, and an empty string when neither is. Example: 'X' and 'Y' give 'X, Y'.
        /// </summary>
        public string PatientNameForDisplay
        {
            get
            {
                string res = string.Empty;

                if (!string.IsNullOrEmpty(this.PatientName) && !string.IsNullOrEmpty(this.PatientNameFirst))
                {
                    res = this.PatientName + ", " + this.PatientNameFirst;
                }
                else if (!string.IsNullOrEmpty(this.PatientName))
                {
                    res += this.PatientName;
                }
                else if (!string.IsNullOrEmpty(this.PatientNameFirst))
                {
                    res += this.PatientNameFirst;
                }

                return res;
            }
        }


        public DateTime? PatientDateOfBirth = null;
        public string TechnicianName = "";
        public string TechnicianNameFirst = "";
        public int? TechnicianId = null;

        public int PracticeId = 0;
        public string PracticeName = "";
        public string PracticeEmail = "";
        public string DentalDBBuildDate = "";
        public string DentalDBProductName = "";
        /// <summary>
        /// This guid refers to a database. If it changes, the gui of this program will become invisible,
        /// when the database catalog data is to be shown. This is not a technical reason, but to save a trace in the
        /// project files, that work-params were changed.
        /// </summary>
        public string DatabaseGUID = "";

        /// <summary>
        /// We use a new way to identify that work-parameters of two projects are the same by comparing there sha. See: DentalDB.GetSha1
        /// At each loadProject() we check if the loaded project has the same sha as the current dental-db.
        /// If sha it is not equal, DatabaseGUID is stored.
        /// </summary>
        public string WorkParamsSHA = "";
        /// <summary>
        /// This process is done based on user assumption only, and not with each loaded project.
        /// If the projectGUID changes between two projects, we assume the user did that
        /// </summary>
        public string ProjectGUID = "";

        public string ImportedOrderId = "";
        /// <summary>
        /// WorkParamsSignature is build from:
        /// a) the database versions (databaseGUID) and workParam names used,
        /// b) (later) the debugger attached state in the last save before the follwing product was used
        ///        (e.g. a hacking indicator, or a program-debugging indicator) and
        /// c) product information
        /// 
        /// Cases where projects can be opened in other version without showing its different version,
        /// because of different workparams, newly:
        /// ---> A) We now have correct backup for missing databases. -
        /// ---> ... at least if upper and lower are using different backup-versions of the same database. and
        /// B) The project uses parameters from a specified database that are not available anymore.
        /// 
        /// Cases where projects can be opened in other version without seeing its different version,
        /// because of different workparams, already done before:
        /// C) The project allows a very high tolerance value, such
        /// that the software does not see a reason to adapt the work-parameter. and
        /// D) The project uses no parameters from an specified database (in this case adapting
        /// the specificed database won't result to different workparams in the given project).
        /// 
        /// BUT: caution: Even if you see no difference between workparams, thereis always a difference
        /// in how the parameters are applied to the control mesh (not sure anymore if this is true, because
        /// the border check might have been improved?)
        /// 
        ///
        /// -= becomes =-
        /// Workparams signature of all used databases with a history version system
        /// (which means that it is easy to update the backup-database of a project in the following way:
        /// A current database has its ww params changed.
        /// Of all changed values it replaces the values of all archived versions that produce a different signature.
        /// This way all project files can use the workparams that were actually uploaded with them.
        /// This signature is included in the WorkingParameterSignature.
        /// Before a project is opened if the currently configured database matches, is is checked, if the signature
        /// is different.
        /// </summary>
        public string WorkParamsSignature;
        public string DentalDBLoggedInUserHashWhoCreatedTheCase = null;
        public string DentalDBLoggedInUserHashWhoLastSavedTheCase = null;

        /// <summary>
        /// Explicitly stored nasal axis. Null lets AxisNasal derive a value from settings and scene
        /// content.
        /// </summary>
        private Vec3? _AxisNasal = null;
        public System.Nullable<Vec3> AxisNasal
        {
            // Resolves in this order: stored axis, configured scanner axis, Y axis for articulator
            // antagonist types when that setting is on, then Y axis when
            // AxisNasalIsAssumedFromMatrix4 holds. The final line returns the configured scanner
            // axis, which by then is known to have no value, so the result is null.
            get
            {
                if (this._AxisNasal.HasValue)
                    return this._AxisNasal;
                if (Config.ApplicationSettings.ScannerAxisNasal.HasValue)
                    return Config.ApplicationSettings.ScannerAxisNasal;
                if (Config.ApplicationSettings.AssumeAxisYAsAxisNasalForArticulatorAntagonistType && this.AntagonisTypeIsArticulatorType)
                    return Vec3.AxisY;
                if (this.AxisNasalIsAssumedFromMatrix4)
                    return Vec3.AxisY;
                return Config.ApplicationSettings.ScannerAxisNasal;
            }
            set
            {
                this._AxisNasal = value;
            }
        }
        public bool AxisNasalIsDefinedExplictely
        {
            // Only the stored value counts. A missing value becomes the zero vector, and zero, NaN
            // or infinite vectors are all reported as not defined, so a derived axis never makes
            // this true.
            get
            {
                Vec3 value = this._AxisNasal.GetValueOrDefault(Vec3.Zero);
                if (value.isNaN_Or_Infinity || value.isZeroVector)
                    return false;
                return true;
            }
        }
        /// <summary>
        /// True only when no stored axis, no scanner axis and no articulator rule applies, and some
        /// live part carries a PritaTrajectImportedMatrix4.
        /// </summary>
        public bool AxisNasalIsAssumedFromMatrix4
        {
            // The checks mirror the first steps of the AxisNasal getter, so this is true exactly
            // when AxisNasal returns the Y axis through the matrix rule. It also requires the
            // AssumeAxisYAsAxisNasalForMatrix4 setting. Null and disposed parts are skipped, and
            // the scan stops at the first part carrying the matrix.
            get
            {
                if (this._AxisNasal.HasValue )
                    return false;
                if (Config.ApplicationSettings.ScannerAxisNasal.HasValue)
                    return false;
                if (Config.ApplicationSettings.AssumeAxisYAsAxisNasalForArticulatorAntagonistType && this.AntagonisTypeIsArticulatorType)
                    return false;
                if (Config.ApplicationSettings.AssumeAxisYAsAxisNasalForMatrix4)
                {
                    bool ExternalMatrix4Used = false;
                    foreach (var part in this.AllParts)
                    {
                        if (part != null && !part.IsDisposedViewerObject)
                        {
                            if (part.GetMeshData_Matrix4("PritaTrajectImportedMatrix4").HasValue)
                            {
                                ExternalMatrix4Used = true;
                                break;
                            }
                        }
                    }
                    if (ExternalMatrix4Used)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Rotates only an explicitly stored, valid axis, using MultDirMatrix so the direction is
        /// transformed without translation. Returns false and changes nothing for a NaN, infinite
        /// or zero matrix, or when no usable axis is stored. Derived axes are not affected.
        /// </summary>
        public bool TransformAxisNasalIfStored(Matrix4 mat)
        {
            if (mat.isNaN_Or_Infinity || mat.isZero)
                return false;
            if (this._AxisNasal.HasValue)
            {
                if (!this._AxisNasal.Value.isNaN_Or_Infinity && !this._AxisNasal.Value.isZeroVector)
                {
                    this._AxisNasal = mat.MultDirMatrix(this._AxisNasal.Value);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Estimates an occlusal direction per jaw from the occlusal axes of teeth with
        /// reconstructions. The axes are summed per jaw, the upper sum is subtracted from the lower
        /// sum, and the difference is normalized and negated for the upper jaw. Example: one lower
        /// tooth with (0,0,1) and one upper with (0,0,-1) give a difference of (0,0,2), so the
        /// lower result is (0,0,1) and the upper (0,0,-1).
        /// </summary>
        public Vec3 AggregateOcclusalAxisForJaw(bool upperElseLowerJaw, bool noFallbackAxis = false)
        {
            var allParts = this.AllParts;
            // A part counts as lower only when its side is known, it is not in both jaws, and it
            // is neither an antagonist nor a healthy tooth. Every other part, including parts of
            // unknown side, goes into the upper set built below.
            Func<ToothPart, bool> checkLower = (tp) =>
            {
                if (tp.IsUpper.HasValue && !tp.IsInBothJaws)
                    return (!tp.IsUpper.Value && tp.PartType != ToothPartType.Antagonist && tp.PartType != ToothPartType.HealthyTooth);
                else
                    return false;
            };
            Func<Vec3, bool> checkValid = (axis) =>
            {
                return !axis.isNaN_Or_Infinity 
                && !axis.isZeroVector;
            };
            var partsLower = allParts.Where(checkLower);
            var partsUpper = allParts.Where((tp) => !checkLower(tp));
            // Teeth shared by several parts are taken once through Distinct. Only teeth with a
            // valid axis and a reconstruction type contribute.
            var axesLower = partsLower.SelectMany(tp => tp.Teeth).Distinct().Where(t => checkValid(t.AxisOcclusal) && ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType)).Select(t => t.AxisOcclusal);
            var axesUpper = partsUpper.SelectMany(tp => tp.Teeth).Distinct().Where(t => checkValid(t.AxisOcclusal) && ReconstructionTypeCollection.TeethWithReconstructions.Contains(t.ReconstructionType)).Select(t => t.AxisOcclusal);

            // Both branches amount to the sum of the axes. With no axes, FirstOrDefault yields the
            // default Vec3, so a jaw without contributing teeth adds nothing to the difference.
            var lowerAggAxis = (axesLower.Count() > 1) ? axesLower.Aggregate((axisA, axisB) => axisA + axisB) : axesLower.FirstOrDefault();
            var upperAggAxis = (axesUpper.Count() > 1) ? axesUpper.Aggregate((axisA, axisB) => axisA + axisB) : axesUpper.FirstOrDefault();

            var deltaAxis = lowerAggAxis - upperAggAxis;

            // fallback
            if(!noFallbackAxis)
            {
                // When the difference is unusable, for instance with no contributing teeth in
                // either jaw, the default scan orientation replaces it, and the upper jaw again
                // gets its negation. With noFallbackAxis set, the result can be the zero vector.
                if (deltaAxis.isNaN_Or_Infinity || deltaAxis.isZeroVector)
                {
                    bool tiltProjectOnUpperJaw;
                    deltaAxis = this.GetDefaultScanDataOrientationAxis(out tiltProjectOnUpperJaw);
                }
            }

            return ((upperElseLowerJaw ? -deltaAxis : deltaAxis).GetNormalizedOrDefault(Vec3.Zero));
        }
        public Vec3 AxisOcclusalFromAllPartsUpper { get { return this.AggregateOcclusalAxisForJaw(true, false); } }
        public Vec3 AxisOcclusalFromAllPartsLower { get { return this.AggregateOcclusalAxisForJaw(false, false); } }

        public string LastSceneFileName; // target file name in dental project file ... must be converted before usage
        private string _LastSceneSavedFileName;
        public string LastSceneSavedFileName
        {
            // When a saved name was recorded and a save time exists, this returns
            // LastSceneFileName instead of the stored name. Otherwise it returns the stored name,
            // which may be null.
            get
            {
                if (!string.IsNullOrWhiteSpace(this._LastSceneSavedFileName) && LastSceneSaveDateTime > DateTime.MinValue)
                    return LastSceneFileName;
                else
                    return this._LastSceneSavedFileName;
            }
            set
            {
                this._LastSceneSavedFileName = value;
            }
        }

        private string _LastSceneLoadedFileName;
        public DateTime LastSceneLoadedDateTime 
        {
            get
            {
                return this._LastSceneLoadedDateTime;
            }
            set
            {
                this._LastSceneLoadedDateTime = value;
            }
        }
        public string LastSceneLoadedFileName
        {
            get
            {
                return this._LastSceneLoadedFileName;
            }
            set
            {
                this._LastSceneLoadedFileName = value;
            }
        }
        public string LastSceneOpenedWizardProcessorTypeWhenSceneFileWasSaved;

        public bool IsSceneLoaded
        {
            get { return !String.IsNullOrWhiteSpace(this._LastSceneLoadedFileName); }
        }
        /// <summary>
        /// Distinct plugin names over all parts, in the order first seen.
        /// </summary>
        public List<string> UsedScanPlugins
        {
            get
            {
                List<string> res = new List<string>();
                foreach (ToothPart tp in this.AllParts)
                {
                    foreach (string sp in tp.ScanPlugins)
                    {
                        if (!res.Contains(sp))
                            res.Add(sp);
                    }
                }
                return res;
            }
        }
        /// <summary>
        /// Finishes loading a scene file after deserialization. It gives each articulator result
        /// its back reference to this jaw, lets every part run its own post-load step, and then
        /// handles parts that were queued as lost. A scene stored with an active jaw movement has
        /// that movement reverted on the dispatcher thread. Articulator results produced with an
        /// unapplied tilt matrix are discarded at the end.
        /// </summary>
        public void OnDeserializedSceneFile()
        {

            // Fix ArticulatorResult.Jaw
            if (this.m_ArticulatorResults != null)
            {
                foreach (ArticulatorMovementType amt in this.m_ArticulatorResults.Keys)
                {
                    ArticulatorResult ar = this.m_ArticulatorResults[amt];
                    if (ar != null)
                    {
                        ar.Jaw = this;
                    }
                }
            }
            // The check guards AllParts, which reads the tooth list; without a list the part
            // callbacks are skipped.
            if (this.m_Teeth != null)
            {
                foreach (ToothPart tp in this.AllParts)
                {
                    tp.OnDeserializedSceneFile();
                }
            }

            // Lost parts are held by weak references. Only those still alive, not disposed and
            // still without a tooth are handled, because parts on a tooth were covered above. The
            // queue is then cleared so this step runs once.
            if (this.m_OnDeserializedSceneFileEnqueueLostToothPart != null)
            {
                foreach (WeakReferenceT<ToothPart> tpWR in this.m_OnDeserializedSceneFileEnqueueLostToothPart)
                {
                    ToothPart tp = tpWR.Target;
                    if (tp != null && !tp.IsDisposedViewerObject && tp.Tooth == null)
                        tp.OnDeserializedSceneFile();
                }
                this.m_OnDeserializedSceneFileEnqueueLostToothPart = null;
            }
            // A jaw transform other than identity means the scene was saved during a jaw movement.
            // The revert runs at once when already on the dispatcher thread and is otherwise
            // queued at Send priority; its failures are reported without stopping the load.
            if (this.CurrentJawTransformationLowerJawActive || this.CurrentJawTransformationUpperJawActive)
            {
                ErrorReporting.AddSessionEvent("WarningSceneFileWasStoredWithActiveJawMovementBuildMax");
                Action a = delegate ()
                {
                    try
                    {
                        ErrorReporting.AddSessionEvent("WarningSceneFileWasStoredWithActiveJawMovementBuildMax.RevertExistingJawMovement");
                        IJawMovementControl.RevertExistingJawMovement(this);
                        if (Config.ApplicationSettings.ShowWarningIfSceneFileWasStoredWithActiveJawMovementBuildMax)
                        {
                            SolverenMessageBox.Show("Developer Warning: SceneFileWasStoredWithActiveJawMovement");
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorReporting.AddSessionEvent("ErrorSceneFileWasStoredWithActiveJawMovementBuildMax.RevertExistingJawMovementCrashed");
                        ErrorReporting.HandleException(new Exception("SceneFileWasStoredWithActiveJawMovement resolve issue", ex), false);
                    }
                };
                if (!this.Dispatcher.CheckAccess())
                    this.Dispatcher.BeginInvoke(a, DispatcherPriority.Send);
                else
                    a();
            }
            this.ClearArticulatorResultsWithUnappliedTiltProjectMatrices();
        }

        /// <summary>
        /// Runtime only, so each loaded scene starts with no forced value. NeedSaveSceneForcedYet
        /// exposes this raw value, while NeedSaveScene applies the rules below.
        /// </summary>
        [NonSerialized]
        private bool? _NeedSaveScene;
        public bool? NeedSaveSceneForcedYet
        {
            get { return _NeedSaveScene; }
        }
        public System.Nullable<bool> NeedSaveScene
       {
            // DICOM data selection mode never needs saving. A jaw without parts needs no save
            // unless implant planning mode is on with a known project directory and name.
            // Otherwise, a missing scene file name, a file that no longer exists, or an exception
            // while checking forces true. Only after these checks is the stored flag returned,
            // possibly null.
            get
            {
                if (Config.ApplicationSettings.DicomDataSelectionMode)
                {
                    return false;
                }
                if (this.AllParts.Count == 0)
                {
                    if (!Config.ApplicationSettings.ImplantPlanningMode || ProjectDir == null || ProjectName == null)
                    {
                        return false;
                    }
                }
                try
                {
                    if (String.IsNullOrEmpty(this.LastSceneFileName))
                        return true;
                    if (!File.Exists(this.LastSceneFileName))
                        return true;
                }
                catch (System.Exception)
                {
                    return true;
                }
                return _NeedSaveScene;
            }

            set
            {
                _NeedSaveScene = value;
            }
        }
        [field: NonSerialized]
        public event SelectionChangedEventHandler OnSelectionChanged;
        [field: NonSerialized]
        public event ToothPartChangedEventHandler OnToothPartChanged;
        [field: NonSerialized] // exists to allow marking of parts before they are added to any tooth while at this time they are already added to jaw.m_Teeth
        public event ToothPartChangedEventHandler OnToothPartChangedInAnyThread;
        [field: NonSerialized]
        public event ToothChangedEventHandler OnToothChanged;
        [field: NonSerialized]
        public event ArticulatorChangedEventHandler OnArticulatorResultChanged;
        [field: NonSerialized]
        public event EventHandler OnArticulatorSaveResultsToJawCompleted;
        [field: NonSerialized]
        public event ImplantPlanningDataChangedEventHandler OnImplantPlanningDataChanged;
        [field: NonSerialized]
        public event EventHandler OnAntagonistTypeChanged;
        /// <summary>
        /// The master tooth list. It is also the lock object for tooth list changes, the
        /// removed-tooth storage and ThreadLockJawEnable, so holding its monitor blocks all of
        /// them.
        /// </summary>
        private List<Tooth> m_Teeth = new List<Tooth>();
        /// <summary>
        /// Locked for adds, removes and copies. OnDeserialized recreates it when the loaded scene
        /// has none.
        /// </summary>
        private List<DentalMarkupObject> m_MarkupObjects = new List<DentalMarkupObject>();

        /// <summary>
        /// Returns a snapshot taken under the lock, so callers can iterate while other threads add
        /// or remove teeth. Most queries below enumerate this copy.
        /// </summary>
        public List<Tooth> Teeth
        {
            get
            {
                lock (m_Teeth)
                {
                    return new List<Tooth>(m_Teeth);
                }
            }
        }
        /// <summary>
        /// Orders by the raw tooth number, for example 11, 12, 21, 31.
        /// </summary>
        public List<Tooth> TeethSortedInAscendingOrder
        {
            get
            {
                lock (m_Teeth)
                {
                    return m_Teeth.OrderBy(t => t.ToothNumber).ToList();
                }
            }
        }
        /// <summary>
        /// Orders by the extended key from ToothSorter instead of the raw number, which gives the
        /// order along the arch used elsewhere for stable results.
        /// </summary>
        public List<Tooth> TeethSortedAlongJaw
        {
            get
            {
                lock (m_Teeth)
                {
                    return m_Teeth.OrderBy(t => ToothSorter.TOOTH_NUMBER_TO_EXTENDED(t.ToothNumber)).ToList();
                }
            }
        }

        private System.Nullable<System.DateTime> _ErrorReportingExceptionOccuredLastDateTime;
        private bool? _errorReportingExceptionOccured = false;
        public System.Nullable<bool> ErrorReportingExceptionOccured
        {
            get
            {
                return _errorReportingExceptionOccured;
            }
            // Works as a one-way latch. Setting true records the current UTC time as the last
            // occurrence every time, and as the first occurrence only when the flag was not yet
            // set; true at t1 and again at t2 leave first t1 and last t2. Setting false or null
            // throws once the flag is true and is ignored before that.
            set
            {
                if (value == true)
                {
                    var now = System.DateTime.UtcNow;
                    this._ErrorReportingExceptionOccuredLastDateTime = now;
                    if (!this._errorReportingExceptionOccured.GetValueOrDefault(false))
                    {
                        this._ErrorReportingExceptionOccuredFirstDateTime = now;
                    }
                    _errorReportingExceptionOccured = value;
                } else
                {
                    if (_errorReportingExceptionOccured.GetValueOrDefault(false))
                        throw new ArgumentException("ErrorReportingExceptionOccured cannot be deactivated once its set");
                }
            }
        }
        /// <summary>
        /// Checks the head scan first, then, in implant planning mode, the prosthesis scans of the
        /// static and moving jaw. Reading ImplantPlanningData here may create it lazily and raise
        /// its change event.
        /// </summary>
        public bool HasLoadedDICOMDatasetsWithIssues
        {
            get
            {
                if (DicomHeadScans != null && DicomHeadScans.Count > 0 && DicomHeadScans[0] != null && DicomHeadScans[0].HasAnyDetectedDicomDataIssues)
                    return true;

                if (Config.ApplicationSettings.ImplantPlanningMode
                    && this.ImplantPlanningData != null)
                {
                    if (this.ImplantPlanningData.HasProsthesisDICOMInfoForStaticJaw && this.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw.DicomScan != null
                        && this.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw.DicomScan.HasAnyDetectedDicomDataIssues)
                        return true;
                    if (this.ImplantPlanningData.HasProsthesisDICOMInfoForMovingJaw && this.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw.DicomScan != null
                        && this.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw.DicomScan.HasAnyDetectedDicomDataIssues)
                        return true;

                }
                return false;
            }
        }
        public System.Nullable<System.DateTime> ErrorReportingExceptionOccuredLastDateTime
        {
            get
            {
                return _ErrorReportingExceptionOccuredLastDateTime;
            }
        }
        private System.Nullable<System.DateTime> _ErrorReportingExceptionOccuredFirstDateTime;
        public System.Nullable<System.DateTime> ErrorReportingExceptionOccuredFirstDateTime
        {
            get
            {
                return _ErrorReportingExceptionOccuredFirstDateTime;
            }
        }


        [field: NonSerialized]
        public event Jaw.OnMarkupObjectsChangedEventHandler OnMarkupObjectsChangedEvent;
        public delegate void OnMarkupObjectsChangedEventHandler(object sender, MarkupObjectsChangedEventArgs e);

        /// <summary>
        /// Runs just before formatter serialization, so the written scene carries its own save
        /// time. Tokens added afterwards, including the one added on load, copy this time when they
        /// have none.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            this.LastSceneSaveDateTime = DateTime.Now;
        }

        /// <summary>
        /// True after a project or jaw was loaded but before any scene file has been loaded into
        /// this jaw.
        /// </summary>
        public bool IsProjectOrScanDataLoadedButNoSceneFile
        {
            get
            {
                return (this.IsProjectFileLoaded.GetValueOrDefault(false) || this.WasCreatedWithLoadJawInsteadOfLoadProject.GetValueOrDefault(false))
                    && !this.IsSceneLoaded;
            }
        }
        /// <summary>
        /// Runtime only, so it is false again after every load.
        /// </summary>
        [NonSerialized]
        private bool _DistanceToAntagonistOpenedInCurrentSoftwareExecution = false;
        public bool DistanceToAntagonistOpenedInCurrentSoftwareExecution
        {
            get
            {
                return _DistanceToAntagonistOpenedInCurrentSoftwareExecution;
            }
            set
            {
                _DistanceToAntagonistOpenedInCurrentSoftwareExecution = value;
            }
        }
        public bool DistanceToAntagonistOpenedAutomatically { set; get; }
        public bool ArticulatorAutoRunPossible
        {
            get
            {
                return Config.ApplicationSettings.ArticulatorAutoRun;
            }
        }
        /// <summary>
        /// One result per movement type. It is null until the first result is set and after Clear.
        /// Writers lock the dictionary itself, and ArticulatorResults hands out copies.
        /// </summary>
        private Dictionary<ArticulatorMovementType, ArticulatorResult> m_ArticulatorResults;
        private String m_ArticulatorResults_ArticulatorName;
        public string ArticulatorResults_ArticulatorName
        {
            get
            {
                return this.m_ArticulatorResults_ArticulatorName;
            }
            set
            {
                this.m_ArticulatorResults_ArticulatorName = value;
            }
        }
        /// <summary>
        /// Returns null, not an empty dictionary, when no results were ever stored. Otherwise it
        /// returns a copy made under the lock, whose values are the live result objects.
        /// </summary>
        public Dictionary<ArticulatorMovementType, ArticulatorResult> ArticulatorResults
        {
            get
            {
                if (m_ArticulatorResults == null)
                    return null;
                lock (m_ArticulatorResults)
                {
                    return new Dictionary<ArticulatorMovementType, ArticulatorResult>(m_ArticulatorResults);
                }
            }
        }
        public Dictionary<string, ArticulatorSettingsXML.articulator> ArticulatorSettingsUsedByArticulatorName = null;
        public string ArticulatorNamePreferredForFirstStartOfArticulator = null;

        /// <summary>
        /// Runtime only; it is null after loading.
        /// </summary>
        [NonSerialized]
        private IRemoveIntersectionsBetweenJawScanData_Result _tmpRemoveIntersectionsResults;
        public IRemoveIntersectionsBetweenJawScanData_Result TmpRemoveIntersectionsResults
        {
            get
            {
                return _tmpRemoveIntersectionsResults;
            }
            set
            {
                _tmpRemoveIntersectionsResults = value;
            }
        }
        public bool AutoArticulatorRerunRequired { get; set; }
        private bool? m_ArticulatorUseModelPartsAsScanData = null;
        /// <summary>
        /// The per-scene value, or the application default when unset, applies only if model
        /// builder result parts exist. Example: a stored true with no such parts reads as false,
        /// while the stored value itself stays true.
        /// </summary>
        public bool ArticulatorUseModelPartsAsScanData
        {
            get { return (this.m_ArticulatorUseModelPartsAsScanData ?? Config.ApplicationSettings.ArticulatorUseModelPartsAsScanData) && this.AllPartsOfType(ToothPartTypeCollection.ModelBuilderResults).Count != 0; }
            set { this.m_ArticulatorUseModelPartsAsScanData = value; }
        }
        private bool? m_ArticulatorUseOrthoPlannedToothAsScanData = null;
        /// <summary>
        /// Same override-then-default rule, limited to scenes containing ortho planned teeth.
        /// </summary>
        public bool ArticulatorUseOrthoPlannedToothAsScanData
        {
            get { return (this.m_ArticulatorUseOrthoPlannedToothAsScanData ?? Config.ApplicationSettings.ArticulatorUseOrthoPlannedToothAsScanDataDefault) && this.AllPartsOfType(ToothPartType.OrthoPlannedTooth).Count != 0; }
            set { this.m_ArticulatorUseOrthoPlannedToothAsScanData = value; }
        }
        private bool? m_ArticulatorHelperPlanesCheckboxChecked = null;
        /// <summary>
        /// Requires the planes tool to be allowed at all; then the per-scene value, or the default,
        /// decides.
        /// </summary>
        public bool ArticulatorHelperPlanesCheckboxChecked
        {
            get { return Config.ApplicationSettings.AllowArticulatorPlanesTool && (this.m_ArticulatorHelperPlanesCheckboxChecked ?? Config.ApplicationSettings.ArticulatorHelperPlanesCheckboxChecked); }
            set { this.m_ArticulatorHelperPlanesCheckboxChecked = value; }
        }
        private bool? m_ArticulatorIgnoreSituScans = null;
        /// <summary>
        /// Same override-then-default rule, limited to scenes containing situ scans.
        /// </summary>
        public bool ArticulatorIgnoreSituScans
        {
            get { return (this.m_ArticulatorIgnoreSituScans ?? Config.ApplicationSettings.ArticulatorIgnoreSituScans) && this.AllPartsOfType(ToothPartType.SituScan).Count != 0; }
            set { this.m_ArticulatorIgnoreSituScans = value; }
        }
        private bool? m_ArticulatorIgnoreWaxupScans = null;
        /// <summary>
        /// Same override-then-default rule, limited to scenes containing waxup scans.
        /// </summary>
        public bool ArticulatorIgnoreWaxupScans
        {
            get { return (this.m_ArticulatorIgnoreWaxupScans ?? Config.ApplicationSettings.ArticulatorIgnoreWaxupScans) && this.AllPartsOfType(ToothPartType.WaxupScan).Count != 0; }
            set { this.m_ArticulatorIgnoreWaxupScans = value; }
        }
        /// <summary>
        /// Looks for a result with at least one movement transformation. With a side given, only
        /// results whose dynamic imprint belongs to that jaw count; null accepts any. Jaw movement
        /// data with content counts regardless of the side argument.
        /// </summary>
        public bool HasArticulatorResultsOrJawMovementPath(bool? InUpper_otherwise_lower_jaw_only)
        {
            if(this.m_ArticulatorResults != null)
            {
                foreach (KeyValuePair<ArticulatorMovementType, ArticulatorResult> pair in this.m_ArticulatorResults)
                {
                    if (pair.Value != null
                        && pair.Value.MovementTransformations != null
                        && pair.Value.MovementTransformations.Count > 0
                        )
                    {
                        if (InUpper_otherwise_lower_jaw_only.HasValue && pair.Value.IsDynamicImprintRangeImageOfUpperJaw != InUpper_otherwise_lower_jaw_only.Value)
                            continue;
                        return true;
                    }
                }
            }
            if (this.JawMovementData != null && this.JawMovementData.HasData)
                return true;
            return false;
        }
        public System.Nullable<DateTime> ProjectCreationDate = null;

        /// <summary>
        /// Prefers the project creation date when known, otherwise the last write time of the
        /// project file. A missing file or any error reading file information gives null.
        /// </summary>
        public System.Nullable<DateTime> LastModificationTimeProject
        {
            get
            {
                if (ProjectCreationDate.HasValue)
                    return ProjectCreationDate;

                if (ProjectFile != null && File.Exists(ProjectFile))
                {
                    FileInfo fi = null;
                    try
                    {
                        fi = new FileInfo(ProjectFile);
                    } catch
                    {
                        return null;
                    }
                    DateTime? dt = null;
                    try
                    {
                        dt = (fi != null && fi.Exists) ? fi.LastWriteTime : (DateTime?)null;
                    } catch
                    {
                        return null;
                    }
                    return dt;
                }

                return null;
            }
        }
        /// <summary>
        /// Null clears the slot. Otherwise a previous result that is a different instance is
        /// disposed before being replaced, while assigning the same instance keeps it alive. The
        /// change event is raised after the lock is released and runs later on the dispatcher.
        /// </summary>
        public void SetArticulatorResult(ArticulatorMovementType type, ArticulatorResult r)
        {
            if (r == null)
            {
                this.ClearArticulatorResult(type);
                return;
            }
            if (this.m_ArticulatorResults == null)
                this.m_ArticulatorResults = new Dictionary<ArticulatorMovementType, ArticulatorResult>();
            lock (this.m_ArticulatorResults)
            {
                ArticulatorResult r2;
                if (this.m_ArticulatorResults.TryGetValue(type, out r2))
                {
                    if (r2 != r)
                    {
                        r2.Dispose();
                        this.m_ArticulatorResults.Remove(type);
                    }
                }
                this.m_ArticulatorResults[type] = r;
            }
            this.RaiseOnArticulatorResultChanged(type);
        }
        /// <summary>
        /// Disposes and removes the result if present. The change event is raised whenever the
        /// dictionary exists, even if the type had no entry.
        /// </summary>
        public void ClearArticulatorResult(ArticulatorMovementType t)
        {
            if (this.m_ArticulatorResults != null)
            {
                lock (this.m_ArticulatorResults)
                {
                    if (this.m_ArticulatorResults.ContainsKey(t))
                    {
                        this.m_ArticulatorResults[t].Dispose();
                        this.m_ArticulatorResults.Remove(t);
                    }
                }
                this.RaiseOnArticulatorResultChanged(t);
            }
        }
        /// <summary>
        /// Discards results computed with a tilt matrix that was never applied to the scene.
        /// Iterating a ToList snapshot allows removal inside the loop. Events and session log
        /// entries, one per removed type, are emitted after the lock is released.
        /// </summary>
        public void ClearArticulatorResultsWithUnappliedTiltProjectMatrices()
        {
            if (this.m_ArticulatorResults != null)
            {
                List<ArticulatorMovementType> changedTypes = new List<ArticulatorMovementType>();
                lock (this.m_ArticulatorResults)
                {
                    foreach (KeyValuePair<ArticulatorMovementType, ArticulatorResult> pair in this.m_ArticulatorResults.ToList())
                    {
                        if (pair.Value.ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix.HasValue)
                        {
                            pair.Value.Dispose();
                            this.m_ArticulatorResults.Remove(pair.Key);
                            changedTypes.Add(pair.Key);
                        }
                    }
                }
                foreach (ArticulatorMovementType amt in changedTypes)
                {
                    this.RaiseOnArticulatorResultChanged(amt);
                    ErrorReporting.AddSessionEvent("ClearArticulatorResultsWithUnappliedTiltProjectMatrices(Type=" + amt.ToString() + ")");
                }
            }
        }
        /// <summary>
        /// Disposes every result while enumerating the keys without removing anything, which keeps
        /// the enumeration valid, then empties the dictionary with one Clear. The events for each
        /// former type follow outside the lock.
        /// </summary>
        public void ClearArticulatorResults()
        {
            if (this.m_ArticulatorResults != null)
            {
                List<ArticulatorMovementType> changedTypes = new List<ArticulatorMovementType>();
                lock (this.m_ArticulatorResults)
                {
                    foreach (ArticulatorMovementType type in this.m_ArticulatorResults.Keys)
                    {
                        if (this.m_ArticulatorResults.ContainsKey(type))
                        {
                            this.m_ArticulatorResults[type].Dispose();
                            changedTypes.Add(type);
                        }
                    }
                    this.m_ArticulatorResults.Clear();
                }
                foreach (ArticulatorMovementType amt in changedTypes)
                {
                    this.RaiseOnArticulatorResultChanged(amt);
                }
            }
        }

        private string m_Notes;
        public string Notes
        {
            get
            {
                return m_Notes;
            }
            set
            {
                m_Notes = value;
            }
        }
        public bool SimultaneousUpperLowerModeling
        {
            get
            {
                return UpperModeling && LowerModeling;
            }
        }
        /// <summary>
        /// Ortho, preoperative treatment planning and SyriBex modes always count as needing both
        /// jaws. Otherwise a jaw counts when it is modeled or holds a segmented tooth, ortho
        /// planned tooth, reconstruction or model builder part, and both jaws must count.
        /// </summary>
        public bool SimultaneousUpperLowerModelingOrOtherCasesWhereUpperAndLowerAreBothImportantForInteraction
        {
            get
            {
                if (Config.ApplicationSettings.OrthoMode || Config.ApplicationSettings.PreoperativeRestorativeTreatmentPlanningMode || Config.ApplicationSettings.SyriBexMode)
                    return true;
                ToothPartTypeCollection colImportantForRegularInteractionOrSeparateShowHide = ToothPartTypeCollection.SegmentedToothPartTypesIncludingOrthoPlannedTooth.Join(ToothPartTypeCollection.Reconstructions.Join(ToothPartTypeCollection.ModelBuilderResults));
                bool upper = UpperModeling || UpperTeeth.Any(t => t.GetPartByType(colImportantForRegularInteractionOrSeparateShowHide) != null);
                bool lower = LowerModeling || LowerTeeth.Any(t => t.GetPartByType(colImportantForRegularInteractionOrSeparateShowHide) != null);
                return upper && lower;
            }
        }
        /// <summary>
        /// True in ortho or model creator mode, or when model building is required. UpperModeling
        /// and LowerModeling then report modeling for any non-empty jaw.
        /// </summary>
        public bool EvenForAntagonistOrHealthyToothWeDoModeling
        {
            get
            {
                if (Config.ApplicationSettings.OrthoMode || Config.ApplicationSettings.ModelCreatorMode || ModelBuildingRequired.GetValueOrDefault(false))
                    return true;
                return false;
            }
        }
        /// <summary>
        /// No upper teeth means false, even in modeling modes. Otherwise modeling modes force true.
        /// Failing that, one upper tooth with an ortho segmented or ortho planned part is enough,
        /// as is a reconstruction type that is neither None nor in the
        /// missing-or-without-reconstruction collection.
        /// </summary>
        public bool UpperModeling
        {
            get
            {
                if (UpperTeeth.Count == 0)
                    return false;
                if (EvenForAntagonistOrHealthyToothWeDoModeling)
                    return true;
                foreach (Tooth tooth in UpperTeeth)
                {
                    if (tooth[ToothPartType.OrthoSegmentedTooth] != null || tooth[ToothPartType.OrthoPlannedTooth] != null)
                        return true;
                    if (!ReconstructionTypeCollection.TeethMissingOrWithoutReconstruction.Contains(tooth.ReconstructionType) && tooth.ReconstructionType != ReconstructionType.None)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Mirror of UpperModeling for the lower jaw.
        /// </summary>
        public bool LowerModeling
        {
            get
            {
                if (LowerTeeth.Count == 0)
                    return false;
                if (EvenForAntagonistOrHealthyToothWeDoModeling)
                    return true;
                foreach (Tooth tooth in LowerTeeth)
                {
                    if (tooth[ToothPartType.OrthoSegmentedTooth] != null || tooth[ToothPartType.OrthoPlannedTooth] != null)
                        return true;
                    if (!ReconstructionTypeCollection.TeethMissingOrWithoutReconstruction.Contains(tooth.ReconstructionType) && tooth.ReconstructionType != ReconstructionType.None)
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Joins project directory and project name with '.scanInfo'; a project file A with any
        /// extension in directory D gives D\A.scanInfo. Without a project file both parts are null,
        /// and only '\.scanInfo' remains.
        /// </summary>
        public string ScanInfoFile
        {
            get
            {
                return ProjectDir + "\\" + ProjectName + ".scanInfo";
            }
        }
        private string m_ProjectFile;
        public string ProjectFile
        {
            get
            {
                return m_ProjectFile;
            }
            // Stores the absolute path, then records whether the project directory holds jaw
            // motion files, optionally also files matching the configured extra pattern.
            // Path.GetFullPath throws for null or empty input before the try block. Directory
            // errors inside the try block are swallowed and leave the previous flag unchanged.
            set
            {
                m_ProjectFile = Path.GetFullPath(value);
                try
                {
                    List<string> jawMotionFiles = Directory.GetFiles(ProjectDir, "*.jawMotion").ToList();
                    if (Config.ApplicationSettings.AutoLoadJawMotionFilesDetectAlsoPlanmecaFiles)
                        jawMotionFiles.AddRange(Directory.GetFiles(ProjectDir, Config.ApplicationSettings.PlanmecaFileExtensionFilter));
                    _ProjectDirContainedJawMotionFilesOnLoad = jawMotionFiles.Count() > 0;
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Not serialized. It is recomputed whenever ProjectFile is assigned and stays false after
        /// loading until then.
        /// </summary>
        [NonSerialized]
        private bool _ProjectDirContainedJawMotionFilesOnLoad;
        public bool ProjectDirContainedJawMotionFilesOnLoad
        {
            get
            {
                return _ProjectDirContainedJawMotionFilesOnLoad;
            }
        }
        private string m_ProjectFileOriginallyLoaded;
        public string ProjectFileOriginallyLoaded
        {
            get
            {
                return m_ProjectFileOriginallyLoaded;
            }
            set
            {
                m_ProjectFileOriginallyLoaded = value;
            }
        }
        public string ProjectImportedFromDevice;
        /// <summary>
        /// Tri-state. False for scenes created by loading a jaw. True when a reader version
        /// descriptor exists. Null when the originally loaded file was never set, false when it is
        /// blank, and true otherwise.
        /// </summary>
        public System.Nullable<bool> IsProjectFileLoaded
        {
            get
            {
                if (WasCreatedWithLoadJawInsteadOfLoadProject.GetValueOrDefault(false))
                    return false;
                if (this.PritaTrajectReaderVersionDescriptor.HasValue)
                    return true;
                if (m_ProjectFileOriginallyLoaded == null)
                    return null;
                if (string.IsNullOrWhiteSpace(m_ProjectFileOriginallyLoaded))
                    return false;
                return true;
            }
        }
        /// <summary>
        /// Derived from the full project file path. Both this and ProjectName are null when no
        /// project file is set.
        /// </summary>
        public string ProjectDir
        {
            get
            {
                if (m_ProjectFile == null)
                    return null;
                return Path.GetDirectoryName(m_ProjectFile);
            }
        }
        public string ProjectName
        {
            get
            {
                if (m_ProjectFile == null)
                    return null;
                return Path.GetFileNameWithoutExtension(m_ProjectFile);
            }
        }
        /// <summary>
        /// Makes the project directory the process-wide current directory and returns true. A
        /// missing or empty directory raises DirectoryNotFoundException, which, like any other
        /// failure, ends in an error message box and false. Changing the current directory affects
        /// relative paths everywhere in the process.
        /// </summary>
        public bool ProjectDirSetCurrentDirectoryToCheckWriteAccess(bool showErrorMessageBox)
        {
            string dir = ProjectDir;
            try
            {
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                    throw new DirectoryNotFoundException();
                Directory.SetCurrentDirectory(dir);
                return true;
            }
            catch (Exception ex)
            {
                SolverenMessageBox.Show(Environment.NewLine + "Error:" + ex.Message + Environment.NewLine + dir + Environment.NewLine + Environment.NewLine + ConfigBase.Translation["ProjectDirSetCurrentDirectoryToCheckWriteAccessError"], ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        public bool HasArticulatorDataAlignmentAssumed
        {
            get
            {
                return IsArticulatorDataAlignmentAssumed(this.ModelBuilderSettings);
            }
        }
        /// <summary>
        /// True in the first matching case: stored articulator results, an articulator antagonist
        /// type, registered jaws when the wizard is forced to show the articulator for them, or a
        /// model type naming an articulator alignment type.
        /// </summary>
        public bool IsArticulatorDataAlignmentAssumed(ModelBuilderSettings modelBuilderSettings)
        {
            if (m_ArticulatorResults != null && m_ArticulatorResults.Count > 0)
                return true;
            AntagonistType antagonistType = this.AntagonistType;
            if (AntagonistTypeExtensionMethods.IsArticulatorType(antagonistType))
                return true;
            if (antagonistType == EvreNor.AntagonistType.RegisteredJaws && Config.ApplicationSettings.ForceArticulatorInWizardForRegisteredJaws)
                return true;
            if (modelBuilderSettings != null && modelBuilderSettings.ModelType != null && !string.IsNullOrEmpty(modelBuilderSettings.ModelType.ArticulatorAlignmentType))
                return true;
            return false;
        }
        /// <summary>
        /// Sums the normalized occlusal axes of the non-antagonist teeth per jaw, skipping NaN
        /// axes, and looks only at the z components. A lower sum pointing up with an upper sum
        /// pointing down gives true, the reverse gives false, and anything else gives null.
        /// Example: lower z 1 and upper z -1 give true; both positive give null. Both sums zero, as
        /// with no teeth, also give null.
        /// </summary>
        public System.Nullable<bool> HasArticulatorOrientation
        {
            get
            {
                Vec3 lowerSum = new Vec3(0.0, 0.0, 0.0);
                foreach (Tooth t in LowerTeeth)
                {
                    if (t.ReconstructionType != ReconstructionType.Antagonist && !t.AxisOcclusal.isNaN)
                        lowerSum += t.AxisOcclusal.GetNormalized();
                }
                Vec3 upperSum = new Vec3(0.0, 0.0, 0.0);
                foreach (Tooth t in UpperTeeth)
                {
                    if (t.ReconstructionType != ReconstructionType.Antagonist && !t.AxisOcclusal.isNaN)
                        upperSum += t.AxisOcclusal.GetNormalized();
                }
                if (lowerSum.z == 0.0 && upperSum.z == 0.0)
                    return null;
                if (lowerSum.z >= 0.0 && upperSum.z <= 0.0)
                    return true;
                if (upperSum.z >= 0.0 && lowerSum.z <= 0.0)
                    return false;
                return null;
            }
        }

        /// <summary>
        /// Always posted with BeginInvoke at Input priority, even from the dispatcher thread.
        /// Handlers therefore run after the current work and see the dictionary as it is at that
        /// later time.
        /// </summary>
        public void RaiseOnArticulatorResultChanged(ArticulatorMovementType type)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Threading.SendOrPostCallback(delegate (object _)
            {
                if (this.OnArticulatorResultChanged != null)
                    this.OnArticulatorResultChanged(this, new ArticulatorEventArgs(type));
            }), null);
        }
        /// <summary>
        /// Posted asynchronously in the same way as RaiseOnArticulatorResultChanged.
        /// </summary>
        public void RaiseOnArticulatorSaveResultsToJawCompleted()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Threading.SendOrPostCallback(delegate (object _)
            {
                if (this.OnArticulatorSaveResultsToJawCompleted != null)
                    this.OnArticulatorSaveResultsToJawCompleted(this, new EventArgs());
            }), null);
        }
        /// <summary>
        /// Raised synchronously when the jaw's dispatcher is the calling thread's dispatcher, and
        /// posted otherwise. Because the Dispatcher getter falls back to the current thread's
        /// dispatcher, a jaw without a stored dispatcher always raises synchronously.
        /// </summary>
        public void RaiseOnImplantPlanningDataChanged(ImplantPlanningData oldData, ImplantPlanningData newData)
        {
            if (this.Dispatcher == Dispatcher.CurrentDispatcher)
            {
                if (this.OnImplantPlanningDataChanged != null)
                    this.OnImplantPlanningDataChanged(this, new ImplantPlanningDataEventArgs(oldData, newData));
            }
            else
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Threading.SendOrPostCallback(delegate (object _)
                {
                    if (this.OnImplantPlanningDataChanged != null)
                        this.OnImplantPlanningDataChanged(this, new ImplantPlanningDataEventArgs(oldData, newData));
                }), null);
            }
        }
        /// <summary>
        /// Same synchronous-or-posted rule as RaiseOnImplantPlanningDataChanged. The list of
        /// affected teeth holds just the given tooth, or is null when no tooth is passed.
        /// </summary>
        public void RaiseOnToothChanged(Tooth t, bool? WasAdded, ToothChangedReason Reasons = ToothChangedReason.Unspecified)
        {
            List<Tooth> teeth = ((t != null) ? new List<Tooth>() { t } : null);
            if (this.Dispatcher == Dispatcher.CurrentDispatcher)
            {
                if (this.OnToothChanged != null)
                    this.OnToothChanged(t, new ChangedEventArgs(WasAdded, null, Reasons, teeth));
            } else
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Threading.SendOrPostCallback(delegate (object _)
                {
                    if (this.OnToothChanged != null)
                        this.OnToothChanged(t, new ChangedEventArgs(WasAdded, null, Reasons, teeth));
                }), null);
            }
        }
        /// <summary>
        /// Posted asynchronously in the same way as RaiseOnArticulatorResultChanged.
        /// </summary>
        public void RaiseOnAntagonistTypeChanged()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new System.Threading.SendOrPostCallback(delegate (object _)
            {
                if (this.OnAntagonistTypeChanged != null)
                    this.OnAntagonistTypeChanged(this, new EventArgs());
            }), null);
        }
        /// <summary>
        /// Sends one tooth-changed notification per tooth with a null add state, so listeners
        /// rebuild for every tooth.
        /// </summary>
        public void RaiseRebuildAllGroupTreesAndUIsSoon()
        {
            foreach (Tooth t in this.Teeth)
            {
                this.RaiseOnToothChanged(t, null, ToothChangedReason.RebuildAllGroupTreesAndUIsSoon);
            }
        }

        public class DebugHelper_PartsRemovedLately : List<KeyValuePair<WeakReference, KeyValuePair<String, int>>>
        {
            // bit0 alive, bit1 resurrect
        }
        /// <summary>
        /// Forces a garbage collection first, so weak references to collected parts report dead.
        /// Each still-reachable part appears once with a status where bit 0 marks it alive and bit
        /// 1 marks a reference that tracks resurrection. Entries whose target is gone are left out
        /// even if bit 1 is set.
        /// </summary>
        public DebugHelper_PartsRemovedLately m_DebugHelper_PartsRemovedLately
        {
            get
            {
                DentalBaseDotNet.Viewer.GarbageCollector();
                var _PartsRemovedLately = new DebugHelper_PartsRemovedLately();
                List<ToothPart> seenObjs = new List<ToothPart>();
                foreach (Tooth tooth in this.Teeth)
                {
                    if (tooth.m_DebugHelper_PartsRemovedLately != null)
                    {
                        foreach (WeakReference wr in tooth.m_DebugHelper_PartsRemovedLately)
                        {
                            int status = 0;
                            if (wr.IsAlive)
                                status |= 1;
                            if (wr.TrackResurrection)
                                status |= 2;
                            if (status != 0)
                            {
                                if (wr.Target != null)
                                {
                                    ToothPart tp = wr.Target as ToothPart;
                                    if (tp != null && !seenObjs.Contains(tp))
                                    {
                                        seenObjs.Add(tp);
                                        _PartsRemovedLately.Add(new KeyValuePair<WeakReference, KeyValuePair<String, int>>(wr, new KeyValuePair<string, int>(tp.ToString(), status)));
                                    }
                                }
                            }
                        }
                    }
                }
                return _PartsRemovedLately;
            }
        }
        /// <summary>
        /// Detaches the part from every tooth it belongs to without disposing it. A part without a
        /// tooth list is left alone.
        /// </summary>
        public void RemovePart(ToothPart part)
        {
            if (part == null)
                return;
            List<Tooth> teeth = part.Teeth;
            if (teeth == null)
                return;
            foreach (Tooth tooth in teeth)
                tooth.RemovePart(part);
        }
        /// <summary>
        /// Iterates a copy, so the caller's list may change while parts are detached.
        /// </summary>
        public void RemoveParts(List<ToothPart> parts)
        {
            if (parts == null || parts.Count == 0)
                return;
            foreach (ToothPart part in new List<ToothPart>(parts))
                this.RemovePart(part);
        }
        public void RemovePart(ToothPartType type)
        {
            this.RemoveParts(new ToothPartTypeCollection(type));
        }
        /// <summary>
        /// Lets each tooth drop its parts of the given types; a null or empty collection does
        /// nothing.
        /// </summary>
        public void RemoveParts(ToothPartTypeCollection partTypes)
        {
            if (partTypes == null || partTypes.Count == 0)
                return;
            List<Tooth> teeth = this.Teeth;
            if (teeth == null)
                return;
            foreach (Tooth tooth in teeth)
                tooth.RemoveParts(partTypes);
        }
        /// <summary>
        /// Returns false for a tooth not in this jaw. Otherwise all its parts are removed first,
        /// the tooth leaves the list under the lock, the handlers added by RegisterEventsForTooth
        /// are detached, and a PartRemoved change is raised. Detaching works with new delegate
        /// instances because delegates compare equal by target and method.
        /// </summary>
        public bool RemoveTooth(Tooth t)
        {
            if (!this.Teeth.Contains(t))
                return false;
            t.RemoveAllParts();
            lock (m_Teeth)
                m_Teeth.Remove(t);
            t.OnSelectionChanged -= new SelectionChangedEventHandler(ToothSelectionChanged);
            t.OnChanged -= new ToothPartChangedEventHandler(ToothPartChanged);
            t.OnChangedInAnyThread -= new ToothPartChangedEventHandler(ToothOnChangedInAnyThread);
            t.OnToothNumberChanged -= new ToothNumberChangedEventHandler(ToothNumberChanged);
            this.RaiseOnToothChanged(t, false, ToothChangedReason.PartRemoved);
            return true;
        }
        /// <summary>
        /// Teeth set aside for reuse, keyed by tooth number, so there is at most one tooth per
        /// number. The tooth list lock also guards this dictionary.
        /// </summary>
        private Dictionary<int, Tooth> m_RemovedToothStorageForLaterRepurposing;
        public Dictionary<int, Tooth> RemovedToothStorageForLaterRepurposing // used e.g. by Tooth.PasteXtoY
        {
            get
            {
                lock (this.m_Teeth)
                {
                    if (this.m_RemovedToothStorageForLaterRepurposing == null)
                        return new Dictionary<int, Tooth>();
                    return new Dictionary<int, Tooth>(this.m_RemovedToothStorageForLaterRepurposing);
                }
            }
        }
        /// <summary>
        /// Asserts that the tooth belongs to this jaw or to none and has no parts. An occupied
        /// number keeps its tooth unless overwriteExisting is true, in which case the new tooth
        /// replaces it. Returns false for null or for a rejected duplicate.
        /// </summary>
        public bool RemovedToothStorageAdd(Tooth t, bool overwriteExisting)
        {
            lock (this.m_Teeth)
            {
                if (t == null)
                    return false;
                Trace.Assert(t.Jaw == null || t.Jaw == this);
                Trace.Assert(t.Parts.Count == 0);
                if (this.m_RemovedToothStorageForLaterRepurposing == null)
                    this.m_RemovedToothStorageForLaterRepurposing = new Dictionary<int, Tooth>();
                if (this.m_RemovedToothStorageForLaterRepurposing.ContainsKey(t.ToothNumber) && !overwriteExisting)
                    return false;
                this.m_RemovedToothStorageForLaterRepurposing[t.ToothNumber] = t;
            }
            return true;
        }
        public bool RemovedToothStorageDelete(int toothNumber)
        {
            lock (this.m_Teeth)
            {
                if (this.m_RemovedToothStorageForLaterRepurposing == null)
                    return false;
                return this.m_RemovedToothStorageForLaterRepurposing.Remove(toothNumber);
            }
        }
        /// <summary>
        /// Returns null when the number is not stored. With removeFromStorage the tooth is taken
        /// out, so it can be reused only once.
        /// </summary>
        public Tooth RemovedToothStorageGet(int toothNumber, bool removeFromStorage)
        {
            lock (this.m_Teeth)
            {
                if (this.m_RemovedToothStorageForLaterRepurposing == null || !this.m_RemovedToothStorageForLaterRepurposing.ContainsKey(toothNumber))
                    return null;
                Tooth tooth = this.m_RemovedToothStorageForLaterRepurposing[toothNumber];
                if (removeFromStorage)
                    this.m_RemovedToothStorageForLaterRepurposing.Remove(toothNumber);
                return tooth;
            }
        }
        /// <summary>
        /// Only teeth whose IsUpper is true. Teeth of unknown side appear in neither UpperTeeth nor
        /// LowerTeeth.
        /// </summary>
        public List<Tooth> UpperTeeth
        {
            get
            {
                List<Tooth> upper = new List<Tooth>();
                foreach (Tooth tooth in this.Teeth)
                    if (tooth.IsUpper == true)
                        upper.Add(tooth);
                return upper;
            }
        }
        public List<Tooth> LowerTeeth
        {
            get
            {
                List<Tooth> lower = new List<Tooth>();
                foreach (Tooth tooth in this.Teeth)
                    if (tooth.IsLower == true)
                        lower.Add(tooth);
                return lower;
            }
        }
        public List<Tooth> UpperTeethWithReconstructions
        {
            get
            {
                return UpperTeethWithReconstructionTypes(ReconstructionTypeCollection.TeethWithReconstructions);
            }
        }
        public List<Tooth> LowerTeethWithReconstructions
        {
            get
            {
                return LowerTeethWithReconstructionTypes(ReconstructionTypeCollection.TeethWithReconstructions);
            }
        }
        /// <summary>
        /// A null collection means no filter and returns all upper teeth, while an empty collection
        /// returns no teeth through AllTeethOfTypes. The lower variant below follows the same rule.
        /// </summary>
        public List<Tooth> UpperTeethWithReconstructionTypes(ReconstructionTypeCollection col)
        {
            if (col == null)
                return UpperTeeth;
            return AllTeethOfTypes(col, true);
        }
        public List<Tooth> LowerTeethWithReconstructionTypes(ReconstructionTypeCollection col)
        {
            if (col == null)
                return LowerTeeth;
            return AllTeethOfTypes(col, false);
        }
        /// <summary>
        /// Null returns every tooth; true and false pick the upper or lower teeth.
        /// </summary>
        public List<Tooth> TeethOfSameJaw(bool? onlyUpperIfTrue_otherwise_only_lower)
        {
            if (onlyUpperIfTrue_otherwise_only_lower == null)
                return this.Teeth;
            return ((bool)onlyUpperIfTrue_otherwise_only_lower) ? UpperTeeth : LowerTeeth;
        }
        /// <summary>
        /// Uses the tooth's IsUpper, so a tooth of unknown side yields all teeth.
        /// </summary>
        public List<Tooth> TeethOfSameJaw(Tooth t)
        {
            if (t == null)
                return new List<Tooth>();
            return TeethOfSameJaw(t.IsUpper);
        }
        /// <summary>
        /// Passing IsLower selects the opposite side: an upper tooth has IsLower false and gets the
        /// lower teeth. A tooth of unknown side again yields all teeth.
        /// </summary>
        public List<Tooth> TeethOfOtherJaw(Tooth t)
        {
            if (t == null)
                return new List<Tooth>();
            return TeethOfSameJaw(t.IsLower);
        }
        public List<Tooth> SelectedTeeth
        {
            get
            {
                List<Tooth> sel = new List<Tooth>();
                foreach (Tooth tooth in Teeth)
                    if (tooth.Selected)
                        sel.Add(tooth);
                return sel;
            }
        }
        /// <summary>
        /// Falls back to every tooth when nothing is selected, so callers always get the teeth an
        /// action should apply to.
        /// </summary>
        public List<Tooth> SelectedOrAllTeeth
        {
            get
            {
                var selected = this.SelectedTeeth;
                if (selected.Count == 0)
                    return this.Teeth;
                return selected;
            }
        }

        /// <summary>
        /// Runtime-only record of a part selected as a whole. It is valid only while the selection
        /// matches that part exactly, which the getter checks.
        /// </summary>
        [NonSerialized]
        private ObjectPartInfo _SelectedTeethPartInfoIfUnique = null;
        public ObjectPartInfo SelectedTeethPartInfoIfUnique
        {
            // Returns the stored info only if its object is a live ToothPart on a tooth of this
            // jaw, some teeth are selected, and the selected teeth equal the part's teeth in this
            // jaw. Example: a part on teeth 11, 12 and 13 with only 11 and 12 selected gives null.
            get {
                if (this._SelectedTeethPartInfoIfUnique == null)
                    return null;
                var tp = this._SelectedTeethPartInfoIfUnique.ViewerObject as ToothPart;
                if (tp == null || tp.Tooth == null || tp.IsDisposedViewerObject)
                    return null;
                if (!this.Teeth.Contains(tp.Tooth))
                    return null;
                var selectedTeeth = this.SelectedTeeth;
                if (selectedTeeth.Count == 0)
                    return null;
                if (!ToothList.AreEqual(selectedTeeth, tp.Teeth.Where(t => this.Teeth.Contains(t)).ToList()))
                    return null;
                return this._SelectedTeethPartInfoIfUnique;
            }
        }

        /// <summary>
        /// Repairs both selection records after the tooth selection changed. An invalid last-part
        /// record is replaced by the first selected tooth's own part info, without validating it.
        /// An invalid unique record is replaced by the last-part record if that qualifies as
        /// unique, and cleared otherwise. One event is raised if either record changed.
        /// </summary>
        private void UpdateValidityOfSelectedTeethPartInfoLast()
        {
            bool changed = false;
            // from last to if unique
            if (this._SelectedTeethPartInfoLast != null && SelectedTeethPartInfoLast == null)
            {
                this._SelectedTeethPartInfoLast = null;
                foreach (Tooth t in this.SelectedTeeth)
                {
                    if (t.SelectedToothPartInfo != null)
                    {
                        this._SelectedTeethPartInfoLast = t.SelectedToothPartInfo;
                        break;
                    }
                }
                changed = true;
            }
            if (this._SelectedTeethPartInfoIfUnique != null && SelectedTeethPartInfoIfUnique == null)
            {
                changed = true;
                if (this._SelectedTeethPartInfoLast != null)
                {
                    this._SelectedTeethPartInfoIfUnique = this._SelectedTeethPartInfoLast;
                    if (this._SelectedTeethPartInfoIfUnique != null && SelectedTeethPartInfoIfUnique == null)
                        this._SelectedTeethPartInfoIfUnique = null;

                }
                else
                {
                    this._SelectedTeethPartInfoIfUnique = null;
                }
            }
            if (changed)
            {
                if (this.OnSelectedTeethPartDirectlyChangedEvent != null)
                {
                    this.OnSelectedTeethPartDirectlyChangedEvent(this, null);
                }
            }
        }
        [field: NonSerialized]
        public event EventHandler OnSelectedTeethPartDirectlyChangedEvent;
        [NonSerialized]
        private ObjectPartInfo _SelectedTeethPartInfoLast = null;
        /// <summary>
        /// A weaker rule than the unique one: all of the part's teeth must be selected, but other
        /// teeth may be selected too. Example: a part on 11 and 12 with 11, 12 and 13 selected
        /// stays valid here but not as unique.
        /// </summary>
        public ObjectPartInfo SelectedTeethPartInfoLast
        {
            get
            {
                if (this._SelectedTeethPartInfoLast == null)
                    return null;
                var tp = this._SelectedTeethPartInfoLast.ViewerObject as ToothPart;
                if (tp == null || tp.Tooth == null || tp.IsDisposedViewerObject)
                    return null;
                if (!this.Teeth.Contains(tp.Tooth))
                    return null;
                var sel = this.SelectedTeeth;
                if (sel.Count == 0)
                    return null;
                if (!tp.Teeth.All(t => sel.Contains(t)))
                    return null;
                return this._SelectedTeethPartInfoLast;
            }
            // Assigns both records at once. Each is cleared if the value does not wrap a
            // ToothPart. Among the part's teeth, selected ones store the value as their own part
            // info and unselected ones have theirs cleared. The event fires once if the effective
            // part of either record changed; for the unique record this is judged through its
            // validity rule.
            set
            {
                bool changed = false;
                {
                    ToothPart oldIfUnique = (this.SelectedTeethPartInfoIfUnique != null ? this.SelectedTeethPartInfoIfUnique.ViewerObject as ToothPart : null);
                    this._SelectedTeethPartInfoIfUnique = value;
                    ToothPart tpIfUnique = (this.SelectedTeethPartInfoIfUnique != null ? this.SelectedTeethPartInfoIfUnique.ViewerObject as ToothPart : null);
                    if (tpIfUnique == null)
                        this._SelectedTeethPartInfoIfUnique = null;
                    if (oldIfUnique != tpIfUnique)
                        changed = true;
                }
                {
                    ToothPart oldLast = (this._SelectedTeethPartInfoLast != null ? this._SelectedTeethPartInfoLast.ViewerObject as ToothPart : null);
                    this._SelectedTeethPartInfoLast = value;
                    ToothPart tpLast = (this._SelectedTeethPartInfoLast != null ? this._SelectedTeethPartInfoLast.ViewerObject as ToothPart : null);
                    if (tpLast == null)
                        this._SelectedTeethPartInfoLast = null;
                    else
                    {
                        foreach (Tooth t in tpLast.Teeth)
                        {
                            if (t.Selected)
                            {
                                t.SelectedToothPartInfo = value;
                            }
                            else
                                t.SelectedToothPartInfo = null;
                        }
                    }
                    if (oldLast != tpLast)
                        changed = true;
                }
                if (changed)
                {
                    if (this.OnSelectedTeethPartDirectlyChangedEvent != null)
                    {
                        this.OnSelectedTeethPartDirectlyChangedEvent(this, null);
                    }
                }
            }
        }

        /// <summary>
        /// With a side given, only that jaw is affected, and a tooth whose IsUpper is not true
        /// counts as lower. The selection records are revalidated afterwards.
        /// </summary>
        public void UnselectAllTeeth(bool? upper_or_otherwise_lower_only = null)
        {
            foreach (Tooth tooth in Teeth)
            {
                if (upper_or_otherwise_lower_only != null && (tooth.IsUpper == true) != (bool)upper_or_otherwise_lower_only)
                    continue;
                tooth.Selected = false;
            }
            this.UpdateValidityOfSelectedTeethPartInfoLast();
        }
        /// <summary>
        /// Same side filter and revalidation as UnselectAllTeeth.
        /// </summary>
        public void SelectAllTeeth(bool? upper_or_otherwise_lower_only = null)
        {
            foreach (Tooth tooth in Teeth)
            {
                if (upper_or_otherwise_lower_only != null && (tooth.IsUpper == true) != (bool)upper_or_otherwise_lower_only)
                    continue;
                tooth.Selected = true;
            }
            this.UpdateValidityOfSelectedTeethPartInfoLast();
        }
        /// <summary>
        /// Returns a holder that disables tooth selection until it is disposed. Holders nest, and
        /// selection stays disabled while any holder is undisposed.
        /// </summary>
        public IDisposable ToothSelectionDisabledLock() { return new ToothSelectionDisabledLockHolder(this); }
        /// <summary>
        /// Runtime-only count of open holders. OnDeserialized recreates it, because formatter
        /// deserialization does not run field initializers.
        /// </summary>
        [NonSerialized]
        private InterlockedInteger m_ToothSelectionDisabledLockCount = new InterlockedInteger(0);
        public bool ToothSelectionDisabled { get { return this.m_ToothSelectionDisabledLockCount > 0; } }
        [field: NonSerialized]
        public event EventHandler OnDisableToothSelectionChanged;
        /// <summary>
        /// Raises OnDisableToothSelectionChanged only on the transitions from 0 to 1 and from 1 to
        /// 0. It runs synchronously when on the dispatcher thread and is otherwise queued at Send
        /// priority. The jaw is held weakly, so an undisposed holder does not keep it alive.
        /// </summary>
        private class ToothSelectionDisabledLockHolder : IDisposable
        {
            WeakReferenceT<Jaw> jawRef;
            protected internal ToothSelectionDisabledLockHolder(Jaw jaw)
            {
                if (jaw != null)
                {
                    this.jawRef = new WeakReferenceT<Jaw>(jaw);
                    InterlockedInteger newValueOfLockcount = ++jaw.m_ToothSelectionDisabledLockCount;
                    if (newValueOfLockcount == 1 && jaw.OnDisableToothSelectionChanged != null)
                    {
                        if (jaw.Dispatcher == null || jaw.Dispatcher.CheckAccess())
                            jaw.OnDisableToothSelectionChanged(jaw, null);
                        else
                            jaw.Dispatcher.BeginInvoke(new Action(delegate
                            {
                                if (jaw != null && jaw.OnDisableToothSelectionChanged != null)
                                    jaw.OnDisableToothSelectionChanged(jaw, null);
                            }), System.Windows.Threading.DispatcherPriority.Send);
                    }
                }
            }
            /// <summary>
            /// Clearing jawRef first makes a second Dispose do nothing, so each holder decrements
            /// at most once. The count is clamped at zero.
            /// </summary>
            public void Dispose()
            {
                var wr = this.jawRef;
                this.jawRef = null;
                if (wr != null)
                {
                    Jaw jaw = (Jaw)wr;
                    if (jaw != null)
                    {
                        var oldLockcount = jaw.m_ToothSelectionDisabledLockCount--;
                    if (oldLockcount == 1 && jaw.OnDisableToothSelectionChanged != null)
                    {
                        if (jaw.Dispatcher == null || jaw.Dispatcher.CheckAccess())
                            jaw.OnDisableToothSelectionChanged(jaw, null);
                        else
                            jaw.Dispatcher.BeginInvoke(new Action(delegate
                            {
                                if (jaw != null && jaw.OnDisableToothSelectionChanged != null)
                                jaw.OnDisableToothSelectionChanged(jaw, null);
                            }), System.Windows.Threading.DispatcherPriority.Send);
                    }
                        if (jaw.m_ToothSelectionDisabledLockCount < 0)
                            jaw.m_ToothSelectionDisabledLockCount = 0;
                    }
                }
            }
        }

        public List<Tooth> AntagonistsOf(Tooth t) { return AntagonistsOf(t.ToothNumber); }
        /// <summary>
        /// For a valid number, an upper tooth's antagonists are all lower teeth, and any other
        /// valid number gets the upper teeth. For an invalid number, the result is the teeth
        /// without a valid number that hold an antagonist part.
        /// </summary>
        private List<Tooth> AntagonistsOf(int toothNumber)
        {
            if (!Tooth.ValidToothNumber(toothNumber))
            {
                List<Tooth> h = new List<Tooth>();
                foreach (Tooth tooth in Teeth)
                    if (!tooth.HasValidToothNumber && tooth[ToothPartType.Antagonist] != null)
                        h.Add(tooth);
                return h;
            }
            return Tooth.IsUpperNumber(toothNumber).GetValueOrDefault(false) ? LowerTeeth : UpperTeeth;
        }
        /// <summary>
        /// An antagonist part alone is enough. Otherwise, if requested, jaw scan data on both an
        /// upper and a lower part also counts; parts of unknown side count for neither side.
        /// </summary>
        public bool HasAntagonistScan(bool alsoCheckForScandataOfJaw)
        {
            if (this.AllPartsOfTypes(new ToothPartTypeCollection(ToothPartType.Antagonist)).Any())
                return true;
            if (alsoCheckForScandataOfJaw)
            {
                var scans = this.AllPartsOfTypes(ToothPartTypeCollection.ScanDataOfJaw);
                bool hasUpper = scans.Any(tp => tp.IsUpper.HasValue && tp.IsUpper.Value);
                bool hasLower = scans.Any(tp => tp.IsUpper.HasValue && !tp.IsUpper.Value);
                return hasUpper && hasLower;
            }
            return false;
        }

        /// <summary>
        /// Accepts valid tooth numbers and 0 and throws for anything else. Returns the first tooth
        /// with that number, or null, reading m_Teeth directly without taking the lock.
        /// </summary>
        public Tooth this[int index]
        {
            get
            {
                if (!Tooth.ValidToothNumber(index) && index != 0)
                    throw new Exception("Invalid Tooth Number used in Jaw.GetByNumber");
                foreach (Tooth tooth in this.m_Teeth)
                {
                    if (tooth.ToothNumber == index)
                        return tooth;
                }
                return null;
            }
        }
        /// <summary>
        /// Revalidation is skipped when no selection record is stored, since there is nothing to
        /// repair. The event is then forwarded with the original source.
        /// </summary>
        public void ToothSelectionChanged(Object source, EventArgs e)
        {
            if (_SelectedTeethPartInfoIfUnique != null || _SelectedTeethPartInfoLast != null)
            {
                this.UpdateValidityOfSelectedTeethPartInfoLast();
            }
            if (OnSelectionChanged != null)
                OnSelectionChanged(source, e);
        }
        public void RaiseOnSelectionChanged()
        {
            if (OnSelectionChanged != null)
                OnSelectionChanged(this, EventArgs.Empty);
        }
        /// <summary>
        /// Tears the jaw down. It raises a selection change first if anything was selected, removes
        /// and disposes every part, and removes every tooth. Then it disposes all articulator
        /// results and sets the dictionary to null without raising articulator events.
        /// </summary>
        public void Clear()
        {
            if (this.SelectedTeeth.Count != 0 && OnSelectionChanged != null)
                OnSelectionChanged(this, EventArgs.Empty);
            foreach (Tooth tooth in this.Teeth)
            {
                foreach (ToothPart part in tooth.Parts)
                {
                    tooth.RemovePart(part);
                    if (part != null && !part.IsDisposedViewerObject)
                        part.Dispose();
                }
                this.RemoveTooth(tooth);
            }
            if (this.m_ArticulatorResults != null)
            {
                foreach (ArticulatorMovementType amt in this.m_ArticulatorResults.Keys)
                {
                    if (this.m_ArticulatorResults.ContainsKey(amt))
                        this.m_ArticulatorResults[amt].Dispose();
                }
            }
            this.m_ArticulatorResults = null;
        }
        public void ToothPartChanged(Object source, ChangedEventArgs e)
        {
            if (OnToothPartChanged != null)
                OnToothPartChanged(source, e);
        }
        /// <summary>
        /// Re-raised as a tooth change with reason ToothNumber; the affected list holds the source
        /// tooth when the source is a Tooth.
        /// </summary>
        public void ToothNumberChanged(Object source, EventArgs e)
        {
            if (OnToothChanged != null)
                OnToothChanged(source, new ChangedEventArgs(null, null, ToothChangedReason.ToothNumber, (source is Tooth) ? new List<Tooth>() { source as Tooth } : null));
        }
        /// <summary>
        /// An invalid number other than 0 throws in the indexer before any tooth is created.
        /// </summary>
        public Tooth GetOrCreateByNumber(int number)
        {
            Tooth t = this[number];
            if (t == null)
            {
                t = new Tooth(number);
                this.AddTooth(t);
            }
            return t;
        }
        /// <summary>
        /// An existing tooth is returned only if its reconstruction type matches; a mismatch throws
        /// rather than changing the tooth.
        /// </summary>
        public Tooth GetOrCreateByNumber(int number, ReconstructionType recoType)
        {
            Tooth t = this[number];
            if (t == null)
            {
                t = new Tooth(number);
                t.ReconstructionType = recoType;
                this.AddTooth(t);
            }
            else if (t.ReconstructionType != recoType)
                throw new ArgumentException("Tooth already exits with different reconstructionType");
            return t;
        }
        /// <summary>
        /// Adding the same tooth twice throws. Once the tooth is listed, it gets this jaw as its
        /// back reference and its events are wired. Then an added notification is raised, followed
        /// by one part-added notification per existing part, so listeners learn of parts attached
        /// before the tooth joined the jaw.
        /// </summary>
        public void AddTooth(Tooth t)
        {
            lock (this.m_Teeth)
            {
                if (this.m_Teeth.Contains(t))
                    throw new Exception("Jaw.AddTooth was called on existing tooth!");
                this.m_Teeth.Add(t);
            }
            t.Jaw = this;
            RegisterEventsForTooth(t);

            this.RaiseOnToothChanged(t, true, ToothChangedReason.PartAdded);
            foreach (ToothPart part in t.Parts)
            {
                this.ToothPartChanged(t, new ChangedEventArgs(true, part, ToothChangedReason.PartAdded, new List<Tooth>() { t }));
            }
        }

        /// <summary>
        /// RemoveTooth detaches exactly these four handlers, so the two methods must stay in step.
        /// </summary>
        private void RegisterEventsForTooth(Tooth t)
        {
            t.OnSelectionChanged += new SelectionChangedEventHandler(ToothSelectionChanged);
            t.OnChanged += new ToothPartChangedEventHandler(ToothPartChanged);
            t.OnChangedInAnyThread += new ToothPartChangedEventHandler(ToothOnChangedInAnyThread);
            t.OnToothNumberChanged += new ToothNumberChangedEventHandler(ToothNumberChanged);

        }
        /// <summary>
        /// Forwarded on whatever thread raised it, without dispatcher marshalling.
        /// </summary>
        private void ToothOnChangedInAnyThread(object sender, ChangedEventArgs e)
        {
            if (OnToothPartChangedInAnyThread != null)
            {
                OnToothPartChangedInAnyThread(sender, e);
            }
        }

        /// <summary>
        /// Restores runtime state the formatter leaves out: an empty markup list when none was
        /// stored, a fresh selection lock counter, identity for jaw transforms that are zero, NaN
        /// or infinite, a design GUID if missing, and the event wiring of every tooth. It then
        /// appends a history token for this load, ignoring failures, applies the configured
        /// conversions, drops articulator results with unapplied tilt matrices, and reattaches the
        /// treatment plan options handler.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (this.m_MarkupObjects == null)
                this.m_MarkupObjects = new List<DentalMarkupObject>();
            this.m_ToothSelectionDisabledLockCount = new InterlockedInteger(0);
            if (this._currentJawTransformationUpperJaw.isNaN_Or_Infinity || this._currentJawTransformationUpperJaw.isZero)
                this._currentJawTransformationUpperJaw = Matrix4.Identity;
            if (this._currentJawTransformationLowerJaw.isNaN_Or_Infinity || this._currentJawTransformationLowerJaw.isZero)
                this._currentJawTransformationLowerJaw = Matrix4.Identity;
            if (String.IsNullOrEmpty(this.DesignGUID))
                this.DesignGUID = Guid.NewGuid().ToString();
            foreach (Tooth t in this.Teeth)
                RegisterEventsForTooth(t);

            try
            {
                AddJawSceneHistoryToken();
            }
            catch (Exception)
            {
            }
            // With this setting on, the digital impression flag is pinned to true and the default
            // DigitalFaceBow type switches to DigitalImpressionScan; other antagonist types are
            // kept.
            if (Config.ApplicationSettings.PritaTrajectForceDigitalImpressionScan)
            {
                _DigitalImpressionScan = true;
                if (this.AntagonistType == AntagonistType.DigitalFaceBow)
                    this.AntagonistType = AntagonistType.DigitalImpressionScan;
            }
            // With this setting on, anatomic inlays are turned into veneers on every load.
            if(Config.ApplicationSettings.LoadInlaysAsVeneer)
            {
                foreach (var tooth in Teeth)
                {
                    if (tooth.ReconstructionType == ReconstructionType.AnatomicInlay)
                        tooth.ReconstructionType = ReconstructionType.Veneer;
                }
            }

            this.ClearArticulatorResultsWithUnappliedTiltProjectMatrices();

            if(_TreatmentPlanOptions != null)
            {
                // Removing before adding leaves exactly one subscription, even if one was already
                // present.
                _TreatmentPlanOptions.PropertyChanged -= _TreatmentPlanOptions_PropertyChanged;
                _TreatmentPlanOptions.PropertyChanged += _TreatmentPlanOptions_PropertyChanged;
            }
        }

        [NonSerialized]
        private int _IsArticulatorActive = 0;
        /// <summary>
        /// Indicates if the articulator is active (it can only be active to one jaw at a time)
        /// 0 = not in unknown position ... normal in scene. You can click selected-teeth for example.
        /// 1 = in articulator simulation ... jaw is missplaced currently
        ///     ... you should not allow clicking teeth within the scene etc or you'll get errors.
        /// 2 = in articulator simulation ... but the articulator switch did not occur yet
        /// 3 = switch back after articulator simulation
        /// </summary>
        public int IsArticulatorActive
        {
            get
            {
                return this._IsArticulatorActive;
            }
            set
            {
                this._IsArticulatorActive = value;
            }
        }

        private JawMovementData _JawMovementData;
        public JawMovementData JawMovementData
        {
            get { return _JawMovementData; }
            set { _JawMovementData = value; }
        }
        /// <summary>
        /// Each tooth is listed once, in the order of Teeth.
        /// </summary>
        public List<Tooth> AllTeethOfType(ReconstructionType type)
        {
            List<Tooth> l = new List<Tooth>();
            foreach (Tooth tooth in this.Teeth)
                if (tooth.ReconstructionType == type)
                    if (!l.Contains(tooth))
                        l.Add(tooth);
            return l;
        }
        public List<Tooth> AllTeethOfType(ReconstructionType type, bool onlyUpperIfTrue_otherwise_only_lower)
        {
            List<Tooth> l = new List<Tooth>();
            foreach (Tooth tooth in this.Teeth)
                if (tooth.ReconstructionType == type)
                    if (onlyUpperIfTrue_otherwise_only_lower ? tooth.IsUpper == true : tooth.IsLower == true)
                        if (!l.Contains(tooth))
                            l.Add(tooth);
            return l;
        }
        public List<Tooth> AllTeethOfTypes(ReconstructionTypeCollection types)
        {
            List<Tooth> l = new List<Tooth>();
            if (types == null || types.Count == 0)
                return l;
            foreach (Tooth tooth in this.Teeth)
                if (types.Contains(tooth.ReconstructionType))
                    if (!l.Contains(tooth))
                        l.Add(tooth);
            return l;
        }
        /// <summary>
        /// A null side means both jaws; otherwise only teeth whose IsUpper or IsLower is true for
        /// that side are taken. A null or empty type collection gives an empty list.
        /// </summary>
        public List<Tooth> AllTeethOfTypes(ReconstructionTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower)
        {
            List<Tooth> l = new List<Tooth>();
            if (types == null || types.Count == 0)
                return l;
            foreach (Tooth tooth in this.Teeth)
                if (onlyUpperIfTrue_otherwise_only_lower == null
                    || (((bool)onlyUpperIfTrue_otherwise_only_lower) ? tooth.IsUpper == true : tooth.IsLower == true))
                    if (types.Contains(tooth.ReconstructionType))
                        if (!l.Contains(tooth))
                            l.Add(tooth);
            return l;
        }
        public List<ToothPart> AllPartsOfType(ToothPartType type)
        {
            return this.AllPartsOfType(new ToothPartTypeCollection() { type });
        }
        /// <summary>
        /// Collects each matching part once, even if it sits on several teeth, in tooth order. A
        /// null or empty type collection gives an empty list.
        /// </summary>
        public List<ToothPart> AllPartsOfType(ToothPartTypeCollection type)
        {
            List<ToothPart> l = new List<ToothPart>();
            if (type == null || type.Count == 0)
                return l;
            foreach (Tooth tooth in this.Teeth)
                foreach (ToothPart part in tooth.Parts)
                    if (type.Contains(part.PartType))
                        if (!l.Contains(part))
                            l.Add(part);
            return l;
        }
        public List<ToothPart> AllPartsOfType(ToothPartTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower)
        {
            List<ToothPart> l = new List<ToothPart>();
            if (types == null || types.Count == 0)
                return l;
            foreach (Tooth tooth in this.Teeth)
                if (onlyUpperIfTrue_otherwise_only_lower == null
                    || (((bool)onlyUpperIfTrue_otherwise_only_lower) ? tooth.IsUpper == true : tooth.IsLower == true)
                    )
                    foreach (ToothPart part in tooth.Parts)
                        if (types.Contains(part.PartType))
                            if (!l.Contains(part))
                                l.Add(part);
            return l;
        }
        /// <summary>
        /// Like AllPartsOfType, but when any requested type matches the type of a DICOM surface
        /// extracted before project load, the whole list of those surfaces is appended, whatever
        /// their individual types.
        /// </summary>
        public List<ToothPart> AllPartsOfTypes(ToothPartTypeCollection types)
        {
            List<ToothPart> l = new List<ToothPart>();
            if (types == null || types.Count == 0)
                return l;
            foreach (Tooth tooth in this.Teeth)
                foreach (ToothPart part in tooth.Parts)
                    if (types.Contains(part.PartType))
                        if (!l.Contains(part))
                            l.Add(part);
            if (this._beforeProjectLoadDicomSurfaces != null
                && types.Any(tpt => this._beforeProjectLoadDicomSurfaces.Select(x => x.PartType).Any(tpt2 => tpt == tpt2)))
            {
                l.AddRange(this._beforeProjectLoadDicomSurfaces);
            }
            return l;
        }
        /// <summary>
        /// Delegates to AllPartsOfType, so unlike the single-argument overload it does not include
        /// the pre-load DICOM surfaces.
        /// </summary>
        public List<ToothPart> AllPartsOfTypes(ToothPartTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower)
        {
            return this.AllPartsOfType(types, onlyUpperIfTrue_otherwise_only_lower);
        }
        public List<ToothPart> GetAllPartsByTypeOrderedByTypeList(ToothPartTypeCollection types)
        {
            return this.GetAllPartsByTypeOrderedByTypeList(types, null);
        }
        /// <summary>
        /// Orders parts by the position of their type in the given collection. OrderBy is stable,
        /// so parts of the same type keep tooth order. Example: types [Antagonist, UnsegmentedJaw]
        /// put all antagonists before jaw scans. A single-type collection is returned unsorted.
        /// </summary>
        public List<ToothPart> GetAllPartsByTypeOrderedByTypeList(ToothPartTypeCollection types, bool? onlyUpperIfTrue_otherwise_only_lower)
        {
            var list = this.AllPartsOfType(types, onlyUpperIfTrue_otherwise_only_lower);
            if (list == null || types == null || types.Count == 1)
                return list;
            return list.OrderBy(p => types.IndexOf(p.PartType)).ToList();
        }
        /// <summary>
        /// Null and already present objects are ignored. The change event is raised while the lock
        /// is still held.
        /// </summary>
        public void AddMarkupObject(DentalMarkupObject dmo)
        {
            if (dmo == null)
                return;
            lock (this.m_MarkupObjects)
            {
                if (!this.m_MarkupObjects.Contains(dmo))
                {
                    this.m_MarkupObjects.Add(dmo);
                    this.OnMarkupObjectsChanged(this, dmo, DentalMarkupObjectChangeType.AddedMarkupObject);
                }
            }
        }
        /// <summary>
        /// Returns false when the object is not present. The event carries only the removal type,
        /// not the removed object.
        /// </summary>
        public bool RemoveMarkupObject(DentalMarkupObject dmo)
        {
            if (!this.m_MarkupObjects.Contains(dmo))
                return false;
            lock (this.m_MarkupObjects)
            {
                this.m_MarkupObjects.Remove(dmo);
                this.OnMarkupObjectsChanged(this, null, DentalMarkupObjectChangeType.RemovedMarkupObject);
            }
            return true;
        }
        private void OnMarkupObjectsChanged(Object sender, DentalMarkupObject dmo, DentalMarkupObjectChangeType changeType)
        {
            MarkupObjectsChangedEventArgs eventArgs = new MarkupObjectsChangedEventArgs();
            eventArgs.ChangedDentalMarkupObject = dmo;
            eventArgs.ChangeType = changeType;
            if (this.OnMarkupObjectsChangedEvent != null)
                this.OnMarkupObjectsChangedEvent(sender, eventArgs);
        }
        public List<DentalMarkupObject> MarkupObjects
        {
            get
            {
                lock (this.m_MarkupObjects)
                {
                    return new List<DentalMarkupObject>(this.m_MarkupObjects);
                }
            }
        }
        /// <summary>
        /// Throws for a NaN, infinite or zero matrix. Identity, or an empty tooth list, transforms
        /// nothing. Otherwise each markup with click teeth is transformed when no list is given, or
        /// when it touches at least one listed tooth. The transformed objects are returned.
        /// </summary>
        public List<DentalMarkupObject> MarkupObjectsTransformAllToothRelated(Matrix4 mat, List<Tooth> specialToothNumberList = null)
        {
            if (mat.isNaN_Or_Infinity || mat.isZero)
                throw new ArgumentException("mat is NaN or zero");
            List<DentalMarkupObject> dmos = new List<DentalMarkupObject>();
            if (mat.isIdentity)
                return dmos;
            if (specialToothNumberList != null && specialToothNumberList.Count == 0)
                return dmos;
            foreach (DentalMarkupObject dmo in this.MarkupObjects)
            {
                List<Tooth> teeth = dmo.ClickTeeth;
                if (teeth != null && teeth.Count > 0) // if there is no ClickTooth for that MarkupObject, we do not know ... so be cautious and ignore that Object
                {
                    if (specialToothNumberList == null || specialToothNumberList.Any(s => teeth.Contains(s)))
                    {
                        dmo.TransformWithDataUpdate(mat);
                        dmos.Add(dmo);
                    }
                }
            }
            return dmos;
        }
        /// <summary>
        /// Throws for a degenerate matrix and does nothing for identity. Each smile design helper
        /// part gets the matrix appended to its world matrix unless the caller already did that,
        /// and its axes are always transformed. A part that is not a Helper enters the result as
        /// null.
        /// </summary>
        public List<EvreNor.SmileDesign.Helpers.Helper> SmileDesignHelpersTransformAllToothRelated(Matrix4 mat,
            bool matrixToWorldAlreadySet)
        {
            if (mat.isNaN_Or_Infinity || mat.isZero)
                throw new ArgumentException("mat is NaN or zero");

            var helpersList = new List<EvreNor.SmileDesign.Helpers.Helper>();

            if (mat.isIdentity)
                return helpersList;

            foreach (var helper in this.AllPartsOfType(ToothPartType.SmileDesignHelper))
            {
                if(!matrixToWorldAlreadySet)
                    helper.MatrixToWorld *= mat;
                helper.ApplyTransformationToToothPartAxes(mat);
                helpersList.Add(helper as EvreNor.SmileDesign.Helpers.Helper);
            }

            return helpersList;
        }

        /// <summary>
        /// Enters the monitor on m_Teeth, the object the tooth accessors lock, so other threads
        /// block on them until ThreadLockJawDisable. Monitor is re-entrant. Each Enable needs a
        /// matching Disable on the same thread, because Monitor.Exit throws on a thread that does
        /// not own the lock.
        /// </summary>
        public bool ThreadLockJawEnable()
        {
            if (this.m_Teeth == null)
                return false;
            Monitor.Enter(this.m_Teeth);
            return true;
        }
        public bool ThreadLockJawDisable()
        {
            if (this.m_Teeth == null)
                return false;
            Monitor.Exit(this.m_Teeth);
            return true;
        }
        /// <summary>
        /// Scene of the first part of the first tooth that has any part; null when no tooth has
        /// parts.
        /// </summary>
        public Scene SceneOfFirstPart
        {
            get
            {
                foreach (Tooth t in Teeth)
                    foreach (ToothPart part in t.Parts)
                        return part.Scene;
                return null;
            }
        }
        /// <summary>
        /// Each part once, even when it is attached to several teeth, in tooth order.
        /// </summary>
        public List<ToothPart> AllParts
        {
            get
            {
                List<ToothPart> l = new List<ToothPart>();
                
                foreach (Tooth tooth in this.Teeth)
                    foreach (ToothPart part in tooth.Parts)
                        if (!l.Contains(part))
                            l.Add(part);
                return l;
            }
        }
        /// <summary>
        /// With a side given, both the tooth and the part must report that side, so a part whose
        /// side differs from its tooth's is skipped. Null takes every part once.
        /// </summary>
        public List<ToothPart> AllPartsOfOneJaw(bool? InUpper_otherwise_lower_jaw_only)
        {
            List<ToothPart> recPart = new List<ToothPart>();
            foreach (Tooth t in this.Teeth)
            {
                if (InUpper_otherwise_lower_jaw_only != null && t.IsUpper != InUpper_otherwise_lower_jaw_only)
                    continue;
                foreach (ToothPart part in t.Parts)
                {
                    if (InUpper_otherwise_lower_jaw_only != null && part.IsUpper != InUpper_otherwise_lower_jaw_only)
                        continue;
                    if (!recPart.Contains(part))
                        recPart.Add(part);
                }
            }
            return recPart;
        }
        public List<ToothPartType> AllPartTypes
        {
            get
            {
                List<ToothPartType> r = new List<ToothPartType>();
                foreach (Tooth tooth in this.Teeth)
                    foreach (ToothPart p in tooth.Parts)
                        if (!r.Contains(p.PartType))
                            r.Add(p.PartType);
                return r;
            }
        }
        /// <summary>
        /// Queues a part that has no tooth, so OnDeserializedSceneFile can still run its post-load
        /// step. Weak references let such parts be collected in the meantime.
        /// </summary>
        public void OnDeserializedSceneFileEnqueueLostToothPart(ToothPart tp)
        {
            if (tp == null)
                return;
            if (this.m_OnDeserializedSceneFileEnqueueLostToothPart == null)
            {
                this.m_OnDeserializedSceneFileEnqueueLostToothPart = new List<WeakReferenceT<ToothPart>>();
            }
            this.m_OnDeserializedSceneFileEnqueueLostToothPart.Add(new WeakReferenceT<ToothPart>(tp));
        }
        [NonSerialized]
        private List<WeakReferenceT<ToothPart>> m_OnDeserializedSceneFileEnqueueLostToothPart;
        /// <summary>
        /// Runtime only. When set, TiltProject leaves generic visualization parts untouched.
        /// </summary>
        [NonSerialized]
        public bool IgnoreGenericVisualisationOnTiltProject = false;
        /// <summary>
        /// Rotates the whole scene by rot: parts and their axes, tooth axes, markups, DICOM scans,
        /// the cut view, a stored nasal axis, and the scene's custom views and rotation center. It
        /// also clears articulator processor records and discards articulator results, then
        /// accumulates rot into TiltProjectMatrix.
        /// </summary>
        public void TiltProject(Matrix4 rot, string Reason)
        {
            HashSet<Tooth> tiltedTeethSet = new HashSet<Tooth>();
            List<ToothPart> tpList = this.AllParts;
            // Sorts by the number of recursive parents, so parts with fewer ancestors, root
            // elements first, are handled before their children.
            tpList = tpList.OrderBy(x => x.ChildObjectsParentsRecursiveInAnyViewer?.Count() ?? 0).ToList();

            foreach (ToothPart tp in tpList)
            {
                if (tp.PartType == ToothPartType.ExtraMultiDieScan)
                    continue;
                if (IgnoreGenericVisualisationOnTiltProject && tp.PartType == ToothPartType.GenericVisualization)
                    continue;
                // Tooth axes are rotated once per tooth through the set, even when several scan or
                // preparation parts share that tooth.
                if (ToothPartTypeCollection.ScanDataOfJaw.Contains(tp.PartType)
                    || ToothPartTypeCollection.PreparationsOrAbutmentSupports.Contains(tp.PartType))
                {
                    foreach (Tooth t in tp.Teeth)
                    {
                        if (tiltedTeethSet.Add(t))
                        {
                            t.ApplyMatrixToToothAxes(rot);
                        }
                    }
                }
                // Scan data moved by anything other than the articulator, by more than
                // single-precision noise, is flagged so that the articulator jaw correction runs
                // again.
                if (ToothPartTypeCollection.ScanDataOfJaw.Contains(tp.PartType))
                {
                    if (Reason == null || !Reason.Contains("Articulator"))
                    {
                        if (!rot.isAlmostEqual_SinglePrecision(Matrix4.Identity))
                            tp.SetMeshData_Int("ArticulatorCorrectJawsRequired", 1);
                    }
                }

                // the following part should only be executed for root elements
                if (tp.ChildObjectParentFindFirstInThisList(tpList, true) == null)
                {
                    tp.MatrixToWorld *= rot;
                }
                // For implant, abutment, reconstruction, constructed and preparation parts, the
                // stored occlusal and mesial axes are transformed as directions; degenerate axes
                // are left as they are.
                if (tp.PartType == ToothPartType.AbutmentScrew
                    || tp.PartType == ToothPartType.AbutmentBottom
                    || tp.PartType == ToothPartType.AbutmentInterface
                    || tp.PartType == ToothPartType.AbutmentScrewChannel
                    || tp.PartType == ToothPartType.AbutmentSupport
                    || tp.PartType == ToothPartType.ScanAbutmentGeometry
                    || tp.PartType == ToothPartType.Implant
                    || tp.PartType == ToothPartType.EmergenceProfile
                    || ToothPartTypeCollection.ImplantPartsToLoadFromLibrary.Contains(tp.PartType)
                    || ToothPartTypeCollection.ImplantDecorators.Contains(tp.PartType)
                    || ToothPartTypeCollection.Reconstructions.Contains(tp.PartType)
                    || ToothPartTypeCollection.ConstructedParts.Contains(tp.PartType)
                    || ToothPartTypeCollection.PreparationsOrAbutmentSupports.Contains(tp.PartType))
                {

                    if (!tp.AxisOcclusal.isNaN_Or_Infinity && !tp.AxisOcclusal.isZeroVector)
                        tp.AxisOcclusal = rot.MultDirMatrix(tp.AxisOcclusal);
                    if (!tp.AxisMesial.isNaN_Or_Infinity && !tp.AxisMesial.isZeroVector)
                        tp.AxisMesial = rot.MultDirMatrix(tp.AxisMesial);
                }
                else if (tp.PartType == ToothPartType.SmileDesignHelper)
                {
                        tp.ApplyTransformationToToothPartAxes(rot);
                }
                // Every part not skipped above gets its mesh transformation applied, including
                // child parts whose world matrix was not multiplied here.
                tp.ApplyTransformationToMesh();

            }
            if (!rot.isIdentity)
                ErrorReporting.AddSessionEvent("TiltProjectBy" + Reason); // Reason contains the module in from which this was called
            // This loop covers all parts, including those skipped during the rotation, and removes
            // their articulator processor records. With the setting on, occlusion adjustment
            // records also cause the freeform processor state to be reset.
            foreach (ToothPart tp in tpList)
            {
                if (tp != null)
                {
                    tp.ClearProcessorsUsed("PritaTracessors.ArticulatorProcessor");
                    tp.ClearProcessorsUsed("PritaTracessors.AutoArticulatorProcessor");
                    tp.ClearProcessorsUsed("PritaTracessors.StartArticulatorProcessor");
                    if (Config.ApplicationSettings.DeleteArticulatorResultRetriggerFreeforming)
                    {
                        if (tp.GetMeshData_Int("AdjustingOcclusionsExecutedByUser").GetValueOrDefault(0) > 0)
                        {
                            tp.ClearProcessorsUsed("PritaTracessors.FreeformProcessor");
                            tp.ClearMeshData("AdjustingOcclusionsExecutedByUser");
                            tp.ClearMeshData("AdjustingNeighboringTeethExecutedByUser");
                            tp.ClearMeshData("AdaptToGingivaLaunchCount");
                        }
                    }
                    tp.ClearMeshData("Articulator_RaisedBiteAfterBiteOpening");
                }
            }
            this.ClearArticulatorResults();
            // The accumulated matrix records every tilt; its setter logs the relative change.
            this.TiltProjectMatrix *= rot;
            // transform additional markup objects.

            this.MarkupObjectsTransformAllToothRelated(rot);
            this.TransformDicomHeadScans(rot);
            if (this.CutViewController != null)
                this.CutViewController.TransformCut(rot);
            this.TransformAxisNasalIfStored(rot);
            if (this.SceneOfFirstPart != null)
            {
                this.SceneOfFirstPart.CustomViewsTransformByMatrix(rot);
                this.SceneOfFirstPart.SetRotationCenter(rot * this.SceneOfFirstPart.GetRotationCenter(), false);
            }
        }
        /// <summary>
        /// Unlike the upper one, it has no initializer. The getter replaces a zero matrix with
        /// identity, and OnDeserialized repairs zero or invalid values.
        /// </summary>
        private Matrix4 _currentJawTransformationLowerJaw;
        private Matrix4 _currentJawTransformationUpperJaw = Matrix4.Identity;

        [field: NonSerialized]
        public event JawTransformChangedHandler OnCurrentJawTransformationUpperJawChanged;
        [field: NonSerialized]
        public event JawTransformChangedHandler OnCurrentJawTransformationLowerJawChanged;
        public delegate void JawTransformChangedHandler(object sender);

        public Matrix4 CurrentJawTransformationUpperJaw
        {
            // A zero matrix is written back as identity on read, so this getter can change the
            // field. The lower-jaw getter does the same.
            get
            {
                if (this._currentJawTransformationUpperJaw == Matrix4.Zero)
                    this._currentJawTransformationUpperJaw = Matrix4.Identity;
                return this._currentJawTransformationUpperJaw;
            }
            // Raises the change event on every assignment, including an unchanged matrix.
            set
            {
                this._currentJawTransformationUpperJaw = value;
                if (OnCurrentJawTransformationUpperJawChanged != null)
                    OnCurrentJawTransformationUpperJawChanged(this);
            }
        }
        public Matrix4 CurrentJawTransformationLowerJaw
        {
            get
            {
                if (this._currentJawTransformationLowerJaw == Matrix4.Zero)
                    this._currentJawTransformationLowerJaw = Matrix4.Identity;
                return this._currentJawTransformationLowerJaw;
            }
            set
            {
                this._currentJawTransformationLowerJaw = value;
                if (OnCurrentJawTransformationLowerJawChanged != null)
                    OnCurrentJawTransformationLowerJawChanged(this);
            }
        }
        /// <summary>
        /// Reads the field directly: zero, NaN or infinite matrices and identity all count as
        /// inactive.
        /// </summary>
        public bool CurrentJawTransformationLowerJawActive
        {
            get {
                return !this._currentJawTransformationLowerJaw.isNaN_Or_Infinity
                    && !this._currentJawTransformationLowerJaw.isZero
                    && this._currentJawTransformationLowerJaw != Matrix4.Identity;
            }
        }
        public bool CurrentJawTransformationUpperJawActive
        {
            get
            {
                return !this._currentJawTransformationUpperJaw.isNaN_Or_Infinity
                    && !this._currentJawTransformationUpperJaw.isZero
                    && this._currentJawTransformationUpperJaw != Matrix4.Identity;
            }
        }
        private Matrix4 _tiltProjectMatrix = Matrix4.Identity;
        /// <summary>
        /// Accumulated rotation from TiltProject; a zero matrix reads as identity.
        /// </summary>
        public Matrix4 TiltProjectMatrix
        {
            get
            {
                if (!this._tiltProjectMatrix.isZero)
                    return this._tiltProjectMatrix;
                return Matrix4.Identity;
            }
            // Logs a session event with the relative change, old inverse times new, whenever the
            // NaN state differs or the matrices are not almost equal. Example: from identity to R,
            // the relative part is R.
            set
            {
                Matrix4 old = this._tiltProjectMatrix;
                this._tiltProjectMatrix = value;
                if (old.isNaN_Or_Infinity != this._tiltProjectMatrix.isNaN_Or_Infinity || !old.isAlmostEqual(this._tiltProjectMatrix))
                {
                    var relative = old.Inverse() * this._tiltProjectMatrix;
                    ErrorReporting.AddSessionEvent("TiltProjectMatrixChange(Relative(" + relative.ToString().Replace(Environment.NewLine, "") + "), Now(" + this._tiltProjectMatrix.ToString().Replace(Environment.NewLine, "") + " )");
                }
            }
        }
        /// <summary>
        /// Applies the tilt matrix that pending articulator results were computed with. The field
        /// is set to null before TiltProject, so its ClearArticulatorResults finds nothing to
        /// dispose. Afterwards each result's dynamic imprint is moved by the same matrix, its
        /// pending mark is cleared, and the saved copy is put back. Returns the applied matrix, or
        /// null when no result is pending.
        /// </summary>
        public System.Nullable<Matrix4> ApplyUnappliedTiltProjectMatrixUsedForArticulatorResults(string reason)
        {
            var ar = this.ArticulatorResults;
            if (ar != null && ar.Count > 0)
            {
                var arWhereTiltProjectIsRequired = ar.Values.FirstOrDefault((v) => v != null && v.ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix.HasValue);
                if (arWhereTiltProjectIsRequired != null)
                {
                    var movementType = ar.First((v) => v.Value == arWhereTiltProjectIsRequired).Key;
                    var ulutpm = arWhereTiltProjectIsRequired.ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix.Value;
                    this.m_ArticulatorResults = null;
                    this.TiltProject(ulutpm, "ApplyUnappliedTiltProjectMatrixUsedForArticulatorResults_For_" + movementType.ToString() + "_" + reason);
                    foreach(ArticulatorResult res in ar.Values)
                    {
                        // All results are expected to carry the same pending matrix; a result with
                        // a different or missing matrix trips this assertion.
                        Trace.Assert(res.ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix != null
                            && res.ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix.Value.isAlmostEqual_SinglePrecision(ulutpm),
                            "Articulator ApplyUnappliedTiltProjectMatrixUsedForArticulatorResults has mismatching ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix in dynamic imprint matrices");
                        res.DynamicImprintRangeImage.MatrixToWorld *= ulutpm;
                        res.ArticulatorResultsWhereProducedWithThisUnappliedTiltProjectMatrix = null;
                    }
                    this.m_ArticulatorResults = ar;
                    return ulutpm;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks +Z or -Z as the default occlusal direction and reports whether the tilt targets
        /// the upper jaw. Examples: only an upper scan with reconstructions and type RegisteredJaws
        /// gives flag true and -Z. Only a lower scan with reconstructions gives flag false and +Z.
        /// With MushBite or DigitalFaceBow the axis stays +Z even when the flag is true.
        /// </summary>
        public Vec3 GetDefaultScanDataOrientationAxis(out bool tiltProjectOnUpperJaw)
        {
            tiltProjectOnUpperJaw = false;
            bool hasUpper = this.AllPartsOfType(ToothPartTypeCollection.ScanTypesThatDefineJaws, true).Count > 0;
            bool hasLower = this.AllPartsOfType(ToothPartTypeCollection.ScanTypesThatDefineJaws, false).Count > 0;
            bool hasReconstructionsInUpperJaw = hasUpper ? this.HasReconstructionsInUpperJaw : false;
            bool hasReconstructionsInLowerJaw = hasLower ? this.HasReconstructionsInLowerJaw : false;
            bool resectionClamp = this.AntagonistType != AntagonistType.MushBite && this.AntagonistType != AntagonistType.DigitalFaceBow
                && hasLower && hasUpper;
            // For MushBite and the default antagonist type the shell orientation is not inverted,
            // for all other antagonist types with both jaws scanned the upper jaw orientation is inverted.
            Vec3 res = Vec3.AxisZ;
            // With both jaws scanned under any other type, only a lower jaw without
            // reconstructions moves the tilt to the upper jaw. With no scans at all, the missing
            // lower reconstructions also select the upper jaw.
            if ((!resectionClamp && hasUpper && hasReconstructionsInUpperJaw) || !hasReconstructionsInLowerJaw)
            {
                tiltProjectOnUpperJaw = true;
                if (this.AntagonistType != AntagonistType.MushBite && this.AntagonistType != AntagonistType.DigitalFaceBow)
                {
                    res = -res; // invert as compared to lower-jaw / antangonist / normal situation
                }
            }
            return res;
        }
        /// <summary>
        /// Resets occlusal axes to fixed directions after a tilt: upper parts get -Z and lower
        /// parts +Z. Both are flipped when the default orientation targets the upper jaw and the
        /// type is MushBite or DigitalFaceBow; for those types, antagonist parts also get the
        /// opposite of their side's axis. Example: MushBite with the upper flag gives upper +Z and
        /// lower -Z, so a lower antagonist ends at +Z.
        /// </summary>
        public void SetAxisOcclusalAfterTiltProject()
        {
            // Set the occlusal axis for the scan data that defines the jaws
            // plus the scan data with a valid occlusal axis.
            bool tiltProjectOnUpperJaw;
            this.GetDefaultScanDataOrientationAxis(out tiltProjectOnUpperJaw);

            var hm = tiltProjectOnUpperJaw;

            bool invertForAntagonistTypes = (this.AntagonistType == AntagonistType.MushBite || this.AntagonistType == AntagonistType.DigitalFaceBow);
            Vec3 upperOrientation = -Vec3.AxisZ;
            Vec3 lowerOrientation = Vec3.AxisZ;
            if (hm && invertForAntagonistTypes)
            {
                upperOrientation = -upperOrientation;
                lowerOrientation = -lowerOrientation;
            }
            
            foreach (ToothPart tp in this.AllParts)
            {
                // Besides the jaw-defining scan types, other scan data is reset only when it
                // already has a valid axis. A part of unknown side counts as lower.
                bool x3 = !tp.AxisOcclusal.isNaN_Or_Infinity && !tp.AxisOcclusal.isZeroVector;
                if (ToothPartTypeCollection.ScanTypesThatDefineJaws.Contains(tp.PartType)
                    || (x3 && ToothPartTypeCollection.ScanData.Contains(tp.PartType))
                    )
                {
                    var axisOcc = tp.IsUpper.GetValueOrDefault(false) ? upperOrientation : lowerOrientation;
                    if (tp.PartType == ToothPartType.Antagonist 
                        && invertForAntagonistTypes)
                        tp.AxisOcclusal = -axisOcc;
                    else
                        tp.AxisOcclusal = axisOcc;
                    if (tp.Teeth != null)
                    {
                        // Axis visualizations are refreshed for every tooth of the part except the
                        // first one in its list.
                        for (int i = 0; i < tp.Teeth.Count; i++)
                        {
                            if (i != 0)
                            {
                                var t = tp.Teeth[i];
                                t.UpdateAxisVisualization();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Initialized for new jaws; the getter recreates it if a loaded scene has none.
        /// </summary>
        private SceneFileDebugInformation _SceneFileDebugInformation = new SceneFileDebugInformation();
        public SceneFileDebugInformation SceneFileDebugInformation
        {
            get
            {
                if (_SceneFileDebugInformation == null)
                    _SceneFileDebugInformation = new SceneFileDebugInformation();
                return _SceneFileDebugInformation;
            }
        }

        private TreatmentPlanOptions _TreatmentPlanOptions;
        [field: NonSerialized]
        public event TreatmentPlanOptionsChangedEventHandler OnTreatmentPlanOptionsChanged;
        public void RaiseOnTreatmentPlanOptionsChanged(EventArgs args)
        {
            if (OnTreatmentPlanOptionsChanged != null)
                OnTreatmentPlanOptionsChanged(this, this, this.TreatmentPlanOptions, args);
        }
        /// <summary>
        /// Assigning the same instance does nothing. Otherwise the handler moves from the old
        /// options to the new ones, and OnTreatmentPlanOptionsChanged is raised once, also when
        /// null is assigned.
        /// </summary>
        public TreatmentPlanOptions TreatmentPlanOptions
        {
            get { return _TreatmentPlanOptions; }
            set
            {
                if (value != _TreatmentPlanOptions)
                {
                    if (_TreatmentPlanOptions != null)
                    {
                        _TreatmentPlanOptions.PropertyChanged -= _TreatmentPlanOptions_PropertyChanged;
                    }
                    _TreatmentPlanOptions = value;
                    if (_TreatmentPlanOptions != null)
                    {
                        _TreatmentPlanOptions.PropertyChanged -= _TreatmentPlanOptions_PropertyChanged;
                        _TreatmentPlanOptions.PropertyChanged += _TreatmentPlanOptions_PropertyChanged;
                    }
                    RaiseOnTreatmentPlanOptionsChanged(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Forwards property changes of the options with their original arguments.
        /// </summary>
        private void _TreatmentPlanOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseOnTreatmentPlanOptionsChanged(e);
        }
        #region Dicom
        private DicomDataSettings dicom_data_settings = null;
        /// <summary>
        /// Created on first read and has no setter, so every jaw exposes one settings object for
        /// its lifetime.
        /// </summary>
        public DicomDataSettings DicomDataSettings
        {
            get
            {
                if (dicom_data_settings == null)
                {
                    dicom_data_settings = new DicomDataSettings();
                }
                return dicom_data_settings;
            }
        }
        /// <summary>
        /// Long-path form of the registration matrix file name, used when opening the file.
        /// </summary>
        public string DicomRegistrationMatrixFileNameUNC(string SeriesUID)
        {
            return FileIOLongPath.MakeUNC(this.GetDicomRegistrationMatrixFileName(SeriesUID));
        }
        /// <summary>
        /// Writes the matrix as XML to the series-specific file, creating or overwriting it and
        /// opening it without sharing. Any failure shows a translated message with the file name
        /// and returns false.
        /// </summary>
        public bool StoreDicomRegistrationMatrix(string SeriesUID, Matrix4 mat)
        {
            bool safe = false;
            try
            {
                XmlSerializer xs = ConfigBase.GetXmlSerializer(typeof(Matrix4));
                FileStream fs = Alphaleonis.Win32.Filesystem.File.Open(this.DicomRegistrationMatrixFileNameUNC(SeriesUID), FileMode.Create, FileAccess.Write, FileShare.None);
                xs.Serialize(fs, mat);
                fs.Close();
                safe = true;
            }
            catch (Exception ex)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["StoreDicomRegistrationMatrixErrorMessage"] + Environment.NewLine + this.GetDicomRegistrationMatrixFileName(SeriesUID) + ". " + ex);
            }
            return safe;
        }
        private DicomInfo cur_dicom_info;
        private DicomScan cur_dicom_scan;
        /// <summary>
        /// Returns the current path of the dicom registration matrix that is associated to the current project and the passed SeriesUid.
        /// It contains the ProjectFile as a part. If ProjectFile is not passed, null is returned.
        /// </summary>
        /// <param name="seriesUID"></param>
        /// <returns></returns>
        public string GetDicomRegistrationMatrixFileName(string seriesUID)
        {
            if (seriesUID == null)
                return null;
            // Example: series id S in project A within directory D gives D\A-dicom-S.matrix4.
            return GetDicomSeriesUIDDependentFileNamePrefix(seriesUID) + ".matrix4";
        }
        /// <summary>
        /// Null when the series id, project directory or project name is missing, which also makes
        /// the matrix file name null.
        /// </summary>
        public string GetDicomSeriesUIDDependentFileNamePrefix(string seriesUID)
        {
            if (seriesUID == null || ProjectDir == null || ProjectName == null)
                return null;
            return ProjectDir + "\\" + ProjectName + "-dicom-" + seriesUID;
        }
        /// <summary>
        /// A public delegate field rather than an event, so outside code can assign or invoke it
        /// directly; NonSerialized keeps handlers out of the saved scene.
        /// </summary>
        [NonSerialized]
        public EventHandler OnDicomDataChanged;
        /// <summary>
        /// Off the dispatcher thread, it re-posts itself at Input priority and returns; on that
        /// thread the delegate is invoked at once.
        /// </summary>
        public void RaiseOnDicomDataChanged()
        {
            if(this.Dispatcher != null && !this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.RaiseOnDicomDataChanged), DispatcherPriority.Input);
                return;
            }
            if (this.OnDicomDataChanged != null)
                this.OnDicomDataChanged(this, new EventArgs());
        }
        public DicomInfo DicomInfo
        {
            get
            {
                return cur_dicom_info;
            }
            set
            {
                cur_dicom_info = value;
                RaiseOnDicomDataChanged();
            }
        }
        /// <summary>
        /// Write-only. The previous scan loses its jaw back reference before the new one gets this
        /// jaw, and the change is announced even when null is assigned. The current scan is read
        /// through DicomHeadScans.
        /// </summary>
        public DicomScan DicomHeadScan
        {
            set
            {
                if (cur_dicom_scan != null)
                {
                    cur_dicom_scan.Jaw = null;
                }
                cur_dicom_scan = value;
                if (cur_dicom_scan != null)
                {
                    cur_dicom_scan.Jaw = this;
                }
                RaiseOnDicomDataChanged();
            }
        }

        /// <summary>
        /// Collects scans that are unpopulated or already disposed: the head scan and, when implant
        /// planning data is available, the prosthesis scans of both jaws. Reading
        /// ImplantPlanningData may create it lazily.
        /// </summary>
        public List<DicomScan> DicomScansNotPopulatedYet
        {
            get
            {
                List<DicomScan> l = new List<DicomScan>();
                foreach (DicomScan ds in this.DicomHeadScans)
                {
                    if (!ds.IsPopulated || ds.IsDisposedViewerObject)
                    {
                        l.Add(ds);
                    }
                }
                if (this.ImplantPlanningData != null)
                {
                    if (this.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw != null && this.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw.DicomScan != null)
                    {
                        var ds = this.ImplantPlanningData.ProsthesisDICOMInfoForStaticJaw.DicomScan;
                        if (!ds.IsPopulated || ds.IsDisposedViewerObject)
                            l.Add(ds);
                    }
                    if (this.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw != null && this.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw.DicomScan != null)
                    {
                        var ds = this.ImplantPlanningData.ProsthesisDICOMInfoForMovingJaw.DicomScan;
                        if (!ds.IsPopulated || ds.IsDisposedViewerObject)
                            l.Add(ds);
                    }
                }
                return l;
            }
        }
        /// <summary>
        /// A new list with zero or one entry, the current head scan, on each call.
        /// </summary>
        public List<DicomScan> DicomHeadScans
        {
            get
            {
                List<DicomScan> l = new List<DicomScan>();
                if (cur_dicom_scan != null)
                {
                    l.Add(cur_dicom_scan);
                }
                return l;
            }
        }
        /// <summary>
        /// Appends the matrix to each head scan's world matrix, the same way parts are moved.
        /// </summary>
        public void TransformDicomHeadScans(Matrix4 Q)
        {
            foreach (DicomScan ds in this.DicomHeadScans)
            {
                ds.MatrixToWorld *= Q;
            }
        }
        #endregion

        /// <summary>
        /// Filters the teeth of one quadrant by their terminology.
        /// </summary>
        public List<Tooth> GetTeethByToothTerminology(Tooth.ToothTerminology terminlogy, int Quadrant)
        {
            List<Tooth> t = new List<Tooth>();
            foreach (Tooth _t in GetTeethInQuadrant(Quadrant))
            {
                if (_t.ToothTermilogy == terminlogy)
                    t.Add(_t);
            }
            return t;
        }
        public List<Tooth> GetTeethInQuadrant(int Quadrant)
        {
            List<Tooth> t = new List<Tooth>();
            foreach (Tooth _t in Teeth)
            {
                if (_t.Quadrant == Quadrant)
                    t.Add(_t);
            }
            return t;
        }

        private System.Nullable<bool> _hasImportedImplantPlanningInformationWithPreciseRegistration = null;
        /// <summary>
        /// This property overwrites the logic, that detects if a project was created in implant planning mode,
        /// what is shown via .HasImplantPlanningData.
        /// Use this when parts maybe created.
        /// Use this only for checking if it should be loaded in implant planning mode in case if no dicom scans are detected. 
        /// </summary>
        public System.Nullable<bool> HasImportedImplantPlanningInformationWithPreciseRegistration
        {
            get
            {
                return _hasImportedImplantPlanningInformationWithPreciseRegistration;
            }
            set
            {
                _hasImportedImplantPlanningInformationWithPreciseRegistration = value;
            }
        }
        private System.Nullable<bool> _hasImportedImplantPlanningInformationWithPreciseRegistrationInScanCoordinates = null;
        public System.Nullable<bool> HasImportedImplantPlanningInformationWithPreciseRegistrationInScanCoordinates
        {
            get
            {
                return _hasImportedImplantPlanningInformationWithPreciseRegistrationInScanCoordinates;
            }
            set
            {
                _hasImportedImplantPlanningInformationWithPreciseRegistrationInScanCoordinates = value;
            }
        }
        /// <summary>
        /// Imported implant planning information. A single stored object is wrapped into a list of objects on read.
        /// </summary>
        public object ImportedImplantPlanningInformationObject
        {
            get
            {
                // A non-list value is wrapped once and stored back, so later reads return the same
                // list instance; null stays null.
                if (this._ImportedImplantPlanningInformationObject is List<object>)
                    return this._ImportedImplantPlanningInformationObject as List<object>;
                if (this._ImportedImplantPlanningInformationObject != null)
                    this._ImportedImplantPlanningInformationObject = new List<object>() { this._ImportedImplantPlanningInformationObject };
                return this._ImportedImplantPlanningInformationObject;
            }
            set
            {
                _ImportedImplantPlanningInformationObject = value;
            }
        }
        private object _ImportedImplantPlanningInformationObject = null;
        /// <summary>
        /// Runtime only, so it is null after every load until set.
        /// </summary>
        [NonSerialized]
        private System.Nullable<bool> _hasInstalledToothModelLibraries = null;
        public System.Nullable<bool> HasInstalledToothModelLibraries
        {
            get
            {
                return _hasInstalledToothModelLibraries;
            }
            set
            {
                _hasInstalledToothModelLibraries = value;
            }
        }

        /// <summary>
        /// Splits the format at the first occurrence of each known token, so every piece starts
        /// with a token except a possible leading text piece, then replaces tokens piece by piece.
        /// A piece left with only delimiters is emptied, so the separator after an empty value
        /// disappears. Example: '%d_%j' with no creation date and project A gives pieces '%d_' and
        /// '%j', which become '' and 'A', so the text is 'A'.
        /// </summary>
        public List<FormatProjectInfoPart> FormatProjectInfoStringInParts(string format)
        {
            List<int> idx = new List<int> {
                format.IndexOf("%j"), // 1
                format.IndexOf("%d"), // 2
                format.IndexOf("%n"), // 3
                format.IndexOf("%p"), // 4
                format.IndexOf("%f"), // 5
                format.IndexOf("%l"), // 6
                format.IndexOf("%I"), // 7 
                format.IndexOf("%D"), // 8
                format.IndexOf("%T"), // 9
            };
            // Tokens absent from the format are dropped. A format without any token is returned as
            // one unchanged piece, with no delimiter cleaning.
            idx.RemoveAll((id) => id == -1);
            if (idx.IsNullOrEmpty())
                return new List<FormatProjectInfoPart> { new FormatProjectInfoPart() { Value = format } };

            // Only the first occurrence of each token is a split point; a repeated token stays
            // inside its piece and is still replaced there.
            idx.Sort();

            List<string> strings = new List<string>();
            // Text before the first token becomes its own piece. It also goes through cleaning, so
            // a prefix made only of delimiters is dropped.
            if (idx.Count > 0 && idx[0] > 0)
            {
                strings.Add(format.Substring(0, idx[0]));
            }

            for (int i = 0; i < idx.Count - 1; ++i)
            {
                int cur = idx[i];
                int next = idx[i + 1];
                strings.Add(format.Substring(cur, next - cur));
            }
            if (idx.Count > 0)
            {
                strings.Add(format.Substring(idx[idx.Count - 1]));
            }

            List<FormatProjectInfoPart> formatProjectInfoPart = new List<FormatProjectInfoPart>();
            foreach (var str in strings)
            {
                formatProjectInfoPart.Add(this.ReplaceTokenOrCleanDelimiterIfEmpty(str));
            }
            return formatProjectInfoPart;
        }

        /// <summary>
        /// Replaces the tokens in the passed part of the format string.
        /// Parts containing patient names are marked as sensitive data.
        /// If the result contains no word characters but delimiters only, the value is cleared.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        private FormatProjectInfoPart ReplaceTokenOrCleanDelimiterIfEmpty(string format)
        {
            // Replaces every token in this piece. String.Replace with a null value, such as
            // ProjectName without a project file, removes the token.
            FormatProjectInfoPart ret = new FormatProjectInfoPart(format);
            ret.Value = ret.Value.Replace("%j", this.ProjectName);
            ret.Value = ret.Value.Replace("%d", this.ProjectCreationDate.HasValue ? this.ProjectCreationDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "");
            // Pads the practice id to at least five digits; 42 becomes '00042'.
            ret.Value = ret.Value.Replace("%n", string.Format("{0:0000#}", this.PracticeId));
            ret.Value = ret.Value.Replace("%p", this.PracticeName);
            ret.Value = ret.Value.Replace("%f", this.PatientNameFirst);
            ret.Value = ret.Value.Replace("%l", this.PatientName);
            ret.Value = ret.Value.Replace("%I", this.PatientId.ToString());
            // Current local date and time, formatted as year-month-day and hour:minute with the
            // invariant culture so the output does not depend on the user's locale.
            ret.Value = ret.Value.Replace("%D", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            ret.Value = ret.Value.Replace("%T", DateTime.Now.ToString("HH:mm", CultureInfo.InvariantCulture));
            // The flag is set from the original piece, so it marks patient name tokens even when
            // the name is empty and the value is then cleared.
            if (format.Contains("%f") || format.Contains("%l"))
                ret.IsSensitiveData = true;

            // The regex looks for any run of characters other than colon, period, comma, slash,
            // hyphen, underscore, semicolon and space; if none is found, the piece holds only
            // delimiters.
            if (!ProjectTitleFormatDelimitorsRegex.IsMatch(ret.Value))
                ret.Value = "";

            return ret;
        }


        /// <summary>
        /// Matches any character that is not a delimiter.
        /// </summary>
        private static readonly Regex ProjectTitleFormatDelimitorsRegex = new Regex(@"[^\:\.,\/\-_; ]+");

        /// <summary>
        /// Concatenates the cleaned pieces; the sensitivity flags are dropped.
        /// </summary>
        public string FormatProjectInfoString(string format)
        {
            return String.Concat(FormatProjectInfoStringInParts(format).Select(x => x.Value));
        }

        /// <summary>
        /// A default instance has a null Value; only the constructor sets it.
        /// </summary>
        public struct FormatProjectInfoPart
        {
            public System.String Value { get; set; }
            public System.Boolean IsSensitiveData { get; set; }

            public FormatProjectInfoPart(System.String value)
            {
                this.Value = value;
                this.IsSensitiveData = false;
            }
        }

        /// <summary>
        /// Runtime only, so each load starts without a recorded warning time.
        /// </summary>
        [NonSerialized]
        System.Nullable<System.DateTime> _lastDateTimeOfWarningMessageAboutBlacklistedLibrariesInScene = new System.Nullable<System.DateTime>();
        public System.Nullable<System.DateTime> LastDateTimeOfWarningMessageAboutBlacklistedLibrariesInScene
        {
            get
            {
                return _lastDateTimeOfWarningMessageAboutBlacklistedLibrariesInScene;
            }
            set
            {
                _lastDateTimeOfWarningMessageAboutBlacklistedLibrariesInScene = value;
            }
        }

        /// <summary>
        /// True when exactly one jaw holds prosthetic teeth; when both do, IsFullDentureCase is
        /// true instead. Teeth of unknown side count for neither jaw.
        /// </summary>
        public bool IsSingleArchDentureCase
        {
            get => this.IsFullDentureOrSingleArchDentureCaseOnUpperJaw !=
                   this.IsFullDentureOrSingleArchDentureCaseOnLowerJaw;
        }
        public bool IsFullDentureCase
        {
            get => this.IsFullDentureOrSingleArchDentureCaseOnUpperJaw &&
                   this.IsFullDentureOrSingleArchDentureCaseOnLowerJaw;
        }
        /// <summary>
        /// Any prosthetic tooth counts here, including teeth of unknown side that the per-jaw
        /// checks ignore.
        /// </summary>
        public bool IsFullDentureOrSingleArchDentureCase
        {
            get
            {
                return this.m_Teeth.Any(tooth => tooth.ReconstructionType == ReconstructionType.ProstheticTooth);
            }
        }
        public bool IsFullDentureOrSingleArchDentureCaseOnUpperJaw
        {
            get
            {
                return this.m_Teeth.Any(tooth => tooth.ReconstructionType == ReconstructionType.ProstheticTooth
                                                 && tooth.IsUpper == true);
            }
        }
        public bool IsFullDentureOrSingleArchDentureCaseOnLowerJaw
        {
            get
            {
                return this.m_Teeth.Any(tooth => tooth.ReconstructionType == ReconstructionType.ProstheticTooth
                                                 && tooth.IsLower == true);
            }
        }

        /// <summary>
        /// Surfaces extracted from DICOM data before a project is loaded; AllPartsOfTypes adds them
        /// to its results.
        /// </summary>
        private List<ToothPart> _beforeProjectLoadDicomSurfaces = null;
        public List<ToothPart> BeforeProjectLoadDicomSurfaces
        {
            get { return _beforeProjectLoadDicomSurfaces == null ? null : new List<ToothPart>(_beforeProjectLoadDicomSurfaces); }
            // Only null is accepted, and it clears the list; any other list assigned here is
            // ignored. Surfaces are added one at a time through BeforeProjectLoadDicomSurface.
            set { if (value == null) { _beforeProjectLoadDicomSurfaces = value; } }
        }
        public ToothPart BeforeProjectLoadDicomSurface
        {
            // Appends only surfaces of DICOM-extracted part types; null or other types are ignored
            // silently. Each accepted surface raises OnDicomSurfacesChanged.
            set
            {
                if (value == null)
                    return;
                if (!ToothPartTypeCollection.MeshesExtractedFromDicomData.Contains(value.PartType))
                    return;
                if (this._beforeProjectLoadDicomSurfaces == null)
                    this._beforeProjectLoadDicomSurfaces = new List<ToothPart>();
                this._beforeProjectLoadDicomSurfaces.Add(value);
                RaiseOnDicomSurfacesChanged();
            }
        }

        [NonSerialized]
        public EventHandler OnDicomSurfacesChanged;

        /// <summary>
        /// Same marshalling as RaiseOnDicomDataChanged: re-posted at Input priority off the
        /// dispatcher thread, invoked directly on it.
        /// </summary>
        private void RaiseOnDicomSurfacesChanged()
        {
            if (this.Dispatcher != null && !this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.RaiseOnDicomSurfacesChanged), DispatcherPriority.Input);
                return;
            }
            if (this.OnDicomSurfacesChanged != null)
                this.OnDicomSurfacesChanged(this, new EventArgs());
        }

        /// <summary>
        /// Removes the most recently added surface and raises the change event; does nothing when
        /// the list is empty.
        /// </summary>
        public void RemoveLastBeforeProjectLoadDicomSurface()
        {
            if (this._beforeProjectLoadDicomSurfaces != null && this._beforeProjectLoadDicomSurfaces.Count > 0)
            {
                this._beforeProjectLoadDicomSurfaces.RemoveAt(this._beforeProjectLoadDicomSurfaces.Count - 1);
                RaiseOnDicomSurfacesChanged();
            }
        }
        
        private OrthoDto _orthoDto;

        /// <summary>
        /// Created on first read. The private setter ignores null and the same reference, so the
        /// data can be replaced but never cleared.
        /// </summary>
        public OrthoDto OrthoData
        {
            get
            {
                if (this._orthoDto == null)
                {
                    this._orthoDto = new OrthoDto();
                }
                return this._orthoDto;
            }

            private set
            {
                if (value != null && !ReferenceEquals(this._orthoDto, value))
                {
                    this._orthoDto = value;
                }
            }
        }
    }
}
