/*
 * Holds one surgical guide's kit selection: the sleeve, the kit data, an optional drill protocol
 * and the loaded tissue punch, drill, implant driver and drill handle. With a drill protocol, the
 * component getters return their backing fields, checked by Trace.Assert against the current
 * protocol step when Viewer.CustomerID is 0; without one, Drill and DrillHandle fall back to kit
 * components that match the sleeve position's keywords. UpdateToolAndHandleInScene compares each
 * backing field with its getter result and moves components on the sleeve's tooth.
 * GetPreviewPartInfos gathers preview part infos keyed by type, filling gaps from fallback
 * sources. After deserialization, old flat kit fields are folded into a Kit, and the computed
 * drill and handle are pinned to the tooth.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DentalBaseDotNet;
using EvreNor.LibraryPartInfoNS;

namespace EvreNor.SurgicalGuide
{
    [Serializable]
    public class SurgicalGuideConfiguration
    {
        /// <summary>
        /// These backing fields hold what was set or loaded. The Drill and DrillHandle getters may
        /// ignore them and return a kit-derived component instead, so a field and its property can
        /// differ.
        /// </summary>
        private TissuePunch _loadedTissuePunch;
        private Drill _loadedDrill;
        private ImplantDriver _loadedImplantDriver;
        private DrillHandle _loadedDrillHandle;
        private DrillProtocol _drillProtocol;

        public Sleeve Sleeve { get; set; }


        /// <summary>
        /// This is null whenever no kit is set.
        /// </summary>
        public string SurgicalKitKeyword => SurgicalKitData?.KitKeyword;

        public Kit SurgicalKitData { get; set; }

        public TissuePunch TissuePunch
        {
            get
            {
                // The protocol keyword is read only to decide whether to run the assertion; the
                // returned value is always the backing field.
                var tissuePunchKeyword = DrillProtocol?.CurrentProtocolStep?.TissuePunchIdentifier;
                if (_loadedTissuePunch != null && tissuePunchKeyword != null &&
                    Viewer.CustomerID == 0)
                {
                    Trace.Assert(string.Equals(tissuePunchKeyword, _loadedTissuePunch.CAMDescriptorForSelected),
                        "The tissue punch from the selected protocol doesn't match with the one from the backing field");
                }

                return _loadedTissuePunch;
            }
            set => _loadedTissuePunch = value;
        }

        /// <summary>
        /// Built once by reflection from every public property whose type implements
        /// ILibraryDataForDentalScene, excluding DrillProtocol. A new public property of such a
        /// type is therefore picked up by preview collection automatically. The count also serves
        /// as a capacity hint.
        /// </summary>
        private static readonly List<PropertyInfo> _allComponentProperties =
            typeof(SurgicalGuideConfiguration)
                .GetProperties()
                .Where(prop =>
                    typeof(ILibraryDataForDentalScene).IsAssignableFrom(prop.PropertyType) &&
                    prop.PropertyType != typeof(DrillProtocol))
                .ToList();

        #region KitComponents

        public Drill Drill
        {
            get
            {
                // When a protocol is present, no kit lookup is done; the backing field is returned
                // as set.
                if (DrillProtocol != null) //For Nexus and later
                {
                    var drillKeyword = DrillProtocol.CurrentProtocolStep?.DrillIdentifier;
                    if (_loadedDrill != null && drillKeyword != null &&
                        Viewer.CustomerID ==
                        0)
                    {
                        Trace.Assert(string.Equals(drillKeyword, _loadedDrill.CAMDescriptorForSelected),
                            "The drill from the selected protocol doesn't match with the one from the backing field");
                    }

                    return _loadedDrill;
                }
                else
                {
                    // Without a protocol, the loaded drill is kept only while its length keyword
                    // equals the sleeve position's. If the sleeve position's DrillLengthKeyword
                    // changes after loading, the loaded drill is skipped and a compatible drill is
                    // looked up in the kit instead.
                    if (_loadedDrill != null && SurgicalKitData != null && Sleeve?.SleevePosition != null &&
                        Sleeve.SleevePosition.DrillLengthKeyword == _loadedDrill.DrillLengthKeyword)
                    {
                        return _loadedDrill;
                    }
                    else if (SurgicalKitData == null)
                    {
                        return null;
                    }
                    else if (SurgicalKitData.HasDrills && Sleeve?.SleevePosition != null && 
                        Sleeve.SleevePosition.DrillLengthKeywordSpecified)
                    {
                        // This is reached only when the kit has drills and the sleeve position
                        // specifies a drill length keyword; otherwise the result is null.
                        return SurgicalKitData.GetCompatibleDrill(Sleeve);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            // The setter only stores the field; on the protocol-less path the getter can still
            // return a different drill.
            set => _loadedDrill = value;
        }
        public ImplantDriver ImplantDriver
        {
            get
            {
                var implantDriverKeyword = DrillProtocol?.CurrentProtocolStep?.ImplantDriverIdentifier;
                if (_loadedImplantDriver != null && implantDriverKeyword != null &&
                    Viewer.CustomerID == 0)
                {
                    // The assertion compares the descriptor of the protocol step's ImplantDriver
                    // object, not the identifier keyword that gates the check.
                    Trace.Assert(
                        string.Equals(DrillProtocol?.CurrentProtocolStep?.ImplantDriver?.CAMDescriptorForSelected,
                            _loadedImplantDriver.CAMDescriptorForSelected),
                        "The implant driver from the selected protocol doesn't match with the one from the backing field");
                }

                return _loadedImplantDriver;
            }
            set => _loadedImplantDriver = value;
        }
        public DrillHandle DrillHandle
        {
            get
            {
                if (DrillProtocol != null) //For Nexus and later
                {
                    var drillHandleKeyword = DrillProtocol.CurrentProtocolStep?.DrillHandleIdentifier;
                    if (_loadedDrillHandle != null && drillHandleKeyword != null &&
                        Viewer.CustomerID ==
                        0)
                    {
                        Trace.Assert(string.Equals(drillHandleKeyword, _loadedDrillHandle.CAMDescriptorForSelected),
                            "The drill handle from the selected protocol doesn't match with the one from the backing field");
                    }

                    return _loadedDrillHandle;
                }
                else
                {
                    // The same keep-or-look-up rule as Drill applies, keyed on DrillHandleKeyword.
                    // A loaded handle whose keyword no longer matches the sleeve position is
                    // replaced by a kit lookup.
                    if (_loadedDrillHandle != null && SurgicalKitData != null && Sleeve?.SleevePosition != null &&
                        Sleeve.SleevePosition.DrillHandleKeyword == _loadedDrillHandle.DrillHandleKeyword)
                    {
                        return _loadedDrillHandle;
                    }
                    else if (SurgicalKitData == null)
                    {
                        return null;
                    }
                    else if (SurgicalKitData.HasHandles && Sleeve?.SleevePosition != null &&
                        Sleeve.SleevePosition.DrillHandleKeyword != null)
                    {
                        // The lookup runs only when the kit has handles and the sleeve position
                        // names a handle keyword.
                        return SurgicalKitData.GetCompatibleHandle(Sleeve);
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            set => _loadedDrillHandle = value;
        }

        #endregion KitComponents

        /// <summary>
        /// Our model for the surgical drill protocol in Nexus and all the additional care needed for backwards compatibility
        /// with sae_s files that only have tissuePunch, drills and driver 
        /// </summary>
        public DrillProtocol DrillProtocol
        {
            get => _drillProtocol;
            set => _drillProtocol = value;
        }

        public void UpdateToolAndHandleInScene()
        {
            // Each pair is (backing field, getter result), captured once before any scene change.
            // A difference means the component was replaced or recomputed; the comparison is by
            // reference, since the operands are interface-typed.
            var allComponents = new List<Tuple<ISurgicalKitComponent, ISurgicalKitComponent>>
            {
                new Tuple<ISurgicalKitComponent, ISurgicalKitComponent>(_loadedDrillHandle, DrillHandle),
                new Tuple<ISurgicalKitComponent, ISurgicalKitComponent>(_loadedDrill, Drill),
                new Tuple<ISurgicalKitComponent, ISurgicalKitComponent>(_loadedTissuePunch, TissuePunch),
                new Tuple<ISurgicalKitComponent, ISurgicalKitComponent>(_loadedImplantDriver, ImplantDriver),
            };

            var tooth = Sleeve?.Tooth;
            if (tooth == null)
            {
                // Without a tooth, replaced components are only removed and nothing new is placed.
                foreach (var (old, current) in allComponents)
                {
                    if (old != current)
                    {
                        (old as ILibraryDataForDentalScene)?.RemoveFromTooth();
                    }
                }

                return;
            }

            //On Abutment, if 2 components are on the same position, let the new one be on top
            using (new BackUpPartVisibility(allComponents, tooth))
            {
                // The visibility backup is taken in the constructor, before any RemoveFromTooth
                // call, and is restored in Dispose after all updates, even if an update throws.
                foreach (var (old, current) in allComponents)
                {
                    if (old != current)
                    {
                        (old as ILibraryDataForDentalScene)?.RemoveFromTooth();
                    }

                    // The old component is passed along so the new one can relate to what it
                    // replaces. A null current is skipped. The backing fields themselves are not
                    // changed here.
                    current?.UpdateComponent(old, tooth);
                }
            }
        }

        /// <summary>
        /// Snapshots the visibility and opacity of tooth parts by ToothPartType, and writes them
        /// back on dispose.
        /// </summary>
        private class BackUpPartVisibility : IDisposable
        {
            private readonly Dictionary<ToothPartType, Tuple<bool, double>> _partVisibilityBackups;
            private readonly Tooth _tooth;

            public BackUpPartVisibility(List<Tuple<ISurgicalKitComponent, ISurgicalKitComponent>> kitComponents,
                Tooth tooth)
            {
                _partVisibilityBackups = new Dictionary<ToothPartType, Tuple<bool, double>>();
                _tooth = tooth;

                foreach (var (old, current) in kitComponents)
                {
                    // Only components that exist and are being replaced contribute to the backup;
                    // unchanged ones keep their state.
                    if (old != null && old != current)
                    {
                        (old as ILibraryDataForDentalScene)?.BackupPartVisibility(_tooth, ref _partVisibilityBackups);
                    }
                }
            }

            public void Dispose()
            {
                foreach (var keyValuePair in _partVisibilityBackups)
                {
                    var part = _tooth[keyValuePair.Key];
                    // A part type that no longer exists on the tooth is skipped rather than
                    // restored.
                    if (part == null)
                    {
                        continue;
                    }

                    var (isVisible, opacity) = keyValuePair.Value;
                    part.Visible = isVisible;
                    part.Opacity = opacity;
                }
            }
        }

        #region LibPartInfoRelated

        /// <summary>
        /// Returns null only when neither a sleeve nor a kit is set; otherwise it returns a
        /// dictionary, possibly partly filled.
        /// </summary>
        public Dictionary<Type, PartInfo> GetPreviewPartInfos(ImplantConfig implantConfig, bool alsoOfTheImplant)
        {
            if (Sleeve == null && SurgicalKitData == null)
            {
                return null;
            }

            var dict = new Dictionary<Type, PartInfo>(_allComponentProperties.Count);
            // Example: with the implant requested and an implant config given, the requirement
            // becomes 3, and an early return needs at least three entries after the selected
            // components are added.
            var previewRequirements = 2; //sleeve + tooth

            if (alsoOfTheImplant && implantConfig != null)
            {
                dict.Add(typeof(ImplantConfig), implantConfig.GetPreviewPartInfo());
                previewRequirements++;
            }

            GetPartInfosOfAllSelectedComponents(dict);
            // The fallbacks below need both a sleeve and a kit, so the partial result is returned
            // when either is missing.
            if (dict.Count >= previewRequirements || Sleeve == null || SurgicalKitData == null)
            {
                return dict; //Typically ready here
            }

            // The fallbacks are tried in a fixed order: protocol step parts, then generic kit
            // (nothing added), then universal sleeve (the kit's first drill), then the first
            // compatible implant.
            if (DrillProtocol?.CurrentProtocolStep != null) //For Nexus and later
            {
                return GetPartInfosOfKitComponentsFromDrillProtocol(dict);
            }
            else if (SurgicalKitData.IsGenericKit)
            {
                return dict;
            }
            else if (Sleeve.IsUniversal == true && SurgicalKitData != null && SurgicalKitData.HasDrills)
            {
                return GetPartInfoOfFirstDrillOfTheSelectedKit(dict);
            }
            else if (implantConfig == null) //Can't have more of the with missing implant
            {
                return dict;
            }
            else if (Sleeve.CompatibleKitsSpecified && SurgicalKitData != null)
            {
                return GetPartInfosOfKitComponentsFromFirstCompatibleImplant(implantConfig, dict);
            }
            
            // The assertion only flags an unhandled combination; the partial dictionary is still
            // returned.
            if(Viewer.CustomerID == 0)
            {
                Trace.Assert(false, "We are missing a case in GetPreviewPartInfos");
            }
            return dict;
        }

        private void GetPartInfosOfAllSelectedComponents(Dictionary<Type, PartInfo> dict)
        {
            // GetValue invokes the property getters, so Drill and DrillHandle may contribute
            // kit-derived components. The key is the component's runtime type, not the property
            // type.
            foreach (var prop in _allComponentProperties)
            {
                ILibraryDataForDentalScene component = prop.GetValue(this) as ILibraryDataForDentalScene;
                PartInfo partInfo = component?.GetPreviewPartInfo();
                if (partInfo != null)
                {
                    // Dictionary.Add throws if that type is already a key.
                    dict.Add(component.GetType(), partInfo);
                }
            }
        }

        private Dictionary<Type, PartInfo> GetPartInfosOfKitComponentsFromDrillProtocol(Dictionary<Type, PartInfo> dict)
        {
            var parts = DrillProtocol.CurrentProtocolStep?.Parts;
            if (parts == null)
            {
                return dict;
            }
            // Every part of the current protocol step that yields a preview part info is added
            // under its runtime type.
            foreach (var surgicalKitComponent in parts)
            {
                var iLibraryDataForDentalScene = surgicalKitComponent as ILibraryDataForDentalScene;
                PartInfo partInfo = iLibraryDataForDentalScene?.GetPreviewPartInfo();
                if (partInfo != null)
                {
                    dict.Add(iLibraryDataForDentalScene.GetType(), partInfo);
                }
            }

            return dict;
        }

        private Dictionary<Type, PartInfo> GetPartInfoOfFirstDrillOfTheSelectedKit(Dictionary<Type, PartInfo> dict)
        {
            // Only the first drill of the kit is previewed, under the Drill key.
            var firstDrill = SurgicalKitData.Drills.First(); //For the Oct9 (generic kit) we show this one
            if (firstDrill?.GetPreviewPartInfo() != null)
            {
                dict.Add(typeof(Drill), firstDrill.GetPreviewPartInfo());
            }

            return dict;
        }

        private Dictionary<Type, PartInfo> GetPartInfosOfKitComponentsFromFirstCompatibleImplant(
            ImplantConfig implantConfig, Dictionary<Type, PartInfo> dict)
        {
            // The first position property of the sleeve's compatible implant for this kit drives
            // both the drill lookup and the handle lookup below. If there is none, nothing is
            // added.
            var firstIntersectionAndLength = Sleeve.GetCompatibleImplant(SurgicalKitKeyword, implantConfig)?.PositionProperties?.FirstOrDefault();
            if (firstIntersectionAndLength == null)
            {
                return dict;
            }

            var partInfo = SurgicalKitData.GetCompatibleDrill(Sleeve, implantConfig, firstIntersectionAndLength)
                ?.GetPreviewPartInfo();
            if (partInfo != null)
            {
                dict.Add(typeof(Drill), partInfo);
            }

            partInfo = SurgicalKitData.GetCompatibleHandle(Sleeve, implantConfig, firstIntersectionAndLength)
                ?.GetPreviewPartInfo();
            if (partInfo != null)
            {
                dict.Add(typeof(DrillHandle), partInfo);
            }

            return dict;
        }

        #endregion LibPartInfoRelated

        //To be used in Nexus-, when we need to replace the kit
        public SurgicalGuideConfiguration CloneShallow()
        {
            // MemberwiseClone copies the fields only, so the clone shares the sleeve, kit,
            // protocol and component objects with this instance.
            return MemberwiseClone() as SurgicalGuideConfiguration;
        }

        #region Handling old properties for backward compatibility

        //Old properties to be used in read-only fashion, also, we use them to load data from sae_s and old srgs
        private string SurgicalKit { get; set; } //this used to be the KitName

        //We load them for extracting data, new format/design has stuff in SurgicalKitData
        private List<Drill> Drills { get; set; } //Everything was nicely in SAESurgicalKitSet prior to Galway, no need to backup-restore at the moment

        #endregion //Handling old properties for backward compatibility

        /// <summary>
        /// The order matters: the first step may create SurgicalKitData, which the second step then
        /// relies on.
        /// </summary>
        [OnDeserialized]
        protected void OnDeserialized(StreamingContext context)
        {
            HandleDeserializationForScenesSavedWithVersionsOlderThanGalway();
            HandleDeserializationForScenesSavedWithVersionsOlderThanRijeka();
        }

        private void HandleDeserializationForScenesSavedWithVersionsOlderThanGalway()
        {
            // Nothing is converted when kit data already exists or when the old kit string is
            // empty.
            if (SurgicalKitData != null || string.IsNullOrWhiteSpace(SurgicalKit))
            {
                return;
            }

            //SurgicalKitData is null and we deserialized the data of an old scene that had deserialized the translation of sae_s
            string kitName = Drills != null && Drills.Count > 0 ? Drills[0].KitName : SurgicalKit;
            // The name and keyword come from the first old drill when there is one. Otherwise the
            // old SurgicalKit string is used for both.
            string kitKeyword = Drills != null && Drills.Count > 0 ? Drills[0].KitKeyword : SurgicalKit;
            SurgicalKitData = new Kit()
            {
                KitName = kitName, KitKeyword = kitKeyword, Drills = Drills
            };
            // The old fields are cleared so the data lives only in SurgicalKitData from here on.
            SurgicalKit = null;
            Drills = null;
        }

        private void HandleDeserializationForScenesSavedWithVersionsOlderThanRijeka()
        {
            if (SurgicalKitData == null)
            {
                return; //No kit - no compatible components selection (could happen in the old scenes?)
            }

            // This reads through the getters: with a protocol the fields stay as they are, and
            // without one the kit-compatible drill and handle are computed and pinned into the
            // backing fields.
            _loadedDrill = Drill; //From the backup kit data
            _loadedDrillHandle = DrillHandle; //From the backup kit data

            var tooth = Sleeve?.Tooth;
            if (tooth == null)
            {
                return; //No tooth - selected part is not available; technically could happen in the new scenes as well, but it's an untypicalcase so I didn't handle it that well.
            }

            // Pinned components are bound to the sleeve's tooth so later scene updates can place
            // them.
            if (_loadedDrill != null)
            {
                _loadedDrill.Tooth = tooth;
            }

            if (_loadedDrillHandle != null)
            {
                _loadedDrillHandle.Tooth = tooth;
            }
        }
    }
}
