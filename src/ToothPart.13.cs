/*
 * Keeps a tooth part's bookkeeping beside its mesh: weak links to the parts it was merged from,
 * scan-plugin names and load metadata kept as mesh-data strings, registration state taken from a
 * flag and from file-name suffixes, display text built from translations and tooth numbers, and
 * moving the mesh and the occlusal/mesial axes by world or jaw matrices. Merge-source links sit in
 * one list of weak references that is locked on itself, so listings skip parts that have been
 * collected, and recursive walks go on into each source part's own list. Scan plugins live only
 * under the "ScanPlugins" mesh-data key, so every add reads the list, changes it and writes it
 * back. After a scene file loads, OnDeserializedSceneFile applies one-time conversions driven by
 * mesh-data flags and application settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using GalaSoft.MvvmLight.Messaging;
using DentalConfig;
using DentalBaseDotNet;

namespace EvreNor
{
    [Serializable]
    public partial class ToothPart : ViewerObject
    {
        /// <summary>
        /// Merge sources as (part type at the time of adding, weak reference) pairs. It stays null
        /// until the first add, and every reader treats null as empty. Weak references let source
        /// parts be collected, so entries can outlive their targets.
        /// </summary>
        private List<KeyValuePair<ToothPartType, WeakReference>> _MergedPartSourceToothParts = null;
        /// <summary>
        /// Null means the registration state is unknown, which is different from false.
        /// </summary>
        private bool? _IsUnregistered = null;
        public bool? IsUnregisteredReSaveFileDoneOnce = null;
        private string _NameOverrideForDisplay = null;

        /// <summary>
        /// NonSerialized, so each freshly loaded part starts with the default value instead of a
        /// saved one.
        /// </summary>
        [NonSerialized] private bool _DeserializationProcessorUsedOldMappingAfterDeserializationDone = false;
        
        [NonSerialized] private int? _DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat = null;
        /// <summary>
        /// Read-only outside the class; after a load it holds the default null.
        /// </summary>
        public int? DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat
        {
            get
            {
                return _DeserializationProcessorUsedOldMappingAfterDeserializationSceneHadNewFormat;
            }
        }

        /// <summary>
        /// Record of the last production save. These fields aren't marked NonSerialized, so they
        /// are saved and loaded with the part.
        /// </summary>
        public ApplicationSettingsRelevantForSaveToFileForProduction LastSaveToFileForProductionOptions = null;
        public Matrix4? LastSaveFileForProductionMatrix = null;
        public DateTime? LastSaveFileForProductionTime = null;
        public string LastSaveFileForProductionHash = null;
        public string LastSaveFileForProductionHashSHA256 = null;
        public string LastSaveFileForProductionExportInfo = null;
        [NonSerialized]
        private bool _SaveToFileForProductionWasCalledAtLeastOnceInThisSession = false;
        

        /// <summary>
        /// Raises only the static production-save event, so subscribers hear about saves of every
        /// ToothPart and must use origPart and savePart to tell them apart.
        /// </summary>
        public void RaiseOnSaveToFileForProductionEvent(ToothPart origPart, ToothPart savePart, string fileName, int state)
        {
            // Make a temporary copy of the event to avoid possibility of
            // a race condition if the last subscriber unsubscribes
            // immediately after the null check and before the event is raised.
            OnSaveToFileForProductionEventHandler handler = OnSaveToFileForProductionEvent;

            // Event will be null if there are no subscribers
            if (handler != null)
            {
                // Use the() operator to raise the event.
                handler(origPart, savePart, fileName, state);
            }
        }
        /// <summary>
        /// Static and marked [field: NonSerialized], so subscriber delegates are shared by all
        /// instances and never become part of a serialized part.
        /// </summary>
        [field: NonSerialized] public static event OnSaveToFileForProductionEventHandler OnSaveToFileForProductionEvent = null;

        [field: NonSerialized] public static event OnSaveToFileForProductionEventHandler OnSaveToFileByUserEvent = null;


        /// <summary>
        /// Returns a new list with only the live targets, so callers can change it freely. Entries
        /// whose parts were collected are left out, which means Count can be lower than
        /// MergedPartSourceToothPartCountIncludingDisposedElements.
        /// </summary>
        public List<ToothPart> MergedPartSourceToothParts
        {
            get
            {
                List<ToothPart> ret = new List<ToothPart>();
                if (_MergedPartSourceToothParts != null)
                {
                    lock (_MergedPartSourceToothParts)
                    {
                        foreach (var kv in _MergedPartSourceToothParts)
                        {
                            // A collected target makes Target null and the 'as' cast keeps null,
                            // so dead entries drop out here.
                            ToothPart tp = kv.Value == null ? null : kv.Value.Target as ToothPart;
                            if (tp != null) ret.Add(tp);
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Three-state answer. Null means the type isn't a merged or saved-without-merging type, or
        /// that nothing was recorded. False comes from the not-yet-optimized list, and true from
        /// the three SLM merged types or from a stored flag of 1 or more.
        /// </summary>
        public bool? MergedPartIsSLMOptimized
        {
            get
            {
                // If PartType isn't in the collection built by joining MergedParts with
                // PartsThatAreSavedWithoutMerging, the question doesn't apply and null is
                // returned.
                if (!ToothPartTypeCollection.MergedParts.Join(ToothPartTypeCollection.PartsThatAreSavedWithoutMerging).Contains(PartType))
                    return null;
                if (ToothPartTypeCollection.MergedPartsNotYetSLMOptimized.Contains(PartType)) return false;
                
                ToothPartTypeCollection SLMOKTypes = new ToothPartTypeCollection(new ToothPartType[] {ToothPartType.MergedWaxupSLM, ToothPartType.MergedBarSLM, ToothPartType.MergedBridgeSLM });
                if (SLMOKTypes.Contains(PartType)) return true;//special parts..
                // Fallback for other merged types: a missing key gives null, and stored values of
                // 0 or below give false.
                var r = GetMeshData_Int("MergePartsSLMOptimized");
                if (r == null) return null;
                return r >= 1;
            }
        }

        /// <summary>
        /// Short form that puts the tooth number after the description, in parentheses.
        /// </summary>
        public string GetPartDescription(bool includeToothNo)
        {
            return GetPartDescription(includeToothNo, false);
        }

        /// <summary>
        /// The translated PartType name is replaced by the translated override when the override is
        /// neither null nor empty. Tooth numbers are added only when there are teeth and the text
        /// doesn't already contain them in file-name form. For example, with teeth 11 and 12 the
        /// result is "&lt;name&gt; (…)", or "…: &lt;name&gt;" when ShowToothNumberFirst is true.
        /// Null counts as false.
        /// </summary>
        public string GetPartDescription(bool includeToothNo, bool? ShowToothNumberFirst)
        {
            
            string s = ConfigBase.Translation[PartType.ToString()];
            if (!string.IsNullOrEmpty(NameOverrideForDisplay))
                s = ConfigBase.Translation[NameOverrideForDisplay];
            if (includeToothNo && (Teeth.Count > 0))
            {
                string stmp = ToothNumberStringForDisplay;
                // The check uses ToothNumberString, the file-name form, so a translated override
                // that already carries the numbers in that form doesn't get them twice.
                if (!string.IsNullOrWhiteSpace(stmp) && !s.Contains(ToothNumberString))
                {
                    if (ShowToothNumberFirst == true)
                        s = stmp + ": " + s;
                    else
                    {
                        s += " (";
                        s += stmp + ")";
                    }

                }
            }
            return s;
        }

        /// <summary>
        /// Counts every stored entry, including those whose targets were collected, so it can be
        /// larger than MergedPartSourceToothParts.Count.
        /// </summary>
        public int MergedPartSourceToothPartCountIncludingDisposedElements
        {
            get
            {
                if (_MergedPartSourceToothParts == null) return 0;
                return _MergedPartSourceToothParts.Count;
            }
        }

        /// <summary>
        /// Empties the list but keeps the list object, so the lock object stays the same for other
        /// threads.
        /// </summary>
        public void MergedPartSourceToothPartClear()
        {
            if (_MergedPartSourceToothParts == null) return;
            lock (_MergedPartSourceToothParts)
                _MergedPartSourceToothParts.Clear();
        }

        /// <summary>
        /// Compares by reference with live targets only. An entry whose part was collected never
        /// matches, even if it once pointed to tp.
        /// </summary>
        public bool MergedPartSourceToothPartExists(ToothPart tp)
        {
            if (tp == null) return false;
            if (_MergedPartSourceToothParts == null) return false;
            lock (_MergedPartSourceToothParts)
                foreach (var kv in _MergedPartSourceToothParts)
                {
                    ToothPart t = kv.Value == null ? null : kv.Value.Target as ToothPart;
                    if (t != null && t == tp) return true;
                }
            return false;
        }
        /// <summary>
        /// Collects the entries whose stored type (the key recorded at add time, not the part's
        /// current type) is in tpt. With recursively set, it also walks into each live source's own
        /// sources and merges their matches in. An empty or null tpt returns an empty list at once.
        /// </summary>
        public List<KeyValuePair<ToothPartType, WeakReference>> MergedPartSourceToothPartsGetByType(ToothPartTypeCollection tpt, bool recursively)
        {
            List<KeyValuePair<ToothPartType, WeakReference>> ret = new List<KeyValuePair<ToothPartType, WeakReference>>();
            if (tpt == null || tpt.Count == 0) return ret;
            if (_MergedPartSourceToothParts == null) return ret;
            lock (_MergedPartSourceToothParts)
            {
                foreach (var kv in _MergedPartSourceToothParts)
                {
                    if (tpt.Contains(kv.Key))
                        ret.Add(kv);
                    if (recursively)
                    {
                        var wref = kv.Value;
                        if (wref != null)
                        {
                            // The source may be collected between checks, so Target is read once
                            // into a local.
                            ToothPart tpwrefTarget = wref.Target as ToothPart; //wref.Target could be disposed further...
                            if (tpwrefTarget != null)
                            {
                                List<ToothPart> mps = tpwrefTarget.MergedPartSourceToothParts;
                                if (mps != null && mps.Count > 0)
                                {
                                    foreach (ToothPart tp2 in mps)
                                    {
                                        // Skips this part when it shows up as a source of its own
                                        // source, which would otherwise recurse back into the list
                                        // that is locked here.
                                        if (tp2 != this)
                                        {
                                            // Skips a source whose target is already in the
                                            // result, so shared or circular merge chains are not
                                            // walked twice.
                                            if (!ret.Any(q => q.Value.Target == tp2))
                                            {
                                                var tps = tp2.MergedPartSourceToothPartsGetByType(tpt, recursively);
                                                if (tps != null)
                                                {
                                                    foreach (var x in tps)
                                                    {
                                                        // Adds a nested match only when no entry with the
                                                        // same type points to the same WeakReference or to
                                                        // the same target. A part reached through two chains
                                                        // is therefore listed once.
                                                        if (!ret.Any(q => x.Key == q.Key && (q.Value == x.Value || q.Value.Target == x.Value.Target)))
                                                        {
                                                            ret.Add(x);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Adds each part directly, without following its own sources. Nulls and parts already
        /// present are skipped by MergedPartSourceToothPartAdd.
        /// </summary>
        public void MergedPartSourceToothPartsAddList(IReadOnlyList<ToothPart> list)
        {
            if (list == null) return;
            foreach (ToothPart tp in list)
            {
                MergedPartSourceToothPartAdd(tp);
            }
        }
        /// <summary>
        /// Recursive version of the list add; the filter applies only below each listed part, never
        /// to the listed part itself.
        /// </summary>
        public void MergedPartSourceToothPartsAddListRecursive(IReadOnlyList<ToothPart> list, ToothPartTypeCollection toothPartTypeFilterForRecursion)
        {
            if (list == null) return;
            foreach (ToothPart tp in list)
            {
                MergedPartSourceToothPartAddRecursive(tp, toothPartTypeFilterForRecursion);
            }
        }
        /// <summary>
        /// Adding null does nothing, adding itself throws, and a part that is already present (same
        /// live reference) is ignored. The key is the part's type at this moment and doesn't follow
        /// later type changes.
        /// </summary>
        public void MergedPartSourceToothPartAdd(ToothPart pt)
        {
            if (pt == null) return;
            if (pt == this) throw new Exception("MergedPartSourceToothPartAdd called on itself");
            if (_MergedPartSourceToothParts == null)
                _MergedPartSourceToothParts = new List<KeyValuePair<ToothPartType, WeakReference>>();
            lock (_MergedPartSourceToothParts)
            {
                // MergedPartSourceToothPartExists takes the same lock again. Monitor locks are
                // reentrant, so the nested lock on the same thread doesn't block.
                if (MergedPartSourceToothPartExists(pt)) return;
                _MergedPartSourceToothParts.Add(new KeyValuePair<ToothPartType, WeakReference>(pt.PartType, new WeakReference(pt)));
            }
        }
        /// <summary>
        /// Adds pt and then, depth-first, every source of pt whose type passes the filter (a null
        /// filter lets all types pass). The Exists check and the pt and this tests stop cycles: a
        /// part already linked is neither added again nor walked into again.
        /// </summary>
        public void MergedPartSourceToothPartAddRecursive(ToothPart pt, ToothPartTypeCollection toothPartTypeFilterForRecursion)
        {
            if (pt == null) return;
            MergedPartSourceToothPartAdd(pt);
            if (pt.MergedPartSourceToothParts.Count > 0)
            {
                foreach (ToothPart tp2 in pt.MergedPartSourceToothParts)
                {
                    if (!MergedPartSourceToothPartExists(tp2) && pt != tp2 && this != tp2)
                    {
                        if (toothPartTypeFilterForRecursion == null || toothPartTypeFilterForRecursion.Contains(tp2.PartType))
                            MergedPartSourceToothPartAddRecursive(tp2, toothPartTypeFilterForRecursion);
                    }
                }
            }
        }

        /// <summary>
        /// Each instance gets its own token when created; only a getter is exposed.
        /// </summary>
        private JawSceneHistoryToken _JawSceneHistoryToken = JawSceneHistoryToken.NewToken;

        public JawSceneHistoryToken JawSceneHistoryToken
        {
            get
            {
                return _JawSceneHistoryToken;
            }
        }


        /// <summary>
        /// Base parts report false; subclasses can override this to request disposal after removal
        /// from the jaw.
        /// </summary>
        public virtual bool DisposeToothPartAfterRemoveFromJaw
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Stored as one ';'-joined mesh-data string; the getter builds a fresh list on every call,
        /// so changing it has no effect until it is assigned back.
        /// </summary>
        public List<string> ScanPlugins
        {
            get
            {
                string s = GetMeshData_String("ScanPlugins");
                if (string.IsNullOrEmpty(s)) return new List<string>();
                return new List<string>(s.Split(';'));
            }
            set
            {
                var l = value;
                // A null or empty list removes the key instead of storing an empty string.
                if (l == null || l.Count == 0) { SetMeshData_String("ScanPlugins", null); return; }
                string s = "";
                for (int i = 0; i < l.Count; i++)
                {
                    // Strips spaces and semicolons at both ends, so names can't break the ';'
                    // separation. For example ["A ", ";B", "", "C;"] is stored as "A;B;C".
                    string q = l[i].Trim(' ', ';');
                    if (!string.IsNullOrEmpty(q))
                    {
                        if (s.Length > 0) s += ";";
                        s += q;
                    }
                }
                if (string.IsNullOrEmpty(s))
                {
                    SetMeshData_String("ScanPlugins", null); return;
                }
                SetMeshData_String("ScanPlugins", s);
            }
        }

        /// <summary>
        /// Returns false for an empty name or one already present (case-sensitive); otherwise it
        /// adds the name and writes the list back.
        /// </summary>
        public bool ScanPluginsAdd(string pluginName)
        {
            if (string.IsNullOrEmpty(pluginName)) return false;
            var l = ScanPlugins;
            if (l.Contains(pluginName)) return false;
            l.Add(pluginName);
            ScanPlugins = l;
            return true;
        }

        /// <summary>
        /// Returns how many names were new. The working list grows as the loop runs, so a name
        /// repeated in the input is counted and added only once.
        /// </summary>
        public int ScanPluginsAdd(List<string> pluginNames)
        {
            if (pluginNames == null || pluginNames.Count == 0) return 0;
            int count = 0;
            var l = ScanPlugins;
            foreach (string s in pluginNames)
            {           
                if (l.Contains(s)) continue;
                l.Add(s); count++;
            }
            ScanPlugins = l;
            return count;
        }
        /// <summary>
        /// Folds another part's plugins and load metadata into this part, which is used when parts
        /// are combined. A null, disposed or identical source does nothing.
        /// </summary>
        public void ScanPluginsAddMetaDataOnLoad(ToothPart tpAdd)
        {
            if (tpAdd == null || tpAdd.IsDisposedViewerObject || this == tpAdd) return;
            this.ScanPluginsAdd(tpAdd.ScanPlugins);

            string s1 = this.GetMeshData_String("CryptoMetaDataOnLoad");
            string s2 = tpAdd.GetMeshData_String("CryptoMetaDataOnLoad");

            // If this part has no metadata, the other part's metadata is copied as it is, or
            // nothing happens when that is empty too.
            if (string.IsNullOrEmpty(s1))
            {
                if (string.IsNullOrEmpty(s2)) return;
                this.SetMeshData_String("CryptoMetaDataOnLoad", s2);
                return;
            }
            else
            {
                if (string.IsNullOrEmpty(s2) || s1.Equals(s2)) return;
            }

            // Both sides present and different: they are joined with a marker, for example "A" and
            // "B" become "A;CADAddedMetaData;B". Equal strings are not joined, so the same
            // metadata isn't doubled.
            s1 = s1 + ";" + "CADAddedMetaData" + ";" + s2;
            
            this.SetMeshData_String("CryptoMetaDataOnLoad", s1);
            return;
        }

        /// <summary>
        /// Returns true straight away when plugins are already set, unless forced. Otherwise it
        /// rebuilds ScanPlugins from every "ScanPlugin=" entry in the load metadata and reports
        /// whether any were found.
        /// </summary>
        public bool ScanPluginsParseFromMetaData(bool forceEvenifScanPluginIsSet)
        {
            if (!forceEvenifScanPluginIsSet && this.ScanPlugins.Count > 0) { return true; }
            string s = this.GetMeshData_String("CryptoMetaDataOnLoad");
            if (string.IsNullOrEmpty(s)) return false;
            List<string> l = new List<string>();
            string sp = "ScanPlugin=";
            for (int i = 0; i < s.Length - 1;)
            {
                // The key is matched case-insensitively, but the value is cut from the original
                // string, so its case is kept. For example "x=1;scanplugin=Foo;ScanPlugin=Bar"
                // gives ["Foo", "Bar"].
                int k = s.ToLowerInvariant().IndexOf(sp.ToLowerInvariant(), i);
                if (k < 0) break;
                k += sp.Length;
                if (k >= (s.Length - 1)) break;
                int k2 = s.IndexOf(";", k);
                // A value with no ';' after it runs to the end of the string.
                if (k2 < 0) k2 = s.Length;
                string plugin = s.Substring(k, k2 - k);
                if (!string.IsNullOrEmpty(plugin)) l.Add(plugin);
                // The search goes on one character past the start of the value, so the next key is
                // found even when the value is empty.
                i = k + 1;
            }
            // The list is written back even when it is empty, which removes any ScanPlugins value
            // already stored.
            this.ScanPlugins = l;
            return (l.Count > 0);
        }


        public bool? IsUnregistered
        {
            get
            {
                if (_IsUnregistered == null) return null;
                return _IsUnregistered;
            }
            set
            {
                // Counts as a change when only one side is null, or when both values differ with
                // null read as false. For example null to false fires, but false to false does
                // not. Only a change updates the field and raises the visibility event.
                if ((_IsUnregistered != null) != (value != null) || (_IsUnregistered.GetValueOrDefault(false) != value.GetValueOrDefault(false)))
                {
                    _IsUnregistered = value; this.InvokeOnVisibilityChangedEvent();
                }
            }
        }
        public override void InvokeOnUseVertexColoringChanged()
        {
            // Vertex coloring that behaves like a 2D texture changes how the part should be
            // colored, so the type-based color and opacity are set again before the base
            // notification.
            if (this.HasVertexColoringLike2DTexture)
            {
                SetColorAndOpacityByType(); 
            }
            base.InvokeOnUseVertexColoringChanged();
        }
        public override void InvokeOnTextureChannelConfigurationChanged(int textureChannelId, int textureDimensionIfKnown, bool validTextureAvailable, bool onOff)
        {
            // Recolors when a valid texture with two or more dimensions is available, or when
            // vertex coloring acts like a 2D texture.
            if ((textureDimensionIfKnown >= 2) && validTextureAvailable || this.HasVertexColoringLike2DTexture)
            {
                SetColorAndOpacityByType(); 
            }
            base.InvokeOnTextureChannelConfigurationChanged(textureChannelId, textureDimensionIfKnown, validTextureAvailable, onOff);
        }

        /// <summary>
        /// True when the file name without extension ends in "-unregistered" or "-preregistered"
        /// (any case), or when an unregistered re-save was flagged. With checkIsUnregisteredFlag
        /// set, the IsUnregistered flag must also be true. For example "Upper-Unregistered.stl"
        /// matches. Any exception, such as one from parsing the path, gives false.
        /// </summary>
        public bool IsUnregisteredFilename(bool checkIsUnregisteredFlag)
        {
            try
            {
                if (!checkIsUnregisteredFlag || this.IsUnregistered == true)
                {
                    if (!string.IsNullOrEmpty(FileName))
                    {
                        if (Path.GetFileNameWithoutExtension(FileName).ToLowerInvariant().EndsWith("-unregistered")
                            || Path.GetFileNameWithoutExtension(FileName).ToLowerInvariant().EndsWith("-preregistered")
                            || this.IsUnregisteredReSaveFileDoneOnce == true)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Same test as IsUnregisteredFilename, but also accepts the "-registered" suffix.
        /// </summary>
        public bool IsUnregisteredFilenameOrPreRegisteredOrRegistered(bool checkIsUnregisteredFlag)
        {
            try
            {
                if (!checkIsUnregisteredFlag || this.IsUnregistered == true)
                {
                    if (!string.IsNullOrEmpty(FileName))
                    {
                        if (Path.GetFileNameWithoutExtension(FileName).ToLowerInvariant().EndsWith("-unregistered")
                            || Path.GetFileNameWithoutExtension(FileName).ToLowerInvariant().EndsWith("-preregistered")
                            || Path.GetFileNameWithoutExtension(FileName).ToLowerInvariant().EndsWith("-registered")
                            || this.IsUnregisteredReSaveFileDoneOnce == true)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns "" when Teeth is null; otherwise the display form of the tooth numbers.
        /// </summary>
        public string ToothNumberStringForDisplay
        {
            get
            {
                string ret = "";
                var tl = Teeth;
                if (tl != null)
                    return ToothList.ToothNumbersForDisplay(tl, true);
                return ret;
            }
        }
        public string ToothNumberStringForDisplayWithToothLabel
        {
            get
            {
                // More than one tooth selects the plural translation key; one or zero teeth use
                // the singular key.
                if (Teeth.Count > 1)
                    return ConfigBase.Translation.StringFormat("TeethNumberHint", ToothNumberStringForDisplay);
                return ConfigBase.Translation.StringFormat("ToothNumberHint", ToothNumberStringForDisplay);
            }
        }
        /// <summary>
        /// File-name form of the tooth numbers, or "" when Teeth is null. GetPartDescription uses
        /// it to detect numbers that are already in the text.
        /// </summary>
        public string ToothNumberString
        {
            get
            {
                string ret = "";
                var tl = Teeth;
                if(tl!=null)
                    return ToothList.ToothNumbersForFileNames(tl, true);
                return ret;
            }
        }

        /// <summary>
        /// Gives, for example, "ToothPart[Crown&lt;11 &gt; base-text]". The null-conditional check
        /// on m_Teeth leaves the numbers out when the list is null or empty.
        /// </summary>
        public override string ToString()
        {
            string s = base.ToString();
            string s2 = "ToothPart[" + PartType.ToString() + "<";
            if (this.m_Teeth?.Count > 0)
                s2 += this.ToothNumberStringForDisplay;
            s2 += " > " + s + "]";
            return s2;
        }

        /// <summary>
        /// w/o any check of jaw movement activation. 
        /// Use only for 1-on-1 mesh prepatrion operations and not on temporary or already merged files!
        /// </summary>
        public void ApplyTransformationToMeshUsingJawMatrix()
        {
            // Without a tooth the identity matrix is used. When a debugger is attached and jaw
            // movement is active and unlocked, it stops and throws instead, because identity may
            // not be the right jaw pose.
            var t = this.Tooth;
            if (t == null && Debugger.IsAttached)
            {
                if (IJawMovementControl.JawMovementActive != null && !IJawMovementControl.IsJawMovementLocked)
                {
                    Debugger.Break();
                    throw new Exception("jaw movement is currently allowed, but the tooth  is missing for current part (may lead to errors!), please always specifiy a matrix here!");
                }
            }
            this.ApplyTransformationToMeshUsingJawMatrix(t?.CurrentJawTransformation ?? Matrix4.Identity);
        }
        /// <summary>
        /// w/o any check of jaw movement activation. 
        /// Use only for 1-on-1 mesh prepatrion operations and not on temporary or already merged files!
        /// </summary>
        public void ApplyTransformationToMeshUsingJawMatrix(Matrix4 jawMatrix)
        {
            // The relative matrix for this part and its children is backed up before the mesh is
            // changed, so the backup describes the transform being applied.
            this.Backup_RelativeMatrixSetForThisAndItsChildObjects(jawMatrix);
            this.ApplyTransformationToMeshRelative(jawMatrix);
        }


        public virtual void ApplyTransformationToMeshAndToothPartAxes()
        {
            // Identity means there is nothing to apply. Axes are moved first, recursively, and
            // then the mesh.
            if (MatrixToWorld == Matrix4.Identity) return; //we are already pre-transformed to world anyway
            ApplyTransformationToToothPartAxes(true);
            ApplyTransformationToMesh();
        }
        /// <summary>
        /// apply if you modify mesh in scene view..
        /// but not for mesh-edit
        /// </summary>
        public virtual void ApplyTransformationToToothPartAxes(bool recursiveOverChildObjects=false)
        {
            // Each child repeats this check with its own MatrixToWorld, so a child at identity is
            // skipped even when its parent is transformed.
            if (MatrixToWorld == Matrix4.Identity) return; //we are already pre-transformed to world anyway

            if (recursiveOverChildObjects == true)
            {
                var childs = this.ChildObjects;
                if (childs != null && childs.Count > 0)
                {
                    foreach (var vo1 in childs)
                    {
                        // Only children in the same viewer are updated.
                        if (vo1.Viewer != this.Viewer) continue;
                        var tp1 = vo1 as ToothPart;
                        if (tp1 != null)
                            tp1.ApplyTransformationToToothPartAxes(true);
                    }
                }
            }

            // Axes still at their NaN default are treated as unset and left as they are. Set axes
            // are rotated as directions and normalized again, so a scaled matrix still gives
            // unit-length axes.
            if (!AxisOcclusal.isNaN_Or_Infinity)
            {
                AxisOcclusal = MatrixToWorld.MultDirMatrix(AxisOcclusal).GetNormalized();
            }
            if (!AxisMesial.isNaN_Or_Infinity)
            {
                AxisMesial = MatrixToWorld.MultDirMatrix(AxisMesial).GetNormalized();
            }            
        }

        /// <summary>
        ///  not reversable, w/o check isidentity, isnan, iszero if you only want to apply the rotation part of the matrix or scaling
        /// </summary>
        /// <param name="mat">mat</param>
        public virtual void ApplyTransformationToToothPartAxes(Matrix4 mat)
        {
            // Unlike the overload above, this one takes any matrix and skips only invalid, zero or
            // identity matrices. Its changes to the axes can't be undone.
            if (mat.isNaN_Or_Infinity || mat.isZero || mat.isIdentity) return;

            if (!AxisOcclusal.isNaN_Or_Infinity)
            {
                AxisOcclusal = mat.MultDirMatrix(AxisOcclusal).GetNormalized();
            }
            if (!AxisMesial.isNaN_Or_Infinity)
            {
                AxisMesial = mat.MultDirMatrix(AxisMesial).GetNormalized();
            }
        }
        
        /// <summary>
        /// Identity when the part has no tooth, so callers can always multiply by it.
        /// </summary>
        public Matrix4 CurrentJawTransformation
        {
            get
            {                
                var t = this.Tooth;
                if (t == null) return Matrix4.Identity;
                return t.CurrentJawTransformation;
            }
        }


        /// <summary>
        /// Estimated height over bounding box o_xy.<para/>
        /// Please check if it's better to use GetHeightOnCusp() or CalculateOcclusalSizeAndHeight() instead!
        /// </summary>
        /// <param name="axis"></param>
        /// <returns></returns>
        public double EstimateHeight(Vec3 axis)
        {
            // Twice the length of the axis vector at index 2 of the bounding box built by
            // GetBoundingBoxO_XY for this axis.
            return this.GetBoundingBoxO_XY(axis).GetAxis(2).GetLength() * 2;
        }
        

        /// <summary>
        /// No-op in the base class; together with GetMetaDataBackup returning null, base parts have
        /// no metadata to back up or restore.
        /// </summary>
        public virtual void SetMetaDataFromBackup(Dictionary<string, object> MetaDataBackup)
        {
        }
        public virtual Dictionary<string, object> GetMetaDataBackup()
        {
            return null;
        }

        public string NameOverrideForDisplay
        {
            get
            {
                return _NameOverrideForDisplay;
            }
            set
            {
                _NameOverrideForDisplay = value;
            }
        }

        /// <summary>
        /// Only null falls back to Name; an empty override is returned as "", while
        /// GetPartDescription treats an empty override as absent.
        /// </summary>
        public string NameOverrideForDisplayOrName
        {
            get
            {
                return NameOverrideForDisplay ?? Name;
            }
        }


        /// <summary>
        /// NonSerialized, so the counter starts at zero in every new instance and after a load.
        /// </summary>
        [NonSerialized]
        private int m_OnToothPartMeshModifiedInvokedCounter = 0;


        /// <summary>
        /// Only forwards to the base class; ToothPart frees nothing of its own here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        ~ToothPart()
        {
        }


        public string ObjectID = "";

        // Constructor, deserialiser
        public ToothPart(Scene scene)
            : base(scene)
        { }

        /// <summary>
        /// Axes start as NaN, which every axis method here reads as "not set" and skips.
        /// </summary>
        private List<Tooth> m_Teeth = new List<Tooth>();
        private Vec3 m_AxisOcclusal = Vec3.NaN;
        private Vec3 m_AxisMesial = Vec3.NaN;

        /// <summary>
        /// Post-load steps for each part. First a key can be cleared by a debug setting, so the
        /// labeling step runs again. Then a part saved mid-load has its jaw transform applied and
        /// its axes restored from metadata, after which the marker is cleared so this happens only
        /// once. Last, older generated gingiva is retyped as segmented gingiva when the conversion
        /// settings ask for it.
        /// </summary>
        public virtual void OnDeserializedSceneFile()
        {
            _DeserializeProcessorUsedOldMappingAfterDeserialization(false);
            if (Config.ApplicationSettings.DebugLoadSceneForceGetOrUpdateOnPreparationFeatureLabelsOnScanData)
            {
                this.ClearMeshData("UpdateOnPreparationFeatureLabelsOnScanDataDone");
            }

            int? SavedDuringLoadSingleToothmodelProcessorNew = this.GetMeshData_Int("SavedDuringLoadSingleToothmodelProcessorNew");
            if (SavedDuringLoadSingleToothmodelProcessorNew.GetValueOrDefault(0) > 0)
            {
                ErrorReporting.AddSessionEvent("UpdateMesialAndOcclusalAxisFromMetaDataAfterSceneLoad(" + Name + ")");
                // The jaw matrix is applied before the axes are read from metadata, so the stored
                // directions replace any axes that the transform would have moved.
                ApplyTransformationToMeshUsingJawMatrix();
                var t = this.Tooth;
                UpdateMesialAndOcclusalAxisFromMetaData(t);
                // Removing the marker keeps a later load or save from applying the transform a
                // second time.
                ClearMeshData("SavedDuringLoadSingleToothmodelProcessorNew");
            }

            //old file support,        special orthoo gingiva for 4-seg older files support:
            if (this.PartType == ToothPartType.Gingiva || this.PartType == ToothPartType.VirtualGingivaDesignBase)
            {
                if (Config.ApplicationSettings.OrthoSegmentationCreateGingiva3SegmentedConvertOldSceneFiles
                    && (Config.ApplicationSettings.OrthoMode || Config.ApplicationSettings.OrthoModeAllowForRestorative || Config.ApplicationSettings.SyriBexMode || Config.ApplicationSettings.PreoperativeRestorativeTreatmentPlanningMode)
                    && Config.ApplicationSettings.OrthoSegmentationCreateGingiva == 3
                    && this.GetMeshData_Int("GeneratedGingivaAfterSegmentation") > 0)
                {
                    ErrorReporting.AddSessionEvent("OrthoSegmentationCreateGingiva3SegmentedConvertOldSceneFiles(" + Name + ")");
                    this.PartType = ToothPartType.GingivaSegmented;                    
                }
            }
        }

        /// <summary>
        /// Takes the occlusal and mesial axis from the meta data; if missing there, they are taken from the tooth and stored in the meta data.
        /// </summary>
        /// <param name="t"></param>
        public void UpdateMesialAndOcclusalAxisFromMetaData(Tooth t)
        {
            // For each axis, a stored direction is used when valid. Otherwise the tooth's axis is
            // stored and used. With no tooth and no valid stored value, the part's axis is left
            // unchanged, and a NaN or zero tooth axis is stored but not assigned.
            Vec3 tmpv = this.GetMeshData_Direction("MesialDirection", true).GetValueOrDefault(Vec3.NaN);
            if (t != null)
            {
                if (tmpv.isNaN_Or_Infinity || tmpv.isZeroVector)
                    this.SetMeshData_Direction("MesialDirection", tmpv = t.AxisMesial, true, true);
            }
            if (!tmpv.isNaN_Or_Infinity && !tmpv.isZeroVector)
                this.AxisMesial = tmpv;

            tmpv = this.GetMeshData_Direction("OcclusalDirection", true).GetValueOrDefault(Vec3.NaN);
            if (t != null)
            {
                if (tmpv.isNaN_Or_Infinity || tmpv.isZeroVector)
                    this.SetMeshData_Direction("OcclusalDirection", tmpv = t.AxisOcclusal, true, true);
            }
            if (!tmpv.isNaN_Or_Infinity && !tmpv.isZeroVector)
                this.AxisOcclusal = tmpv;
        }

        /// <summary>
        /// Writes only valid, non-zero axes, so an unset NaN axis never overwrites stored metadata.
        /// </summary>
        public void StoreMesialAndOcclusalAxisToMetaData()
        {
            Vec3 tmpv = this.AxisMesial;
            if (!tmpv.isNaN_Or_Infinity && !tmpv.isZeroVector)
                this.SetMeshData_Direction("MesialDirection", tmpv, true, true);
            tmpv = this.AxisOcclusal;
            if (!tmpv.isNaN_Or_Infinity && !tmpv.isZeroVector)
                this.SetMeshData_Direction("OcclusalDirection", tmpv, true, true);
        }

        private Dictionary<string, int> m_ProcessorsUsedTypeStrings = new Dictionary<string, int>();

        private JawSceneHistoryToken _WasCreatedByEngineInformation = JawSceneHistoryToken.NewToken;

        private Dictionary<System.Type, int> m_ProcessorsUsed = null;
        private LibraryPartInfoNS.LibraryPartInfo m_LibraryPartInfo = null;
        
        /// <summary>
        /// Static, so a single table serves every ToothPart; it starts as null.
        /// </summary>
        private static Dictionary<ToothPartType, double> m_RenderPriorities = null;
        private static Dictionary<ToothPartType, double> m_RenderOffsets = null;
        private ToothPartType m_PartType;

        /// <summary>
        /// P/Invoke binding to the Win32 CreateFile function in kernel32 under a local name.
        /// Unicode strings are passed, and SetLastError lets Marshal.GetLastWin32Error report why a
        /// call failed. The SafeFileHandle result closes the handle when it is disposed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        private static extern Microsoft.Win32.SafeHandles.SafeFileHandle ToothTesterCF(string lpFileName, uint dwDesiredAccess, uint dwShareMode, UIntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
        private static HashSet<System.Reflection.Assembly> _procasms;
    }
}
