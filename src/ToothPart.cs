/*
 * Represents one dental part in a scene, attached to a list of teeth. Merged parts keep weak
 * references to the source parts they were built from, and every read or write of that list locks
 * on the list itself. Per-part data such as scan plugin names, crypto metadata from loading, the
 * SLM-optimized flag and the mesial and occlusal directions is kept in mesh data under string keys
 * and read back through typed getters and setters. The axis vectors follow matrix transformations
 * and are restored from mesh data by OnDeserializedSceneFile after a scene loads, which can also
 * convert old gingiva parts to a segmented type. Display helpers build translated part
 * descriptions and tooth number strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor
{
    [Serializable]
    public partial class ToothPart : DentalBaseDotNet.ViewerObject
    {
        //can not be deserialized nor assigned in constructor as during
        //creation in SaveLoaded.CreateTooth the assigned PartType does not exist and there is no Scene at that point!
        [NonSerialized] EvreNor.LibraryServices.IImplantLibraryAxisInSceneService _implantLibraryAxisService = null;
        /// <summary>
        /// Resolved from the dependency locator on the first get and then cached. The backing field
        /// is NonSerialized, so after deserialization it is null again and the next get resolves it
        /// once more. The setter lets a caller inject a different service.
        /// </summary>
        internal EvreNor.LibraryServices.IImplantLibraryAxisInSceneService ImplantLibraryAxisService
        {
            get { return _implantLibraryAxisService ?? (_implantLibraryAxisService = DentalConfig.Ioc.DependencyLocator.GetDependency<EvreNor.LibraryServices.IImplantLibraryAxisInSceneService>()); }
            set { _implantLibraryAxisService = value; }
        }

        /// <summary>
        /// Each entry is keyed by the source's PartType at the moment it was added. Weak references
        /// mean this list does not keep its sources alive, and entries whose target was collected
        /// stay in the list. The list object is also the lock target for all merged-source methods.
        /// </summary>
        private List<KeyValuePair<ToothPartType, WeakReference>> _MergedPartSourceToothParts;
        /// <summary>
        /// Backing value of IsUnregistered, where null means the state is not known.
        /// </summary>
        private bool? _IsUnregistered;
        public bool? IsUnregisteredReSaveFileDoneOnce;
        private string _NameOverrideForDisplay;
        [NonSerialized] private bool _DeserializationProcessorUsedOldMappingAfterDeserializationDone;
        /// <summary>
        /// NonSerialized, so it reads as null after deserialization until code elsewhere in the
        /// class sets it.
        /// </summary>
        [NonSerialized] private int? _DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat;
        public ApplicationSettingsRelevantForSaveToFileForProduction LastSaveToFileForProductionOptions;
        public DentalBaseDotNet.Matrix4? LastSaveFileForProductionMatrix;
        public DateTime? LastSaveFileForProductionTime;
        public string LastSaveFileForProductionHash;
        public string LastSaveFileForProductionHashSHA256;
        public string LastSaveFileForProductionExportInfo;
        [NonSerialized] private bool _SaveToFileForProductionWasCalledAtLeastOnceInThisSession;
        [NonSerialized] private int m_OnToothPartMeshModifiedInvokedCounter;
        /// <summary>
        /// Static tables shared by all instances and keyed by part type.
        /// </summary>
        private static Dictionary<ToothPartType, double> m_RenderPriorities;
        private static Dictionary<ToothPartType, double> m_RenderOffsets;
        private ToothPartType m_PartType;
        private static HashSet<System.Reflection.Assembly> _procasms = new HashSet<System.Reflection.Assembly>();
        private Dictionary<Type, int> m_ProcessorsUsed;
        private EvreNor.LibraryPartInfoNS.LibraryPartInfo m_LibraryPartInfo;

        public string ObjectID = "";
        private List<Tooth> m_Teeth = new List<Tooth>();
        /// <summary>
        /// NaN marks an axis as not set, and the axis code below checks isNaN_Or_Infinity before it
        /// uses or transforms a value.
        /// </summary>
        private Vec3 m_AxisOcclusal = Vec3.NaN;
        private Vec3 m_AxisMesial = Vec3.NaN;
        private Dictionary<string, int> m_ProcessorsUsedTypeStrings = new Dictionary<string, int>();
        private JawSceneHistoryToken _WasCreatedByEngineInformation = JawSceneHistoryToken.NewToken;

        [DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle ToothTesterCF(string lpFileName, uint dwDesiredAccess, uint dwShareMode, nuint lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, nint hTemplateFile);

        public ToothPart(Scene scene) : base(scene)
        {
        }

        #region Events
        /// <summary>
        /// can be used to intercept ToothPart prior to serialization to file for production
        ///   not change anything on 'src'
        ///   storing metadata should be done in 'dst'
        /// </summary>
        [field: NonSerialized]
        public static event OnSaveToFileForProductionEventHandler OnSaveToFileForProductionEvent;
        /// <summary>
        /// The event is static, so handlers see production saves of every part. The original part
        /// is passed explicitly because the handler cannot tell it from the sender. When no handler
        /// is attached, nothing happens.
        /// </summary>
        public void RaiseOnSaveToFileForProductionEvent(ToothPart origPart, ToothPart savePart, string fileName, int state) 
        { 
            if (ToothPart.OnSaveToFileForProductionEvent != null) 
                ToothPart.OnSaveToFileForProductionEvent(origPart, savePart, fileName, state); 
        }
        [field: NonSerialized]
        public static event OnSaveToFileForProductionEventHandler OnSaveToFileByUserEvent;
        /// <summary>
        /// Provides an event for an optional title and/or model name for display, thus the NameOverrideForDisplay property
        /// </summary>
        [field: NonSerialized]
        public event OnNameOverrideForDisplayChangedEventHandler OnNameOverrideForDisplayChangedEvent;

        #endregion

        #region MergedPartSourceToothPartAdd

        /// <summary>
        /// Builds a new list on each call that holds only the live targets, skipping entries whose
        /// weak target was collected or is not a ToothPart. Changing the result does not change the
        /// internal list, and the result is never null.
        /// </summary>
        public List<EvreNor.ToothPart> MergedPartSourceToothParts
        {
            get
            {
                List<EvreNor.ToothPart> list = new List<EvreNor.ToothPart>();
                if (this._MergedPartSourceToothParts == null)
                    return list;
                lock (this._MergedPartSourceToothParts)
                {
                    foreach (KeyValuePair<EvreNor.ToothPartType, WeakReference> _toothPart in this._MergedPartSourceToothParts)
                    {
                        ToothPart tp = (_toothPart.Value == null ? null : (_toothPart.Value.Target as ToothPart));
                        if (tp != null)
                            list.Add(tp);
                    }
                    return list;
                }
            }
        }
        /// <summary>
        /// Decides in a fixed order. Types outside the merged and saved-without-merging sets give
        /// null. Types still listed as not yet SLM optimized give false, and this check runs before
        /// the SLM-built set. The three SLM merged types give true. Any other type falls back to
        /// the stored flag.
        /// </summary>
        public bool? MergedPartIsSLMOptimized {
            get
            {
                ToothPartType tpt = this.PartType;
                ToothPartTypeCollection mpAll = ToothPartTypeCollection.MergedParts.Join(ToothPartTypeCollection.PartsThatAreSavedWithoutMerging);
                if (!mpAll.Contains(tpt))
                    return null;

                ToothPartTypeCollection mPartsNotYetSLMOptimized = ToothPartTypeCollection.MergedPartsNotYetSLMOptimized;
                if (mPartsNotYetSLMOptimized.Contains(tpt)) return false;

                //already optimized is they were built directly from single slm optimized parts
                ToothPartTypeCollection slmMerged = new ToothPartTypeCollection(new ToothPartType[] { ToothPartType.MergedWaxupSLM, ToothPartType.MergedBarSLM, ToothPartType.MergedBridgeSLM });
                if (slmMerged.Contains(tpt)) return true;

                // A missing key gives null, 0 gives false, and 1 or more gives true.
                int? mergedPartIsSlmOptimized = GetMeshData_Int("MergePartsSLMOptimized");
                if (!mergedPartIsSlmOptimized.HasValue) return null;
                return mergedPartIsSlmOptimized.Value >= 1;
            }
        }
        /// <summary>
        /// Creates an identifier string that describes the part which can be displayed to the user.
        /// </summary>
        /// <param name="includeToothNo"></param>
        /// <returns></returns>
        public string GetPartDescription(bool includeToothNo)
        {
            return GetPartDescription(includeToothNo, false);
        }

        /// <summary>
        /// Creates an identifier string that describes the part which can be displayed to the user.
        /// </summary>
        /// <param name="includeToothNo"></param>
        /// <param name="ShowToothNumberFirst">can not be default for nullable</param>
        /// <returns></returns>
        public string GetPartDescription(bool includeToothNo, bool? ShowToothNumberFirst)
        {
            string retVal = DentalConfig.ConfigBase.Translation[this.PartType.ToString()];
            if (!string.IsNullOrEmpty(NameOverrideForDisplay))
                retVal = DentalConfig.ConfigBase.Translation[this.NameOverrideForDisplay];


            if (includeToothNo && Teeth.Count > 0)
            {
                string fdi = this.ToothNumberStringForDisplay;
                if (!string.IsNullOrWhiteSpace(fdi))
                {
                    // The check uses the file-name form of the tooth numbers while the text added
                    // is the display form. A description that already contains the number is left
                    // as it is.
                    if (!retVal.Contains(this.ToothNumberString))
                    {
                        if (ShowToothNumberFirst == true)
                            retVal = fdi + ": " + retVal;
                        else
                        {
                            retVal += " (";
                            retVal += fdi;
                            retVal += ")";
                        }
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// does not return number of active (not disposed) parts but number of objects in list, including disposed ones
        /// </summary>
        public int MergedPartSourceToothPartCountIncludingDisposedElements
        {
            get
            {
                // Gives 0 when no source was ever added, because the list is created lazily.
                return this._MergedPartSourceToothParts == null ? 0 : this._MergedPartSourceToothParts.Count;
            }
        }

        /// <summary>
        /// Empties the list but keeps the same object, so it stays the lock target. Does nothing if
        /// the list was never created.
        /// </summary>
        public void MergedPartSourceToothPartClear()
        {
            if (this._MergedPartSourceToothParts != null)
            {
                lock (this._MergedPartSourceToothParts)
                {
                    this._MergedPartSourceToothParts.Clear();
                }
            }
        }

        /// <summary>
        /// Matches by reference against live targets only, so an entry whose target was collected
        /// never matches.
        /// </summary>
        public bool MergedPartSourceToothPartExists(EvreNor.ToothPart tp)
        {
            if (tp == null)
                return false;
            if (this._MergedPartSourceToothParts == null)
                return false;

            lock (this._MergedPartSourceToothParts)
            {
                foreach (KeyValuePair<ToothPartType, WeakReference> de in this._MergedPartSourceToothParts)
                {
                    if (de.Value != null)
                    {
                        ToothPart _tp = de.Value.Target as ToothPart;
                        if (_tp != null && _tp == tp)
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The merged-in sources of the given types, without looking into their own sources.
        /// </summary>
        public List<KeyValuePair<ToothPartType, WeakReference>> MergedPartSourceToothPartsGetByType(ToothPartTypeCollection tpt)
        {
            return MergedPartSourceToothPartsGetByType(tpt, false);
        }

        /// <summary>
        /// Direct entries are matched by their stored key. With recursively set, each live source's
        /// own live sources are searched too, except this part and parts already present as
        /// entries, and nested results are added unless an entry with the same key and the same
        /// reference or target is already there. The whole walk runs under this part's lock, while
        /// each nested call takes its own part's lock.
        /// </summary>
        public List<KeyValuePair<ToothPartType, WeakReference>> MergedPartSourceToothPartsGetByType(ToothPartTypeCollection tpt, bool recursively)
        {
            List<KeyValuePair<ToothPartType, WeakReference>> retvals = new List<KeyValuePair<ToothPartType, WeakReference>>();
            if (tpt == null || tpt.Count == 0)
                return retvals;
            if (this._MergedPartSourceToothParts == null)
                return retvals;

            lock (this._MergedPartSourceToothParts)
            {
                foreach (KeyValuePair<ToothPartType, WeakReference> de in this._MergedPartSourceToothParts)
                {
                    if (tpt.Contains(de.Key))
                        retvals.Add(de);

                    if (recursively)
                    {
                        WeakReference wref = de.Value as WeakReference;
                        if (wref != null)
                        {
                            ToothPart tp1 = wref.Target as ToothPart;
                            if (tp1 != null)
                            {
                                var tpList = tp1.MergedPartSourceToothParts;
                                if(tpList != null && tpList.Count > 0)
                                {
                                    foreach (ToothPart tp2 in tpList)
                                    {
                                        if (tp2 != this)
                                            if (!retvals.Any(q => q.Value.Target == tp2))
                                            {
                                                var tpresu = tp2.MergedPartSourceToothPartsGetByType(tpt, recursively);
                                                if(tpresu != null)
                                                    foreach (var x in tpresu)
                                                    {
                                                        // Duplicate test for nested results: same part type
                                                        // key and either the same WeakReference object or
                                                        // the same target.
                                                        if(!retvals.Any(q => x.Key == q.Key && (q.Value == x.Value ||  q.Value.Target == x.Value.Target)))
                                                            retvals.Add(x);
                                                    }
                                            }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return retvals;
        }
        /// <summary>
        /// Each element goes through MergedPartSourceToothPartAdd, so nulls and duplicates are
        /// skipped and an element equal to this part throws.
        /// </summary>
        public void MergedPartSourceToothPartsAddList(IReadOnlyList<EvreNor.ToothPart> list)
        {
            if (list == null)
                return;
            foreach (var tp in list)
                this.MergedPartSourceToothPartAdd(tp);
        }
        /// <summary>
        /// Adds each element and, filtered by type, the sources beneath it. A null filter means no
        /// filtering.
        /// </summary>
        public void MergedPartSourceToothPartsAddListRecursive(IReadOnlyList<EvreNor.ToothPart> list, ToothPartTypeCollection toothPartTypeFilterForRecursion)
        {
            if (list == null)
                return;
            foreach (var tp in list)
                this.MergedPartSourceToothPartAddRecursive(tp, toothPartTypeFilterForRecursion);
        }
        /// <summary>
        /// Adds a toothpart to the list of tooth parts that are source data of this part, usually only called for merged parts
        /// </summary>
        /// <param name="pt"></param>
        public void MergedPartSourceToothPartAdd(EvreNor.ToothPart pt)
        {
            if (pt == null)
                return;
            if (pt == this)
                throw new Exception("MergedPartSourceToothPartAdd called on itself");
            if (this._MergedPartSourceToothParts == null)
                this._MergedPartSourceToothParts = new List<KeyValuePair<ToothPartType, WeakReference>>();

            lock (this._MergedPartSourceToothParts)
            {
                // MergedPartSourceToothPartExists locks the same list again. Monitor locks are
                // reentrant, so the nested lock on the same thread does not block.
                if (this.MergedPartSourceToothPartExists(pt))
                    return;
                this._MergedPartSourceToothParts.Add(new KeyValuePair<ToothPartType, WeakReference>(pt.PartType, new WeakReference(pt)));
            }
        }
        /// <summary>
        /// Adds a toothpart, as well as all other tooth parts that are source parts of itself, usually only called for merge parts
        /// </summary>
        /// <param name="pt"></param>
        public void MergedPartSourceToothPartAddRecursive(ToothPart pt, ToothPartTypeCollection toothPartTypeFilterForRecursion)
        {
            if (pt == null)
                return;
            MergedPartSourceToothPartAdd(pt);
            if (pt.MergedPartSourceToothParts.Count > 0)
            {
                foreach (EvreNor.ToothPart chPt in pt.MergedPartSourceToothParts)
                {
                    if (!MergedPartSourceToothPartExists(chPt) && pt != chPt && this != chPt)
                    {
                        if (toothPartTypeFilterForRecursion == null || toothPartTypeFilterForRecursion.Contains(chPt.PartType))
                            MergedPartSourceToothPartAddRecursive(chPt, toothPartTypeFilterForRecursion);
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Every instance starts with its own new token, and the token is exposed read-only.
        /// </summary>
        private JawSceneHistoryToken _JawSceneHistoryToken = JawSceneHistoryToken.NewToken;
        public JawSceneHistoryToken JawSceneHistoryToken
        {
            get
            {
                return this._JawSceneHistoryToken;
            }
        }
        /// <summary>
        /// Returns false here. Subclasses override it to ask for disposal after the part is removed
        /// from its jaw.
        /// </summary>
        public virtual bool DisposeToothPartAfterRemoveFromJaw => false;

        /// <summary>
        /// Stored as a single semicolon-separated string under "ScanPlugins". The getter splits on
        /// ';' without trimming and returns a new list each time, so callers must assign a changed
        /// list back. The setter trims spaces and semicolons from both ends of each name, drops
        /// empty names and joins the rest. For example, [" A;", "", "B"] is stored as "A;B". When
        /// nothing remains, the key is cleared to null.
        /// </summary>
        public List<string> ScanPlugins
        {
            get
            {
                string s = this.GetMeshData_String("ScanPlugins");
                if (string.IsNullOrEmpty(s))
                    return new List<string>();
                return new List<string>(s.Split(';'));
            }
            set
            {
                List<string> s = value;
                if (s == null || s.Count == 0)
                {
                    this.SetMeshData_String("ScanPlugins", null);
                    return;
                }
                string t = "";
                for (int i = 0; i < s.Count; ++i)
                {
                    string _s = s[i].Trim(' ', ';');
                    if (!string.IsNullOrEmpty(_s))
                    {
                        if (t.Length > 0)
                            t += ";";
                        t += _s;
                    }
                }
                if (string.IsNullOrEmpty(t))
                {
                    this.SetMeshData_String("ScanPlugins", null);
                    return;
                }
                this.SetMeshData_String("ScanPlugins", t);
            }
        }

        /// <summary>
        /// The duplicate test is an exact, case-sensitive match against the stored names. The
        /// setter then trims the name before storing it. Returns false for null, for empty input or
        /// when the name is already present.
        /// </summary>
        public bool ScanPluginsAdd(string pluginName)
        {
            if (string.IsNullOrEmpty(pluginName))
                return false;
            List<string> pl = this.ScanPlugins;
            if (pl.Contains(pluginName))
                return false;
            pl.Add(pluginName);
            this.ScanPlugins = pl;
            return true;
        }
        /// <summary>
        /// Returns how many names were appended. The working list grows inside the loop, so a name
        /// repeated in the input is counted once. The list is written back even when nothing was
        /// added.
        /// </summary>
        public int ScanPluginsAdd(List<string> pluginNames) 
        {
            if (pluginNames == null || pluginNames.Count == 0)
                return 0;
            int ret = 0;
            List<string> pl = this.ScanPlugins;
            foreach (string s in pluginNames)
            {
                if (!pl.Contains(s))
                {
                    pl.Add(s);
                    ret++;
                }
            }
            this.ScanPlugins = pl;
            return ret;
        }

        /// <summary>
        /// Merges another part's load-time metadata into this one, and skips null, disposed or
        /// identical parts. Scan plugins are unioned. For the crypto metadata, an empty value here
        /// takes the other part's value. An empty or identical other value leaves this value
        /// unchanged. Otherwise the two are joined, so "a" and "b" become "a;CADAddedMetaData;b".
        /// </summary>
        public void ScanPluginsAddMetaDataOnLoad(ToothPart tpAdd)
        {
            if (tpAdd == null || tpAdd.IsDisposedViewerObject || this == tpAdd)
                return;
            
            this.ScanPluginsAdd(tpAdd.ScanPlugins);

            string meta1 = this.GetMeshData_String("CryptoMetaDataOnLoad");
            string meta2 = tpAdd.GetMeshData_String("CryptoMetaDataOnLoad");

            if (string.IsNullOrEmpty(meta1))
            {
                if (string.IsNullOrEmpty(meta2))
                    return;
                this.SetMeshData_String("CryptoMetaDataOnLoad", meta2);
                return;
            }
            else
            {
                if (string.IsNullOrEmpty(meta2) || meta1.Equals(meta2))
                    return;
            }
            
            meta1 = meta1 + ";CADAddedMetaData;" + meta2;
            this.SetMeshData_String("CryptoMetaDataOnLoad", meta1);
        }


        /// <summary>
        /// Unless forced, this returns true right away when plugins are already set. Otherwise it
        /// collects every value that follows "ScanPlugin=", matched case-insensitively, up to the
        /// next ';' or the end of the text. It then overwrites ScanPlugins with what it found,
        /// which clears them when nothing matches. It returns whether any plugin was found.
        /// </summary>
        public bool ScanPluginsParseFromMetaData(bool forceEvenifScanPluginIsSet)
        {
            if(!forceEvenifScanPluginIsSet && this.ScanPlugins.Count > 0)
                return true;

            string metaData = this.GetMeshData_String("CryptoMetaDataOnLoad");
            if (string.IsNullOrEmpty(metaData))
                return false;

            List<string> scanPlugins = new List<string>();
            string st = "ScanPlugin=";
            int i = 0;
            while (i < metaData.Length - 1)
            {
                // Trace: for "X=1;ScanPlugin=Foo;scanplugin=Bar", the first match is at 4, the
                // value starts at 15 and ends at the ';' at 18, giving "Foo". The search resumes
                // at 16, finds the second key at 19 and reads "Bar" from 30 to the end.
                int j = metaData.ToLowerInvariant().IndexOf(st.ToLowerInvariant(), i, StringComparison.OrdinalIgnoreCase);
                if (j == -1)
                    break;
                j += st.Length;
                if (j >= metaData.Length - 1)
                    break;
                int k = metaData.IndexOf(';', j);
                if (k == -1)
                    k = metaData.Length;
                string plugin = metaData.Substring(j, k - j);
                if (!string.IsNullOrEmpty(plugin))
                    scanPlugins.Add(plugin);
                i = j + 1;
            }
            this.ScanPlugins = scanPlugins; 

            return scanPlugins.Count > 0;
        }

        /// <summary>
        /// The setter acts only on a real change, where null differs from both true and false. It
        /// then stores the value and raises the visibility-changed event, so setting the same value
        /// again does not notify anyone.
        /// </summary>
        public bool? IsUnregistered
        {
            get
            {
                if (this._IsUnregistered.HasValue == false)
                    return null;
                return _IsUnregistered;
            }
            set
            {
                if (this._IsUnregistered.HasValue != value.HasValue || this._IsUnregistered.GetValueOrDefault(false) != value.GetValueOrDefault(false))
                {
                    this._IsUnregistered = value;
                    this.InvokeOnVisibilityChangedEvent();
                }
            }
        }

        /// <summary>
        /// When vertex colors behave like a 2D texture, the part-type color and opacity are applied
        /// again before the base class notifies listeners.
        /// </summary>
        public override void InvokeOnUseVertexColoringChanged()
        {
            if (this.HasVertexColoringLike2DTexture)
                SetColorAndOpacityByType();

            base.InvokeOnUseVertexColoringChanged();
        }
        /// <summary>
        /// Applies the same re-coloring when a valid texture of dimension 2 or more is configured,
        /// or when vertex coloring already acts like a 2D texture.
        /// </summary>
        public override void InvokeOnTextureChannelConfigurationChanged(int textureChannelId, int textureDimensionIfKnown, bool validTextureAvailable, bool onOff)
        {
            //tooth part is 2d? Color 2d textures as part type texture
            if ((textureDimensionIfKnown >= 2 && validTextureAvailable) || this.HasVertexColoringLike2DTexture)
                SetColorAndOpacityByType();

            base.InvokeOnTextureChannelConfigurationChanged(textureChannelId, textureDimensionIfKnown, validTextureAvailable, onOff);
        }

        /// <summary>
        /// An "unregisterd" file has its IsUnregistered flag set to true and the string "Unregistered" inside the file name.
        /// </summary>
        /// <param name="checkIsUnregisteredFlag">checks also if IsUnregistered flag is true or not</param>
        /// <returns></returns>
        public bool IsUnregisteredFilename(bool checkIsUnregisteredFlag)
        {
            try
            {
                return (!checkIsUnregisteredFlag || this.IsUnregistered == true) && !string.IsNullOrEmpty(this.FileName) && (Path.GetFileNameWithoutExtension(this.FileName).ToLowerInvariant().EndsWith("-unregistered") || Path.GetFileNameWithoutExtension(this.FileName).ToLowerInvariant().EndsWith("-preregistered") || this.IsUnregisteredReSaveFileDoneOnce == true);
            }
            catch (Exception) { return false; }
        }
        /// <summary>
        /// An "unregisterd" file has its IsUnregistered flag set to true and the string "Unregistered" inside the file name.
        /// </summary>
        /// <param name="checkIsUnregisteredFlag">checks also if IsUnregistered flag is true or not</param>
        /// <returns></returns>
        public bool IsUnregisteredFilenameOrPreRegisteredOrRegistered(bool checkIsUnregisteredFlag)
        {
            try
            {
                return (!checkIsUnregisteredFlag || this.IsUnregistered == true) && !string.IsNullOrEmpty(this.FileName) && (Path.GetFileNameWithoutExtension(this.FileName).ToLowerInvariant().EndsWith("-unregistered") || Path.GetFileNameWithoutExtension(this.FileName).ToLowerInvariant().EndsWith("-preregistered") || Path.GetFileNameWithoutExtension(this.FileName).ToLowerInvariant().EndsWith("-registered") || this.IsUnregisteredReSaveFileDoneOnce == true);
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Gives an empty string when Teeth is null. Otherwise ToothList builds the display form of
        /// the numbers.
        /// </summary>
        public string ToothNumberStringForDisplay
        {
            get
            {
                string s1 = "";
                List<EvreNor.Tooth> teeth = this.Teeth;
                if(teeth != null)
                    return EvreNor.ToothList.ToothNumbersForDisplay(teeth, true);
                return s1;
            }
        }
        /// <summary>
        /// Uses the plural label key when more than one tooth is attached. Both keys receive the
        /// display tooth numbers as their format argument.
        /// </summary>
        public string ToothNumberStringForDisplayWithToothLabel
        {
            get
            {
                if(this.Teeth.Count > 1)
                    return DentalConfig.ConfigBase.Translation.StringFormat("TeethNumberHint", new object[] { ToothNumberStringForDisplay });
                return DentalConfig.ConfigBase.Translation.StringFormat("ToothNumberHint", new object[] { ToothNumberStringForDisplay });
            }
        }

        /// <summary>
        /// Same as the display string but in the form ToothList uses for file names.
        /// GetPartDescription uses it to detect numbers already in the text.
        /// </summary>
        public string ToothNumberString
        {
            get
            {
                string s1 = "";
                List<EvreNor.Tooth> teeth = this.Teeth;
                if (teeth != null)
                    return EvreNor.ToothList.ToothNumbersForFileNames(teeth, true);
                return s1;
            }
        }

        /// <summary>
        /// Reads m_Teeth directly to decide whether to add numbers. For example, a Crown part on
        /// tooth 11 whose base text is "X" gives "ToothPart[Crown&lt;11 &gt; X]".
        /// </summary>
        public override string ToString()
        {
            string unreg = base.ToString();
            string s = "ToothPart[" + this.PartType.ToString() + "<";
            if (this.m_Teeth?.Count > 0)
            {
                s += this.ToothNumberStringForDisplay;
            }
            s = s + " > " + unreg + "]";
            return s;
        }

        /// <summary>
        /// Uses the tooth's current jaw transformation, or identity when there is no tooth. With a
        /// debugger attached, jaw movement active and not locked, a missing tooth breaks into the
        /// debugger and throws instead, so callers in that case must pass a matrix.
        /// </summary>
        public void ApplyTransformationToMeshUsingJawMatrix()
        {
            Tooth t = this.Tooth;
            if (Debugger.IsAttached && t == null && IJawMovementControl.JawMovementActive != null && !IJawMovementControl.IsJawMovementLocked)
            {
                Debugger.Break();
                throw new Exception("jaw movement is currently allowed, but the tooth  is missing for current part (may lead to errors!), please always specifiy a matrix here!");
            }
            ApplyTransformationToMeshUsingJawMatrix(t == null ? Matrix4.Identity : t.CurrentJawTransformation);
        }
        /// <summary>
        /// The relative matrix of this part and its children is backed up before the mesh is
        /// transformed, so the backup holds the matrix being applied.
        /// </summary>
        public void ApplyTransformationToMeshUsingJawMatrix(DentalBaseDotNet.Matrix4 jawMatrix)
        {
            base.Backup_RelativeMatrixSetForThisAndItsChildObjects(jawMatrix);
            base.ApplyTransformationToMeshRelative(jawMatrix);
        }

        /// <summary>
        /// Returns early when MatrixToWorld is identity. The axes are updated first and read
        /// MatrixToWorld as it stands before the base mesh step runs.
        /// </summary>
        public virtual void ApplyTransformationToMeshAndToothPartAxes()
        {
            if (this.MatrixToWorld == DentalBaseDotNet.Matrix4.Identity)
                return;
            this.ApplyTransformationToToothPartAxes(true);
            base.ApplyTransformationToMesh();
        }
        /// <summary>
        /// Axes are directions: MultDirMatrix drops translation and the result is normalized again.
        /// Unset (NaN or infinite) axes stay unset. With recursion, child ToothParts in the same
        /// viewer are handled before this part. Because the identity check comes first, children
        /// are not visited when this part's own matrix is identity.
        /// </summary>
        public virtual void ApplyTransformationToToothPartAxes(bool recursiveOverChildObjects = false)
        {
            if (this.MatrixToWorld == DentalBaseDotNet.Matrix4.Identity)
                return;

            if (recursiveOverChildObjects)
            {
                List<DentalBaseDotNet.ViewerObject> childObjects = this.ChildObjects;
                if (childObjects != null && childObjects.Count > 0)
                {
                    foreach (DentalBaseDotNet.ViewerObject ch in childObjects)
                    {
                        if (ch.Viewer == this.Viewer)
                        {
                            ToothPart tp = ch as ToothPart;
                            if (tp != null)
                                tp.ApplyTransformationToToothPartAxes(true);
                        }
                    }
                }
            }

            if (!this.AxisOcclusal.isNaN_Or_Infinity)
                this.AxisOcclusal = this.MatrixToWorld.MultDirMatrix(this.AxisOcclusal).GetNormalized();
            if (!this.AxisMesial.isNaN_Or_Infinity)
                this.AxisMesial = this.MatrixToWorld.MultDirMatrix(this.AxisMesial).GetNormalized();
        }
        /// <summary>
        /// Applies an explicit matrix to the axes in the same way. NaN, infinite, zero and identity
        /// matrices are ignored, so an axis is never collapsed by a zero matrix.
        /// </summary>
        public virtual void ApplyTransformationToToothPartAxes(DentalBaseDotNet.Matrix4 mat)
        {
            if (mat.isNaN_Or_Infinity || mat.isZero || mat.isIdentity)
                return;
            if (!this.AxisOcclusal.isNaN_Or_Infinity)
                this.AxisOcclusal = mat.MultDirMatrix(this.AxisOcclusal).GetNormalized();
            if (!this.AxisMesial.isNaN_Or_Infinity)
                this.AxisMesial = mat.MultDirMatrix(this.AxisMesial).GetNormalized();
        }

        /// <summary>
        /// Gives identity when no tooth is attached, matching the fallback used by
        /// ApplyTransformationToMeshUsingJawMatrix.
        /// </summary>
        public DentalBaseDotNet.Matrix4 CurrentJawTransformation
        {
            get 
            {
                Tooth t = this.Tooth;
                if (t == null)
                    return Matrix4.Identity;
                return t.CurrentJawTransformation; 
            }
        }

        /// <summary>
        /// Returns twice the length of axis 2 of the oriented bounding box built around the given
        /// axis. For example, an axis-2 vector of length 3.5 gives 7.
        /// </summary>
        public double EstimateHeight(Vec3 axis)
        {
            OBox3 bb = this.GetBoundingBoxO_XY(axis);
            return bb.GetAxis(2).GetLength() * 2;
        }

        /// <summary>
        /// override required for components such as PackingProperties that need a functional backup / restore 
        /// </summary>
        /// <param name="MetaDataBackup"></param>
        public virtual void SetMetaDataFromBackup(Dictionary<string, object> MetaDataBackup)
        { }
        /// <summary>
        /// override required for components such as PackingProperties that need a functional backup / restore
        /// </summary>
        /// <returns></returns>
        public virtual Dictionary<string, object> GetMetaDataBackup() 
        { return null; }
        /// <summary>
        /// Allows overriding the name of the part that is displayed to the user.
        /// By default this field returns null.
        /// </summary>
        public string NameOverrideForDisplay
        {
            get
            {
                return _NameOverrideForDisplay;
            }
            // Compares by value and does nothing on an equal string. On a change, it raises the
            // property-changed notification first and then the dedicated event, if one is
            // attached.
            set
            {
                if (_NameOverrideForDisplay != value)
                {
                    _NameOverrideForDisplay = value;
                    this.OnPropertyChanged("NameOverrideForDisplay");
                    if (this.OnNameOverrideForDisplayChangedEvent != null)
                        this.OnNameOverrideForDisplayChangedEvent();
                }
            }
        }
        public string NameOverrideForDisplayOrName
        {
            get
            {
                // A null override falls back to Name. An empty string override is returned as it
                // is.
                return this.NameOverrideForDisplay ?? this.Name;
            }
        }

        public int? DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat
        {
            get
            {
                return this._DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat;
            }
        }

        /// <summary>
        /// Runs in order after a scene file is deserialized. First it does the processor
        /// old-mapping pass. Next, a debug setting clears the label-done flag so labels are
        /// computed again. Then a one-time axis restore runs for parts saved during single-tooth
        /// loading. Last comes the optional gingiva type conversion.
        /// </summary>
        public virtual void OnDeserializedSceneFile()
        {
            this._DeserializeProcessorUsedOldMappingAfterDeserialization(false);
            if (Config.ApplicationSettings.DebugLoadSceneForceGetOrUpdateOnPreparationFeatureLabelsOnScanData)
                this.ClearMeshData("UpdateOnPreparationFeatureLabelsOnScanDataDone");

            int? savedDuringLoad = this.GetMeshData_Int("SavedDuringLoadSingleToothmodelProcessorNew");
            if (savedDuringLoad.GetValueOrDefault(0) > 0)
            {
                DentalConfig.ErrorReporting.AddSessionEvent("UpdateMesialAndOcclusalAxisFromMetaDataAfterSceneLoad(" + this.Name + ")");
                // The jaw matrix is applied to the mesh before the axes are read back. The flag is
                // cleared afterwards, so a later load of the same data does not repeat the
                // restore.
                this.ApplyTransformationToMeshUsingJawMatrix();
                this.UpdateMesialAndOcclusalAxisFromMetaData(this.Tooth);
                this.ClearMeshData("SavedDuringLoadSingleToothmodelProcessorNew");
            }

            // Converts only when all of these hold: the part is gingiva, the conversion setting is
            // on, one of the listed modes is on, the create-gingiva setting equals 3, and this
            // part carries a positive "GeneratedGingivaAfterSegmentation" value. The change is
            // logged and PartType becomes GingivaSegmented.
            bool isGingiva = this.PartType == ToothPartType.Gingiva || this.PartType == ToothPartType.VirtualGingivaDesignBase;
            if (isGingiva
                && Config.ApplicationSettings.OrthoSegmentationCreateGingiva3SegmentedConvertOldSceneFiles
                && (Config.ApplicationSettings.OrthoMode || Config.ApplicationSettings.OrthoModeAllowForRestorative || Config.ApplicationSettings.SyriBexMode || Config.ApplicationSettings.PreoperativeRestorativeTreatmentPlanningMode)
                && Config.ApplicationSettings.OrthoSegmentationCreateGingiva == 3
                && this.GetMeshData_Int("GeneratedGingivaAfterSegmentation").GetValueOrDefault(0) > 0)
            {
                DentalConfig.ErrorReporting.AddSessionEvent("OrthoSegmentationCreateGingiva3SegmentedConvertOldSceneFiles(" + this.Name + ")");
                this.PartType = ToothPartType.GingivaSegmented;
            }
        }

        /// <summary>
        /// For each axis, the stored mesh-data direction comes first. If that is missing, NaN or
        /// zero and a tooth is given, it falls back to the part's current axis. If that is also
        /// invalid, it falls back to the tooth's axis, except for restorative models before
        /// adaptation, ortho plan restorative models and planned ortho teeth. A usable fallback is
        /// written back to mesh data. An axis is assigned only when the result is valid, so an
        /// invalid value never overwrites one. With a null tooth, only mesh data is used.
        /// </summary>
        public void UpdateMesialAndOcclusalAxisFromMetaData(Tooth t)
        {
            Vec3 mesial = this.GetMeshData_Direction("MesialDirection", true).GetValueOrDefault(Vec3.NaN);
            if (t != null && (mesial.isNaN_Or_Infinity || mesial.isZeroVector))
            {
                mesial = this.AxisMesial;
                if ((mesial.isNaN_Or_Infinity || mesial.isZeroVector)
                    && !ToothPartTypeCollection.RestorativeToothModelsBeforeAdaptation.Join(ToothPartTypeCollection.OrthoPlanRestorativeToothModels).Contains(this.PartType)
                    && this.PartType != ToothPartType.OrthoPlannedTooth)
                    mesial = t.AxisMesial;
                if (!mesial.isNaN_Or_Infinity && !mesial.isZeroVector)
                    this.SetMeshData_Direction("MesialDirection", mesial, true, true);
            }
            if (!mesial.isNaN_Or_Infinity && !mesial.isZeroVector)
                this.AxisMesial = mesial;

            Vec3 occlusal = this.GetMeshData_Direction("OcclusalDirection", true).GetValueOrDefault(Vec3.NaN);
            if (t != null && (occlusal.isNaN_Or_Infinity || occlusal.isZeroVector))
            {
                occlusal = this.AxisOcclusal;
                if ((occlusal.isNaN_Or_Infinity || occlusal.isZeroVector)
                    && !ToothPartTypeCollection.RestorativeToothModelsBeforeAdaptation.Join(ToothPartTypeCollection.OrthoPlanRestorativeToothModels).Contains(this.PartType)
                    && this.PartType != ToothPartType.OrthoPlannedTooth)
                    occlusal = t.AxisOcclusal;
                if (!occlusal.isNaN_Or_Infinity && !occlusal.isZeroVector)
                    this.SetMeshData_Direction("OcclusalDirection", occlusal, true, true);
            }
            if (!occlusal.isNaN_Or_Infinity && !occlusal.isZeroVector)
                this.AxisOcclusal = occlusal;
        }

        /// <summary>
        /// Writes only valid, non-zero axes. Invalid ones leave any existing stored direction
        /// untouched.
        /// </summary>
        public void StoreMesialAndOcclusalAxisToMetaData()
        {
            Vec3 mesial = this.AxisMesial;
            if (!mesial.isNaN_Or_Infinity && !mesial.isZeroVector)
                this.SetMeshData_Direction("MesialDirection", mesial, true, true);
            Vec3 occlusal = this.AxisOcclusal;
            if (!occlusal.isNaN_Or_Infinity && !occlusal.isZeroVector)
                this.SetMeshData_Direction("OcclusalDirection", occlusal, true, true);
        }

        /// <summary>
        /// Forwards to the base class. The finalizer below has an empty body.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        ~ToothPart() { }
    }
}
