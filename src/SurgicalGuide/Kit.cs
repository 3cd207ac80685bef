/*
 * Represents a surgical kit as a set of tool lists (tissue punches, drills, implant drivers,
 * handles) and makes the kit act as one signed library entry by passing almost every signature,
 * file and supplier query to the first part found in any non-empty list. The reflection-built
 * Parts map links each supported part type to its list and to whether that list has entries;
 * signature checks, cache checks and metadata lookups all start from it. LoadToTooth checks the
 * signature, checks the cache, stores a kit copy on the tooth and refreshes the scene. The
 * compatibility helpers filter drills and handles by sleeve position and compatible implant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor;
using DentalConfig.TypeExtensions;
using DentalConfig.GenericLibrary;
using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json;
using DentalConfig.Utilities;
using DentalConfig.LegacyCode;

namespace EvreNor.SurgicalGuide
{
    using FileSignature = DentalConfig.GenericLibrary.FileSignature;

    /// <summary>
    /// Setters of the properties that read through to a part store nothing, so a kit's signature
    /// state is changed only through its drills, handles, punches or drivers.
    /// </summary>
    [Serializable()]
    public class Kit : ICloneableDeep, IEvaluateClassMembersByGenericInfoSignature, ILibraryEntryWithSignature, ILibraryFileLoadedFromDisk, ILibraryGeneralData
    {
        
        /// <summary>
        /// Shared by every Kit instance; it is used for the Parts lookup, for
        /// GetPropertyValueOfFirstComponent, and as the cache passed to CloneDeep.
        /// </summary>
        [NonSerialized()]
        static private ReflectionCache m_ReflectionCache = new ReflectionCache();

        [DisplayInformation(0)]
        public string KitName { get; set; }

        public string KitKeyword { get; set; }

        /// <summary>
        /// Lazily filled by Parts and never reset, so the Has flags it holds are the ones read on
        /// first access.
        /// </summary>
        [NonSerialized()]
        private Dictionary<Type, Tuple<bool, IEnumerable<ILibraryDataForDentalScene>>> _parts;

        public List<TissuePunch> TissuePunches { get; set; }

        public List<Drill> Drills { get; set; }

        public List<ImplantDriver> ImplantDrivers { get; set; }

        public List<DrillHandle> Handles { get; set; }

        /// <summary>
        /// Maps each type in SupportedGenericLibraryEntryTypes to (list has entries, the list). For
        /// a type T it finds the public property of type List&lt;T&gt; (Drill gives Drills) and
        /// then the property named "Has" plus that name (HasDrills). Set the part lists before
        /// Parts is first read, since the flags are captured once.
        /// </summary>
        public Dictionary<Type, Tuple<bool, IEnumerable<ILibraryDataForDentalScene>>> Parts
        {
            get
            {
                if (_parts == null)
                {
                    _parts = new Dictionary<Type, Tuple<bool, IEnumerable<ILibraryDataForDentalScene>>>();
                    // Only public instance properties are searched, so a part list must be public
                    // to be found.
                    IEnumerable<PropertyInfo> props = m_ReflectionCache.GetProperties(typeof(Kit), BindingFlags.Instance | BindingFlags.Public);

                    foreach (Type t in SupportedGenericLibraryEntryTypes)
                    {
                        // Builds List<T> at runtime so a property can be matched by exact type,
                        // e.g. List<DrillHandle> matches Handles.
                        Type partListType = typeof(List<>).MakeGenericType(t);
                        PropertyInfo partListTypeProp = props.FirstOrDefault(prop => prop.PropertyType == partListType);

                        IEnumerable<ILibraryDataForDentalScene> partList = partListTypeProp?.GetValue(this) as IEnumerable<ILibraryDataForDentalScene>;
                        // If no list property was found, the name becomes just "Has", no property
                        // matches, and the flag falls back to false below.
                        PropertyInfo partHasProp = m_ReflectionCache.GetProperty(typeof(Kit), "Has" + partListTypeProp?.Name, BindingFlags.Instance | BindingFlags.Public);
                        bool? partHas = partHasProp?.GetValue(this) as bool?;

                        // The consistency assertion runs only when Viewer.CustomerID is 0;
                        // otherwise a missing list or flag property gives an entry of (false,
                        // null) without notice.
                        if (Viewer.CustomerID == 0)
                        {
                            Trace.Assert(partListTypeProp != null && partHasProp != null, "A new type might have been added to SupportedGenericLibraryEntryTypes and it wasn't implemented correctly in Kit");
                        }

                        // A missing or null flag counts as false, so callers that check Item1
                        // before touching Item2 never enumerate a null list.
                        Tuple<bool, IEnumerable<ILibraryDataForDentalScene>> val =  new Tuple<bool, IEnumerable<ILibraryDataForDentalScene>>(partHas ?? false, partList);
                        _parts.Add(t, val);
                    }
                }
                return _parts;
            }
        }

        /// <summary>
        /// The four Has properties treat a null list and an empty list alike; Parts locates them by
        /// name, so their names must stay "Has" plus the list property name.
        /// </summary>
        public bool HasTissuePunches
        {
            get { return TissuePunches != null && TissuePunches.Any(); }
        }
        public bool HasDrills
        {
            get { return Drills != null && Drills.Any(); }
        }
        public bool HasImplantDrivers
        {
            get { return ImplantDrivers != null && ImplantDrivers.Any(); }
        }
        public bool HasHandles
        {
            get { return Handles != null && Handles.Any(); }
        }

        /// <summary>
        /// A generic kit is recognised by its keyword alone; it has no parts, and IsSigned,
        /// IsSignedAndOfIntegrity and ConfigurationEquals treat it as signed and equal.
        /// </summary>
        public bool IsGenericKit
        {
            get
            {
                return KitKeyword == "__GenericKit";
            }
        }
        /// <summary>
        /// Builds a new value on every read from the current keyword and name.
        /// </summary>
        public KeywordAndDisplayInformation? KeywordAndDisplayInformation 
        {
            get
            {
                return new KeywordAndDisplayInformation(KitKeyword, KitName);
            }
        }
        /// <summary>
        /// Gives the generic kit's keyword with its translated display name without creating a Kit.
        /// </summary>
        public static KeywordAndDisplayInformation GetGenericKeywordAndDisplayInformation()
        {
            return new KeywordAndDisplayInformation("__GenericKit", ConfigBase.Translation["KitLibrary.GenericKit"]);
        }
        /// <summary>
        /// The returned kit has no part lists, so every Parts entry is (false, null) and
        /// FirstLibraryEntryWithSignature is null.
        /// </summary>
        public static Kit CreateGenericKit()
        {
            return new Kit()
            {
                KitName = ConfigBase.Translation["KitLibrary.GenericKit"],
                KitKeyword = "__GenericKit",
            };
        }

        /// <summary>
        /// Returns the kit drills usable with a sleeve. Omitted arguments come from the sleeve's
        /// tooth planning config and the sleeve's own position. The result is empty when the sleeve
        /// reports no compatible implant for this kit keyword or when Drills is null.
        /// </summary>
        public List<Drill> GetCompatibleDrills(Sleeve sleeve, ImplantConfig? implantConfig = null, PositionProperty? sleevePosition = null)
        {
            // The tooth is only consulted when no config was passed; with no tooth, a null config
            // goes on to GetCompatibleImplant.
            if (implantConfig == null && sleeve.Tooth != null)
            {
                implantConfig = sleeve.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig;
            }

            // The sleeve position may still be null after this, and then the length filter below
            // lets every drill through.
            if (sleevePosition == null)
            {
                sleevePosition = sleeve.SleevePosition;
            }

            // Compatibility is looked up by this kit's keyword, so the same sleeve can give
            // different results for different kits.
            CompatibleImplant? compatibleImplant = sleeve.GetCompatibleImplant(KitKeyword, implantConfig);
            if (compatibleImplant == null || Drills == null)
            {
                return new List<Drill>();
            }
            // A drill is kept when its length keyword equals the position's and, if the compatible
            // implant specifies a diameter, its diameter keyword matches too. E.g. position length
            // "L" and an unspecified diameter keep every "L" drill whatever its diameter.
            return Drills.Where(d =>
                (
                    sleevePosition == null ||
                    d.DrillLengthKeyword == sleevePosition.DrillLengthKeyword
                )
                && (
                    !compatibleImplant.DrillDiameterKeywordSpecified ||
                    compatibleImplant.DrillDiameterKeyword == d.DrillDiameterKeyword
                )
            ).ToList();
        }
        /// <summary>
        /// Gives a drill only when exactly one matches; zero or several matches both give null, so
        /// the caller never picks arbitrarily.
        /// </summary>
        public Drill? GetCompatibleDrill(Sleeve sleeve, ImplantConfig? implantConfig = null, PositionProperty? sleevePosition = null)
        {
            List<Drill> drills = GetCompatibleDrills(sleeve, implantConfig, sleevePosition);
            return drills.Count == 1 ? drills.FirstOrDefault() : null;
        }
        /// <summary>
        /// Uses the same fallbacks as GetCompatibleDrills; the compatible implant only decides
        /// whether any handle is returned.
        /// </summary>
        public List<DrillHandle> GetCompatibleHandles(Sleeve sleeve, ImplantConfig? implantConfig = null, PositionProperty? sleevePosition = null)
        {
            if (implantConfig == null && sleeve.Tooth != null)
            {
                implantConfig = sleeve.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig;
            }

            if (sleevePosition == null)
            {
                sleevePosition = sleeve.SleevePosition;
            }

            CompatibleImplant? compatibleImplant = sleeve.GetCompatibleImplant(KitKeyword, implantConfig);
            if (compatibleImplant == null || Handles == null)
            {
                return new List<DrillHandle>();
            }
            // Handles are filtered by handle keyword alone; a null sleeve position keeps them all.
            return Handles.Where(h =>
                (
                    sleevePosition == null ||
                    h.DrillHandleKeyword == sleevePosition.DrillHandleKeyword
                )
            ).ToList();
        }
        /// <summary>
        /// As with drills, a result is given only for exactly one match.
        /// </summary>
        public DrillHandle? GetCompatibleHandle(Sleeve sleeve, ImplantConfig? implantConfig = null, PositionProperty? sleevePosition = null)
        {
            List<DrillHandle> handles = GetCompatibleHandles(sleeve, implantConfig, sleevePosition);
            return handles.Count == 1 ? handles.FirstOrDefault() : null;
        }

        /// <summary>
        /// Not serialized, so the flag must be set again after loading, as CloneDeep does for
        /// clones.
        /// </summary>
        [NonSerialized()]
        private bool _useAnyWay = false;

        /// <summary>
        /// UseAnyWay indicates that the Library was loaded with the option IgnoreSignatureViolationsWithManualOverride = true  e.g. not recommended at all
        /// </summary>
        public bool UseAnyWay { get { return _useAnyWay; } }
        
        /// <summary>
        /// Marks every part in each non-empty list before setting the kit's own flag, so parts and
        /// kit agree afterwards.
        /// </summary>
        internal void MarkAsUseAnyWay()
        {
            if (HasDrills) Drills.ForEach(o => o.MarkAsUseAnyWay());
            if (HasHandles) Handles.ForEach(o => o.MarkAsUseAnyWay());
            if (HasTissuePunches) TissuePunches.ForEach(o => o.MarkAsUseAnyWay());
            if (HasImplantDrivers) ImplantDrivers.ForEach(o => o.MarkAsUseAnyWay());
            this._useAnyWay = true;
        }

        /// <summary>
        /// Checks the kit through the first part of the first non-empty list only. When no part
        /// exists and the kit is not signed, the unsigned warning is shown and may set UseAnyWay. A
        /// failed check with UseAnyWay set then marks every part. The result is false whenever no
        /// part was checked.
        /// </summary>
        public bool SignatureCheck()
        {
            bool result = false;
            bool foundSignatureSource = false;

            // The loop stops at the first existing part type; the other parts are not checked.
            foreach (var (Exists, RequiredParts) in Parts.Values)
            {
                if (Exists)
                {
                    var firstExistingPart = RequiredParts.First();
                    result = firstExistingPart.SignatureCheck();
                    // After a failed part check the kit takes that part's UseAnyWay, which lets
                    // the step at the end spread it to all parts.
                    if (!result) _useAnyWay = firstExistingPart.UseAnyWay;
                    foundSignatureSource = true;
                    break;
                }
            }

            // A generic kit counts as signed, so it never reaches the warning.
            if(!foundSignatureSource && !IsSigned)
            {
                // This local shadows the field and is passed by ref; LoadedFromFileInfo is null
                // here because no part exists.
                bool _useAnyWay = this.UseAnyWay;
                try
                {
                    LibraryDataForDentalScene<Drill>.ShowUnsignedWarning(this.KitName, LoadedFromFileInfo, null, ref _useAnyWay); //use any existing part type, it doesn't matter for this call!
                }
                finally
                {
                    // Written back in finally, so any change made to the ref value is kept even if
                    // the warning call throws.
                    this._useAnyWay = _useAnyWay;
                }
            }

            // Also reached in the no-part case when the warning left UseAnyWay set, which then
            // marks the (absent) parts and the kit.
            if(!result && UseAnyWay)
            {
                MarkAsUseAnyWay();
            }

            return result;
        }

        /// <summary>
        /// Returns supported PreviewToothPartTypes indexed as the kit keyword.
        /// </summary>
        public static List<ToothPartType> SupportedPreviewToothPartTypes
        {
            get
            {
                // The count assertion runs only when Viewer.CustomerID is 0.
                if (Viewer.CustomerID == 0)
                {
                    Trace.Assert(_supportedPreviewToothPartTypes.Count == SupportedGenericLibraryEntryTypes.Count, "_supportedPreviewToothPartTypes and SupportedGenericLibraryEntryTypes don't have the same count!");
                }
                return _supportedPreviewToothPartTypes;
            }
        }

        /// <summary>
        /// Kept in the same order as SupportedGenericLibraryEntryTypes: Drill, DrillHandle,
        /// TissuePunch, ImplantDriver.
        /// </summary>
        private static List<ToothPartType> _supportedPreviewToothPartTypes = new List<ToothPartType>() {
            LibraryDataForDentalScene<Drill>.PreviewToothPartType.Value,
            LibraryDataForDentalScene<DrillHandle>.PreviewToothPartType.Value,
            LibraryDataForDentalScene<TissuePunch>.PreviewToothPartType.Value,
            LibraryDataForDentalScene<ImplantDriver>.PreviewToothPartType.Value,
        };

        /// <summary>
        /// A new list is built on each read, so a caller that changes it affects nobody else; Parts
        /// and GenericLibraryEntryTypes depend on this set.
        /// </summary>
        public static List<Type> SupportedGenericLibraryEntryTypes
        {
            get
            {
                return new List<Type>() { typeof(Drill), typeof(DrillHandle), typeof(TissuePunch), typeof(ImplantDriver) };
            }
        }

        /// <summary>
        /// Asks the first part of the first non-empty list whether its cached data is still valid.
        /// If not, and the reloaded part names a kit keyword, the installed kit with that keyword
        /// is deep-cloned into reloadedCopy. Returns true exactly when no reloaded copy was
        /// produced, which includes a kit with no parts and a reload that gives no matching
        /// installed kit.
        /// </summary>
        public bool CheckCacheIsValid(out Kit? reloadedCopy)
        {
            reloadedCopy = null;

            foreach (var kv in Parts)
            {
                var CollectionExists = kv.Value.Item1;
                var RequiredParts = kv.Value.Item2;

                if (CollectionExists)
                {
                    // Only one part is checked; both branches break, so later part types are never
                    // looked at.
                    if (RequiredParts.First().CheckCacheIsValid(out ILibraryDataForDentalScene? reloadedPart, true))
                    {
                        break;
                    }
                    else
                    {
                        // The reloaded part gives the keyword used to search the installed kit
                        // library; the first matching entry wins.
                        if(reloadedPart is ISurgicalKitComponent reloadedSurgicalKitComponent)
                        {
                            var configs = Config.KitLibrary.Entries.Where(k => k.KitKeyword == reloadedSurgicalKitComponent.KitKeyword).ToList();
                            reloadedCopy = configs.FirstOrDefault()?.CloneDeep(m_ReflectionCache) as Kit;
                        }
                        break;
                    }
                }
            }

            // Callers use reloadedCopy only when this returns false.
            return reloadedCopy == null;
        }

        /// <summary>
        /// Attaches the kit to a tooth. It may force UseAnyWay by setting, runs the signature check
        /// (its result is not used here), and stores either the reloaded installed kit or a deep
        /// clone of this one, so the tooth never holds this instance itself.
        /// </summary>
        public void LoadToTooth(Scene s, Tooth t)
        {
            if (Config.ApplicationSettings.AlwaysMarkImplantLibraryAsUseAnyWay)
            {
                MarkAsUseAnyWay();
            }

            // Runs before the cache check, so the UseAnyWay state it sets is present on this kit
            // before it is cloned.
            SignatureCheck();
            Kit? reloadedCopy;
            // When the cache is valid no copy was reloaded, so the tooth gets a clone of this kit
            // instead.
            if (CheckCacheIsValid(out reloadedCopy))
            {
                reloadedCopy = this.CloneDeep(m_ReflectionCache) as Kit;
            }
            
            // Must be stored before the scene update, which reads the tool and handle from this
            // configuration.
            t.SurgicalGuideConfiguration.SurgicalKitData = reloadedCopy;

            t.SurgicalGuideConfiguration.UpdateToolAndHandleInScene();

            // For each part type, the static SetAsLastSelectedLibrary on
            // LibraryDataForDentalScene<T> is found by reflection and invoked with this kit's
            // source file info; a missing method is asserted only when Viewer.CustomerID is 0 and
            // skipped otherwise.
            foreach (var partType in Parts.Keys)
            {
                var surgicalKit = typeof(LibraryDataForDentalScene<>).MakeGenericType(partType).GetMethod("SetAsLastSelectedLibrary", BindingFlags.Public | BindingFlags.Static);
                if (Viewer.CustomerID == 0) Trace.Assert(surgicalKit != null, "SetAsLastSelectedLibrary could not be found for partType");
                surgicalKit?.Invoke(null, new object[] { this.LoadedFromFileInfo });
            }
        }

        /// <summary>
        /// Delegates to the first part of the first non-empty list; a kit without parts does
        /// nothing.
        /// </summary>
        public void CheckLibraryIsInCurrentLibDir()
        {
            foreach (var (Exists, RequiredParts) in Parts.Values)
            {
                if (Exists)
                {
                    RequiredParts.First().CheckLibraryIsInCurrentLibDir();
                    break;
                }
            }
        }

        /// <summary>
        /// Clears the kit first so the scene update sees no tool or handle data.
        /// </summary>
        public void RemoveFromTooth(Tooth t)
        {
            t.SurgicalGuideConfiguration.SurgicalKitData = null;
            t.SurgicalGuideConfiguration.UpdateToolAndHandleInScene();
        }

        /// <summary>
        /// Skips the listed properties, which all read through to the first part and whose setters
        /// store nothing, so copying them would do no work or throw when Viewer.CustomerID is 0.
        /// </summary>
        public object? CloneDeep(ReflectionCache? rcache = null)
        {
            Kit? clone = this.CloneDeepByReflection(rcache, new List<string>() {
                nameof(GenericLibraryEntrySource),
                nameof(SoftwareVersionConstraint),
                nameof(InfoSignature), nameof(InfoSignatureV2), nameof(InfoSignatureV3), nameof(InfoSignatureV4), nameof(InfoSignatureV5), nameof(InfoSignatureV6),
                nameof(FileSignatures),
                nameof(SignatureDate)
                }) as Kit;
            // UseAnyWay is put back on the clone and, through MarkAsUseAnyWay, on its parts.
            if(UseAnyWay)
            {
                clone.MarkAsUseAnyWay();
            }
            return clone;
        }

        /// <summary>
        /// The entry every signature and metadata property reads from: the first element of the
        /// first non-empty part list, or null when the kit has none. E.g. a kit whose only
        /// non-empty list is Handles reads everything from Handles[0].
        /// </summary>
        public ILibraryEntryWithSignature? FirstLibraryEntryWithSignature
        {
            get 
            {
                foreach (var (Exists, RequiredParts) in Parts.Values)
                {
                    if (Exists)
                    {
                        return RequiredParts.First();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Read from the first part as a library entry; null for a kit without parts.
        /// </summary>
        public EvreNorSoftwareVersionConstraint? SoftwareVersionConstraint
        {
            get
            {
                return (FirstLibraryEntryWithSignature as ILibraryDataForDentalScene)?.SoftwareVersionConstraint;
            }
            // This setter and the other setters that read through to a part store nothing; they
            // throw only when Viewer.CustomerID is 0.
            set
            {
                if(Viewer.CustomerID == 0) throw new InvalidOperationException("Dear developer, this setter should not be called for Kits. Modify Drills instead.");
            }
        }

        /// <summary>
        /// True for a generic kit; otherwise only when the first part exists and reports signed, so
        /// a kit without parts that is not generic is unsigned.
        /// </summary>
        public bool IsSigned
        {
            get
            {
                return IsGenericKit || FirstLibraryEntryWithSignature?.IsSigned == true;
            }
        }

        public bool IsSignedAndOfIntegrity
        {
            get
            {
                return IsGenericKit || FirstLibraryEntryWithSignature?.IsSignedAndOfIntegrity == true;
            }
        }

        /// <summary>
        /// Kits are equal when keyword and generic flag match. Generic kits are equal without any
        /// signature comparison. With alsoCheckSignature, both sources' required info signatures
        /// must be missing, or share a version and have identical hash bytes.
        /// </summary>
        public bool ConfigurationEquals(ILibraryEntryWithSignature configToCompare2, bool alsoCheckSignature, bool useSignatureHashCaching = false)
        {
            var toothConfig2 = configToCompare2 as Kit;
            if (toothConfig2 == null) return false;

            if (KitKeyword != toothConfig2.KitKeyword) return false;
            if (IsGenericKit != toothConfig2.IsGenericKit) return false;
            // Both flags are equal at this point, so a generic kit here means both are generic.
            if (IsGenericKit == true) return true;

            if (alsoCheckSignature)
            {
                // Each signature comes from its kit's first part; a kit without parts gives null.
                var signature1 = GenericLibraryEntrySource?.RequiredInfoSignatureCached;
                var signature2 = toothConfig2.GenericLibraryEntrySource?.RequiredInfoSignatureCached;
                //we consider it equal when no signatures exist
                if (signature1 == null && signature2 == null) return true;
                if (signature1 == null || signature2 == null) return false;

                // Hashes are only compared for equal versions, since a version mismatch is already
                // enough to call them different.
                if (signature1.Version != signature2.Version) return false;
                if (useSignatureHashCaching)
                {
                    return signature1.CreateHashCached().SequenceEqual(signature2.CreateHashCached());
                }
                else
                {
                    return signature1.CreateHash().SequenceEqual(signature2.CreateHash());
                }
            }

            return true;
        }

        /// <summary>
        /// Checks that the kit on this tooth is still installed with an unchanged signature and
        /// that every part loaded on the tooth belongs to that kit and passes its own integrity
        /// check. Problems from the parts are merged into the out values; with haltOnFirstProblem
        /// the first problem returns false at once. All out lists are created first so they are
        /// never null.
        /// </summary>
        public bool IsLibraryAvailableAndOfIntegrity(object? tooth2, bool haltOnFirstProblem,
         out bool? out_configNotAvailable, out bool? out_configSignatureChanged,
         out List<object> out_partsChanged, out List<object> out_partsWithChangedPartInfo, out List<string> out_nonPartFilesChanged,
         out List<Type> out_missingCompatibilities)
        {
            out_configNotAvailable = default(bool?);
            out_configSignatureChanged = default(bool?);
            out_partsChanged = new List<object>();
            out_partsWithChangedPartInfo = new List<object>();
            out_nonPartFilesChanged = new List<string>();
            out_missingCompatibilities = new List<Type>();

            Kit? kit = this;
            Tooth? tooth = tooth2 as Tooth;

            // The tooth must hold this very Kit object, not just an equal one.
            if (kit == null || tooth == null || tooth.SurgicalGuideConfiguration == null || tooth.SurgicalGuideConfiguration.SurgicalKitData != this) return false;

            // The search ignores signatures so that a kit whose signature changed is still found
            // and can be reported as changed below.
            Kit? cfgToCompare = FindInstalled(false, out out_missingCompatibilities) as Kit;
            if (cfgToCompare == null)
            {
                // FindInstalled always returns an empty list, so a missing kit is always reported
                // as not available.
                out_configNotAvailable = out_missingCompatibilities.Any() == false;
                return false;
            }
            else if (cfgToCompare.ConfigurationEquals(kit, true) == false)
            {
                out_configSignatureChanged = true;
                if (haltOnFirstProblem) return false;
            }

            // Only the tool slots currently set on the tooth are checked; empty slots are removed.
            var loadedParts = new List<ILibraryDataForDentalScene?>() { tooth.SurgicalGuideConfiguration.TissuePunch, tooth.SurgicalGuideConfiguration.Drill, tooth.SurgicalGuideConfiguration.ImplantDriver, tooth.SurgicalGuideConfiguration.DrillHandle };
            loadedParts.RemoveAll(component => component == null);
            //the part is of the kit if the kit is installed and of integrity
            foreach (var component in loadedParts)
            {
                // A part from another kit makes the check fail at once, without setting any out
                // value.
                if (((ISurgicalKitComponent)component).KitKeyword != cfgToCompare.KitKeyword) return false;
            }

            // Without haltOnFirstProblem every part is checked and all findings are collected.
            foreach (var component in loadedParts)
            {
                if (component.IsLibraryAvailableAndOfIntegrity(tooth, haltOnFirstProblem,
                     out bool? partNotAvailable, out bool? partSignatureChanged,
                     out List<object> partsChanged, out List<object> partsWithChangedPartInfo, out List<string> nonPartFilesChanged,
                     out List<Type> missingCompatibilities) == false)
                {
                    if (partNotAvailable == true) out_configNotAvailable = true;
                    if (partSignatureChanged == true) out_configSignatureChanged = true;
                    out_partsChanged.AddRange(partsChanged);
                    out_partsWithChangedPartInfo.AddRange(partsWithChangedPartInfo);
                    out_nonPartFilesChanged.AddRange(nonPartFilesChanged);
                    out_missingCompatibilities.AddRange(missingCompatibilities);
                    if (haltOnFirstProblem) return false;
                }
            }

            // Any collected finding means failure, even if no single step returned early.
            if (out_configNotAvailable == true ||
                 out_configSignatureChanged == true ||
                 out_partsChanged.Any() ||
                 out_partsWithChangedPartInfo.Any() ||
                 out_nonPartFilesChanged.Any() ||
                 out_missingCompatibilities.Any()
                 ) return false;

            return true;
        }

        /// <summary>
        /// Installed means FindInstalled found a matching entry.
        /// </summary>
        public bool IsInstalled(bool signatureCheck, out List<Type> missingCompatibilities)
        {
            return FindInstalled(signatureCheck, out missingCompatibilities) != null;
        }

        /// <summary>
        /// Returns the first entry of the kit library with this keyword that equals this kit,
        /// comparing signatures only when asked and then with hash caching. The list of missing
        /// compatibilities is always empty.
        /// </summary>
        public ILibraryEntryWithSignature? FindInstalled(bool signatureCheck, out List<Type> missingCompatibilities)
        {
            missingCompatibilities = new List<Type>();
            return Config.KitLibrary.Entries.FirstOrDefault(k => k.KitKeyword == KitKeyword && k.ConfigurationEquals(this, signatureCheck, true));
        }

        /// <summary>
        /// False when the kit has no parts.
        /// </summary>
        public bool SoftwareVersionConstraintMismatch
        {
            get
            {
                return FirstLibraryEntryWithSignature?.SoftwareVersionConstraintMismatch == true;
            }
        }

        public bool HasRecalledSignature
        {
            get
            {            
                return FirstLibraryEntryWithSignature?.HasRecalledSignature == true;
            }
        }

        public bool InfoSignatureSpecified
        {
            get
            {
                return FirstLibraryEntryWithSignature?.InfoSignatureSpecified == true;
            }
        }

        /// <summary>
        /// Like the other InfoSignature versions, this reads from the first part and is null for a
        /// kit without parts.
        /// </summary>
        public string? InfoSignature
        {
            get
            {
                return FirstLibraryEntryWithSignature?.InfoSignature;
            }
            set
            {
                if (Viewer.CustomerID == 0) throw new InvalidOperationException("Dear developer, this setter should not be called for Kits. Modify Drills instead.");
            }
        }

        public bool InfoSignatureV2Specified
        {
            get
            {
                return FirstLibraryEntryWithSignature?.InfoSignatureV2Specified == true;
            }
        }

        public string? InfoSignatureV2
        {
            get
            {
                return FirstLibraryEntryWithSignature?.InfoSignatureV2;
            }
            set
            {
                if (Viewer.CustomerID == 0) throw new InvalidOperationException("Dear developer, this setter should not be called for Kits. Modify Drills instead.");
            }
        }

        public bool InfoSignatureV3Specified
        {
            get
            {
                return FirstLibraryEntryWithSignature?.InfoSignatureV3Specified == true;
            }
        }

        public string? InfoSignatureV3
        {
            get
            {
                return FirstLibraryEntryWithSignature?.InfoSignatureV3;
            }
            set
            {
                if (Viewer.CustomerID == 0) throw new InvalidOperationException("Dear developer, this setter should not be called for Kits. Modify Drills instead.");
            }
        }

        public bool InfoSignatureV4Specified
        {
            get
            {
                return FirstLibraryEntryWithSignature?.InfoSignatureV4Specified == true;
            }
        }

        public string? InfoSignatureV4
        {
            get
            {
                return FirstLibraryEntryWithSignature?.InfoSignatureV4;
            }
            set
            {
                if (Viewer.CustomerID == 0) throw new InvalidOperationException("Dear developer, this setter should not be called for Kits. Modify Drills instead.");
            }
        }

        public bool InfoSignatureV5Specified
        {
            get
            {
                return FirstLibraryEntryWithSignature?.InfoSignatureV5Specified == true;
            }
        }

        public string? InfoSignatureV5
        {
            get
            {
                return FirstLibraryEntryWithSignature?.InfoSignatureV5;
            }
            set
            {
                if (Viewer.CustomerID == 0) throw new InvalidOperationException("Dear developer, this setter should not be called for Kits. Modify Drills instead.");
            }
        }

        public bool InfoSignatureV6Specified
        {
            get
            {
                return FirstLibraryEntryWithSignature?.InfoSignatureV6Specified == true;
            }
        }

        public string? InfoSignatureV6
        {
            get
            {
                return FirstLibraryEntryWithSignature?.InfoSignatureV6;
            }
            set
            {
                if (Viewer.CustomerID == 0) throw new InvalidOperationException("Dear developer, this setter should not be called for Kits. Modify Drills instead.");
            }
        }

        public bool FileSignaturesSpecified
        {
            get
            {
                return FirstLibraryEntryWithSignature?.FileSignaturesSpecified == true;
            }
        }

        public List<FileSignature>? FileSignatures
        {
            get
            {
                return FirstLibraryEntryWithSignature?.FileSignatures;
            }
            set
            {
                if (Viewer.CustomerID == 0) throw new InvalidOperationException("Dear developer, this setter should not be called for Kits. Modify Drills instead.");
            }
        }

        public List<string>? FilenamesToIncludeInFileSignatures
        {
            get
            {
                return FirstLibraryEntryWithSignature?.FilenamesToIncludeInFileSignatures;
            }
        }

        public List<string>? FilenamesForViewerObjects
        {
            get
            {
                return FirstLibraryEntryWithSignature?.FilenamesForViewerObjects;
            }
        }

        public List<string>? FilenamesNotEncryptedByDefault
        {
            get
            {
                return FirstLibraryEntryWithSignature?.FilenamesNotEncryptedByDefault;
            }
        }

        public List<string>? FilenamesNotEncryptedBecauseMeshIsDummy
        {
            get
            {
                return FirstLibraryEntryWithSignature?.FilenamesNotEncryptedBecauseMeshIsDummy;
            }
        }

        public IConfigWithPartInfo? GenericLibraryEntrySource
        {
            get
            {
                return FirstLibraryEntryWithSignature?.GenericLibraryEntrySource;
            }
            set
            {
                if (Viewer.CustomerID == 0) throw new InvalidOperationException("Dear developer, this setter should not be called for Kits. Modify Drills instead.");
            }
        }

        /// <summary>
        /// Same types as SupportedGenericLibraryEntryTypes, in a new list each read.
        /// </summary>
        public List<Type> GenericLibraryEntryTypes
        {
            get
            {
                return SupportedGenericLibraryEntryTypes;
            }
        }

        /// <summary>
        /// Every kit reports the surgical kit library type.
        /// </summary>
        public object ImplantLibraryType
        {
            get
            {
                return EvreNor.ImplantLibraryType.SurgicalKit;
            }
        }

        public string ImplantLibraryTypeString
        {
            get
            {
                // Gives the enum member's name as text.
                return Enum.GetName(typeof(ImplantLibraryType), this.ImplantLibraryType);
            }
        }

        /// <summary>
        /// A null or empty date, including a kit without parts, counts as not specified.
        /// </summary>
        public bool SignatureDateSpecified
        {
            get
            {
                return !String.IsNullOrEmpty(SignatureDate);
            }
        }

        /// <summary>
        /// Overall signature date (when the last information about the library was added/changed).
        /// </summary>
        public string? SignatureDate 
        {
            get
            {
                // The date belongs to the first part, not to the kit itself.
                return FirstLibraryEntryWithSignature?.SignatureDate;
            }
            set
            {
                if (Viewer.CustomerID == 0) throw new InvalidOperationException("Dear developer, this setter should not be called for Kits. Modify Drills instead.");
            }
         }

        public string? SignatureDateNow()
        {
            return FirstLibraryEntryWithSignature?.SignatureDateNow();
        }

        /// <summary>
        /// Null when the kit has no parts or when the first part does not implement
        /// ILibraryFileLoadedFromDisk.
        /// </summary>
        public LibraryFileLoadedFromDisk? LoadedFromFileInfo
        {
            get
            {
                return (FirstLibraryEntryWithSignature as ILibraryFileLoadedFromDisk)?.LoadedFromFileInfo;
            }
        }

        /// <summary>
        /// Returns the value of a browsable property of the first tooth part. 
        /// All properties in tooth parts share the generic ILibraryDataForDentalScene field list.
        /// </summary>
        /// <typeparam name="TValue">type of the property to return</typeparam>
        /// <param name="backingField">a reference to a backing field for optimization</param>
        /// <param name="propName">the name of the property at first tooth component</param>
        /// <returns>the value of a browsable property of the first tooth part, can be null</returns>
        private TValue? GetPropertyValueOfFirstComponent<TValue>(ref TValue? backingField, [System.Runtime.CompilerServices.CallerMemberName] string? propName = null)
        {
            // A non-null backing field is taken as already loaded; a null value read from a part
            // is not cached, so it is read again on every call.
            if (backingField != null)
            {
                return backingField;
            }
            else
            {
                // A KeyValuePair default has a null Key, which is how "no non-empty list" is
                // detected.
                var entryThatExists = Parts.FirstOrDefault((entry) => entry.Value.Item1);
                if (entryThatExists.Key == null)
                {
                    // Only generic kits are expected to have no parts; the assertion runs only
                    // when Viewer.CustomerID is 0.
                    if (Viewer.CustomerID == 0) Trace.Assert(IsGenericKit, "Something went wrong in GetPropertyValueOfFirstComponent");
                    return default;
                }
                var firstComponentType = entryThatExists.Key;
                var (_, RequiredParts) = entryThatExists.Value;

                // The property is looked up on the part type by the caller's member name, e.g. the
                // Supplier getter reads Supplier of the first part.
                var prop = m_ReflectionCache.GetProperty(firstComponentType, propName, BindingFlags.Instance | BindingFlags.Public);
                if (Viewer.CustomerID == 0) Trace.Assert(prop != null, firstComponentType.Name + " doesn't implement " + propName);
                // The value is stored in the caller's backing field and returned in the same step.
                return backingField = (TValue?)prop?.GetValue(RequiredParts.First());
            }
        }

        /// <summary>
        /// These caches are not serialized, so a loaded or cloned kit reads them again from its
        /// first part.
        /// </summary>
        [NonSerialized]
        private BitmapSource? _previewIconSource = null;
        public BitmapSource? PreviewIconSource
        {
            get { return GetPropertyValueOfFirstComponent(ref _previewIconSource); }
        }

        [NonSerialized]
        private bool? _previewIconFilenameSpecified = null;
        /// <summary>
        /// The flag defaults to false when no part exists or the part's value is null.
        /// </summary>
        public bool PreviewIconFilenameSpecified
        {
            get { return GetPropertyValueOfFirstComponent(ref _previewIconFilenameSpecified) ?? false; }
        }


        [NonSerialized]
        private bool? _supplierIconFilenameSpecified = null;
        public bool SupplierIconFilenameSpecified
        {
            get { return GetPropertyValueOfFirstComponent(ref _supplierIconFilenameSpecified) ?? false; }
        }

        [NonSerialized]
        private string? _supplier = null;
        public string? Supplier
        {
            get { return GetPropertyValueOfFirstComponent(ref _supplier); }
        }

        [NonSerialized]
        private string? _supplierLink = null;
        public string? SupplierLink
        {
            get { return GetPropertyValueOfFirstComponent(ref _supplierLink); }
        }

        [NonSerialized]
        private BitmapSource? _supplierIconSource = null;
        public BitmapSource? SupplierIconSource
        {
            get { return GetPropertyValueOfFirstComponent(ref _supplierIconSource); }
        }

        [NonSerialized]
        private string? _supplierVersion = null;
        public string? SupplierVersion
        {
            get { return GetPropertyValueOfFirstComponent(ref _supplierVersion); }
        }

        [NonSerialized]
        private string? _legalInformation = null;
        public string? LegalInformation
        {
            get { return GetPropertyValueOfFirstComponent(ref _legalInformation); }
        }

        [NonSerialized]
        private string? _warrantyInformation = null;
        public string? WarrantyInformation
        {
            get { return GetPropertyValueOfFirstComponent(ref _warrantyInformation); }
        }

        /// <summary>
        /// Like the other supplier and legal fields, this keeps the first part's value after the
        /// first non-null read.
        /// </summary>
        [NonSerialized]
        private IEnumerable<string>? _tagList = null;
        public IEnumerable<string>? TagList
        {
            get { return GetPropertyValueOfFirstComponent(ref _tagList); }
        }

    }
}
