/*
 * Holds one implant driver entry of a surgical kit library: its kit, diameter and length names and
 * keywords, two reference colours, supplier and legal text, mesh and icon filenames and a
 * part-info key. Every settable property raises a property-changed notification, and most have a
 * matching *Specified flag that XmlSerializer checks before writing the element. Icon getters
 * resolve filenames against the folder of the file the entry was loaded from and share a
 * per-instance cache of decoded pictures. Loading onto a tooth registers the driver in the tooth's
 * surgical guide configuration, then PositionComponent moves each mesh part onto the configured
 * sleeve through GetMeshTransformationToCompatibleSleeve. FindInstalled matches this entry against
 * the kit library and may reload it from file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;
using DentalConfig.Utils;
using EvreNor.LibraryPartInfoNS;
using ConditionFlags = DentalConfig.GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags;
using EvaluationMode = DentalConfig.GenericLibrary.IncludeInGenericSignatureAttribute.EvaluationMode;
using PartInfoProperty = DentalConfig.MandatoryPartInfoPropertyAttribute.PartInfoProperty;

namespace EvreNor.SurgicalGuide {
    /// <summary>
    /// The attributes tag the class for the generic signature and for XML serializer includes; the
    /// interfaces add deep cloning, validation and the kit-component calls UpdateComponent and
    /// PositionComponent.
    /// </summary>
    [System.SerializableAttribute()]
    [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
    [welnodor.GenerateXmlSerializerInclude]
    public class ImplantDriver : LibraryDataForDentalScene<ImplantDriver>, ICloneableDeep, IValidatable, ISurgicalKitComponent {
        /// <summary>
        /// Backing fields are all XmlIgnore; XML reads and writes go through the public properties,
        /// so their setters run during deserialization and raise notifications.
        /// </summary>
        [XmlIgnore]
        private string _KitName;
        [XmlIgnore]
        private string _ImplantDriverDiameterName;
        [XmlIgnore]
        private string _ImplantDriverLengthName;
        [XmlIgnore]
        private string _KitKeyword;
        [XmlIgnore]
        private string _ImplantDriverDiameterKeyword;
        [XmlIgnore]
        private string _ImplantDriverLengthKeyword;
        /// <summary>
        /// Public backing field, so code that writes it directly skips the equality check and the
        /// change notification in ReferenceColor.
        /// </summary>
        [XmlIgnore]
        public Color? _ReferenceColor;
        [XmlIgnore]
        public Color? _ReferenceColor2;
        [XmlIgnore]
        private string _DRMName;
        [XmlIgnore]
        private string _previewIconFilename;
        [XmlIgnore]
        private string _ImplantDriverMeshFilename;
        /// <summary>
        /// Substring passed to NotEncryptedIfDummy on ImplantDriverMeshFilename to mark meshes
        /// whose filename contains it.
        /// </summary>
        [XmlIgnore]
        public const string ImplantDriverMeshFilenamePartToIdentifyDummies = "dummy";
        [XmlIgnore]
        private string _tags;
        [XmlIgnore]
        private string _Supplier;
        [XmlIgnore]
        private string _SupplierLink;
        [XmlIgnore]
        private string _supplierIconFilename;
        [XmlIgnore]
        private string _LegalInformation;
        [XmlIgnore]
        private string _WarrantyInformation;
        [XmlIgnore]
        private PartInfoKeyValue _PartInfoPublicKey;

        /// <summary>
        /// XmlSerializer's Specified convention: KitName is written only when this is true, so a
        /// null, empty or whitespace-only name is left out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool KitNameSpecified {
            get { return !string.IsNullOrWhiteSpace(_KitName); }
        }

        [DisplayInformation(0)]
        [Requirements(true, (string)null, true, false)]
        public string KitName {
            get { return _KitName; }
            set {
                _KitName = value;
                RaisePropertyChanged("KitName");
            }
        }

        [XmlIgnore]
        public bool ImplantDriverDiameterNameSpecified {
            get { return !string.IsNullOrWhiteSpace(_ImplantDriverDiameterName); }
        }

        [DisplayInformation(1)]
        [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
        [Requirements(true, (string)null, true, false)]
        public string ImplantDriverDiameterName {
            get { return _ImplantDriverDiameterName; }
            set {
                _ImplantDriverDiameterName = value;
                RaisePropertyChanged("ImplantDriverDiameterName");
            }
        }

        [XmlIgnore]
        public bool ImplantDriverLengthNameSpecified {
            get { return !string.IsNullOrWhiteSpace(_ImplantDriverLengthName); }
        }

        [DisplayInformation(2)]
        [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
        [Requirements(true, (string)null, true, false)]
        public string ImplantDriverLengthName {
            get { return _ImplantDriverLengthName; }
            set {
                _ImplantDriverLengthName = value;
                RaisePropertyChanged("ImplantDriverLengthName");
            }
        }

        [XmlIgnore]
        public bool KitKeywordSpecified {
            get { return !string.IsNullOrWhiteSpace(_KitKeyword); }
        }

        [Keyword(0, true)]
        [IncludeInGenericSignature(3u, ConditionFlags.All, default(EvaluationMode))]
        [Requirements(true, (string)null, true, false)]
        public string KitKeyword {
            get { return _KitKeyword; }
            set {
                _KitKeyword = value;
                RaisePropertyChanged("KitKeyword");
            }
        }

        [XmlIgnore]
        public bool ImplantDriverDiameterKeywordSpecified {
            get { return !string.IsNullOrWhiteSpace(_ImplantDriverDiameterKeyword); }
        }

        [Keyword(1, true)]
        [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
        [Requirements(true, (string)null, true, false)]
        public string ImplantDriverDiameterKeyword {
            get { return _ImplantDriverDiameterKeyword; }
            set {
                _ImplantDriverDiameterKeyword = value;
                RaisePropertyChanged("ImplantDriverDiameterKeyword");
            }
        }

        [XmlIgnore]
        public bool ImplantDriverLengthKeywordSpecified {
            get { return !string.IsNullOrWhiteSpace(_ImplantDriverLengthKeyword); }
        }

        [Keyword(2, true)]
        [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
        [Requirements(true, (string)null, true, false)]
        public string ImplantDriverLengthKeyword {
            get { return _ImplantDriverLengthKeyword; }
            set {
                _ImplantDriverLengthKeyword = value;
                RaisePropertyChanged("ImplantDriverLengthKeyword");
            }
        }

        [XmlIgnore]
        public bool ReferenceColorSpecified {
            // A colour that has a value but equals Color.Empty still counts as unset, so it is not
            // written.
            get { return _ReferenceColor.HasValue && !_ReferenceColor.Value.IsEmpty; }
        }

        [XmlIgnore]
        public bool ReferenceColorHtmlSpecified {
            // Drives serialization of ReferenceColorHtml, the property that carries the XML
            // element, while ReferenceColor itself is XmlIgnore.
            get { return ReferenceColorSpecified; }
        }

        [XmlIgnore]
        [IncludeInGenericSignature(3u, ConditionFlags.All, default(EvaluationMode))]
        public Color? ReferenceColor {
            get { return _ReferenceColor; }
            set {
                // Equal nullable values return early, so assigning the same colour raises no
                // notification; null to null is also equal.
                if (_ReferenceColor == value) {
                    return;
                }
                _ReferenceColor = value;
                RaisePropertyChanged("ReferenceColor");
            }
        }

        [XmlElement("ReferenceColor")]
        [Requirements(false, (string)null, true, false)]
        public string ReferenceColorHtml {
            // A null colour is formatted as Color.Empty, but ReferenceColorHtmlSpecified is false
            // then, so that form is not written to the XML.
            get { return ColorTranslator.ToHtml(ReferenceColor.GetValueOrDefault(Color.Empty)); }
            // Parsed through ColorTranslator.FromHtml and stored via ReferenceColor, so the
            // equality check and notification apply when the XML is read.
            set { ReferenceColor = ColorTranslator.FromHtml(value); }
        }

        [XmlIgnore]
        public bool ReferenceColor2Specified {
            get { return _ReferenceColor2.HasValue && !_ReferenceColor2.Value.IsEmpty; }
        }

        [XmlIgnore]
        public bool ReferenceColor2HtmlSpecified {
            get { return ReferenceColor2Specified; }
        }

        [XmlIgnore]
        [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
        public Color? ReferenceColor2 {
            get { return _ReferenceColor2; }
            set {
                if (_ReferenceColor2 == value) {
                    return;
                }
                _ReferenceColor2 = value;
                RaisePropertyChanged("ReferenceColor2");
            }
        }

        [XmlElement("ReferenceColor2")]
        [Requirements(false, (string)null, true, false)]
        public string ReferenceColor2Html {
            // Same round trip as ReferenceColorHtml: null becomes Color.Empty and is then kept out
            // of the XML by ReferenceColor2HtmlSpecified.
            get { return ColorTranslator.ToHtml(ReferenceColor2.GetValueOrDefault(Color.Empty)); }
            set { ReferenceColor2 = ColorTranslator.FromHtml(value); }
        }

        [XmlIgnore]
        public bool DRMNameSpecified {
            get { return !string.IsNullOrWhiteSpace(_DRMName); }
        }

        [OnlyDefineInLevel(new int[] { 0 })]
        [Requirements(false, (string)null, true, false)]
        public override string DRMName {
            get { return _DRMName; }
            set {
                _DRMName = value;
                RaisePropertyChanged("DRMName");
            }
        }

        [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
        [IncludeInGenericFileSignatures]
        [FileRequirements(true, (string)null, true, "CheckPreviewIcon", true, new object[] { })]
        [NotEncryptedByDefault]
        public override string PreviewIconFilename {
            get { return _previewIconFilename; }
            set {
                _previewIconFilename = value;
                // PreviewIconSource is computed from this filename, so bindings to the bitmap are
                // told to re-read it as well.
                RaisePropertyChanged("PreviewIconSource");
                RaisePropertyChanged("PreviewIconFilename");
            }
        }

        /// <summary>
        /// Lookup only: returns a bitmap already in IconCache for the resolved full path and never
        /// reads the disk; any miss gives null.
        /// </summary>
        [XmlIgnore]
        protected override BitmapSource PreviewIconSourceFromCache {
            get {
                if (!PreviewIconFilenameSpecified) {
                    return null;
                }
                // The filename is relative to the folder of the library file this entry came from,
                // so LoadedFromFileInfo must be set; the same full path is the cache key.
                string path = Alphaleonis.Win32.Filesystem.Path.Combine(System.IO.Path.GetDirectoryName(LoadedFromFileInfo.Filename), PreviewIconFilename);
                // IconCache is NonSerialized, so an instance restored by a formatter that skips
                // field initializers may have it null; it is created here before locking.
                if (IconCache == null) {
                    IconCache = new Dictionary<string, FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry>();
                }
                // The dictionary itself is the lock, shared with the writer in PreviewIconSource.
                lock (IconCache) {
                    FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry entry;
                    if (IconCache.TryGetValue(path, out entry)) {
                        return entry.FileContentAsBitmapSource;
                    }
                }
                return null;
            }
        }

        [XmlIgnore]
        public override BitmapSource PreviewIconSource {
            get {
                if (!PreviewIconFilenameSpecified) {
                    return null;
                }
                BitmapSource cached = PreviewIconSourceFromCache;
                if (cached != null) {
                    return cached;
                }
                string path = Alphaleonis.Win32.Filesystem.Path.Combine(System.IO.Path.GetDirectoryName(LoadedFromFileInfo.Filename), PreviewIconFilename);
                if (!System.IO.File.Exists(path)) {
                    return null;
                }
                // Decodes the file at the pixel width set in the application settings.
                var entry = new FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry(path, true, (System.IO.FileInfo)null, Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);
                // With caching switched off, each call decodes the file again and nothing is
                // stored.
                if (Config.ApplicationSettings.ImplantLibraryCacheLoadedPictures) {
                    lock (IconCache) {
                        IconCache[path] = entry;
                    }
                }
                return entry.FileContentAsBitmapSource;
            }
        }

        [XmlIgnore]
        public bool ImplantDriverMeshFilenameSpecified {
            get { return !string.IsNullOrWhiteSpace(_ImplantDriverMeshFilename); }
        }

        [ToothPartTypeAttribute(ToothPartType.SurgicalImplantDriver)]
        [OnlyDefineInLevel(new int[] { 1, 2 })]
        [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
        [IncludeInGenericFileSignatures]
        [ViewerObjectRequirements(true, (string)null, true, (string)null, false, new object[] { })]
        [MandatoryPartInfoProperty(PartInfoProperty.Udi, true, true)]
        [MandatoryPartInfoProperty(PartInfoProperty.ReferenceNumber, true, true)]
        [MandatoryPartInfoProperty(PartInfoProperty.Manufacturer, true, true)]
        [NotEncryptedIfDummy(ImplantDriverMeshFilenamePartToIdentifyDummies)]
        [IsPreviewMesh(EvreNor.ImplantLibraryType.SurgicalKit, true)]
        public string ImplantDriverMeshFilename {
            get { return _ImplantDriverMeshFilename; }
            set {
                // An unchanged filename returns early and raises no notification.
                if (value == _ImplantDriverMeshFilename) {
                    return;
                }
                _ImplantDriverMeshFilename = value;
                RaisePropertyChanged("ImplantDriverMeshFilename");
            }
        }

        [XmlIgnore]
        public bool TagsSpecified {
            get { return !string.IsNullOrWhiteSpace(_tags); }
        }

        [OnlyDefineInLevel(new int[] { 0 })]
        [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
        [Requirements(false, (string)null, true, true)]
        public string Tags {
            get { return _tags; }
            set {
                _tags = value;
                RaisePropertyChanged("Tags");
            }
        }

        /// <summary>
        /// Empty when Tags is not set. Entries are neither trimmed nor dropped when empty, so
        /// "a,,b" gives three items.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<string> TagList {
            get { return Tags?.Split(',', StringSplitOptions.None) ?? Enumerable.Empty<string>(); }
        }

        [XmlIgnore]
        public bool SupplierSpecified {
            get { return !string.IsNullOrWhiteSpace(_Supplier); }
        }

        [OnlyDefineInLevel(new int[] { 0 })]
        [IncludeInGenericSignature(4u, ConditionFlags.All, default(EvaluationMode))]
        [Requirements(true, (string)null, true, false)]
        public override string Supplier {
            get { return _Supplier; }
            set {
                _Supplier = value;
                RaisePropertyChanged("Supplier");
            }
        }

        [XmlIgnore]
        public bool SupplierLinkSpecified {
            get { return !string.IsNullOrWhiteSpace(_SupplierLink); }
        }

        [OnlyDefineInLevel(new int[] { 0 })]
        [IncludeInGenericSignature(4u, ConditionFlags.All, default(EvaluationMode))]
        [Requirements(true, (string)null, true, false)]
        public override string SupplierLink {
            get { return _SupplierLink; }
            set {
                _SupplierLink = value;
                RaisePropertyChanged("SupplierLink");
            }
        }

        [OnlyDefineInLevel(new int[] { 0 })]
        [IncludeInGenericSignature(6u, ConditionFlags.All, default(EvaluationMode))]
        [IncludeInGenericFileSignatures]
        [FileRequirements(true, (string)null, true, "CheckSupplierIcon", true, new object[] { })]
        [NotEncryptedByDefault]
        public override string SupplierIconFilename {
            get { return _supplierIconFilename; }
            set {
                _supplierIconFilename = value;
                RaisePropertyChanged("SupplierIconSource");
                RaisePropertyChanged("SupplierIconFilename");
            }
        }

        [XmlIgnore]
        protected override BitmapSource SupplierIconSourceFromCache {
            get {
                if (!SupplierIconFilenameSpecified) {
                    return null;
                }
                string path = Alphaleonis.Win32.Filesystem.Path.Combine(System.IO.Path.GetDirectoryName(LoadedFromFileInfo.Filename), SupplierIconFilename);
                if (IconCache == null) {
                    IconCache = new Dictionary<string, FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry>();
                }
                lock (IconCache) {
                    FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry entry;
                    if (IconCache.TryGetValue(path, out entry)) {
                        return entry.FileContentAsBitmapSource;
                    }
                }
                return null;
            }
        }

        [XmlIgnore]
        public override BitmapSource SupplierIconSource {
            get {
                if (!SupplierIconFilenameSpecified) {
                    return null;
                }
                BitmapSource cached = SupplierIconSourceFromCache;
                if (cached != null) {
                    return cached;
                }
                string path = Alphaleonis.Win32.Filesystem.Path.Combine(System.IO.Path.GetDirectoryName(LoadedFromFileInfo.Filename), SupplierIconFilename);
                if (!System.IO.File.Exists(path)) {
                    return null;
                }
                var entry = new FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry(path, true, (System.IO.FileInfo)null, Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);
                if (Config.ApplicationSettings.ImplantLibraryCacheLoadedPictures) {
                    lock (IconCache) {
                        IconCache[path] = entry;
                    }
                }
                return entry.FileContentAsBitmapSource;
            }
        }

        [XmlIgnore]
        public bool LegalInformationSpecified {
            get { return !string.IsNullOrWhiteSpace(_LegalInformation); }
        }

        [OnlyDefineInLevel(new int[] { 0 })]
        [IncludeInGenericSignature(4u, ConditionFlags.All, default(EvaluationMode))]
        [Requirements(false, (string)null, true, false)]
        public override string LegalInformation {
            get { return _LegalInformation; }
            set {
                _LegalInformation = value;
                RaisePropertyChanged("LegalInformation");
            }
        }

        [XmlIgnore]
        public bool WarrantyInformationSpecified {
            get { return !string.IsNullOrWhiteSpace(_WarrantyInformation); }
        }

        [OnlyDefineInLevel(new int[] { 0 })]
        [IncludeInGenericSignature(4u, ConditionFlags.All, default(EvaluationMode))]
        [Requirements(true, (string)null, true, false)]
        public override string WarrantyInformation {
            get { return _WarrantyInformation; }
            set {
                _WarrantyInformation = value;
                RaisePropertyChanged("WarrantyInformation");
            }
        }

        [XmlIgnore]
        public override Vec3? AxisOcclusal {
            // The geometry frame is fixed: occlusal axis +Z, asymmetric axis +Y, reference point
            // at the origin. The setters ignore any value, so assigned values are lost.
            get { return Vec3.AxisZ; }
            set { }
        }

        [XmlIgnore]
        public override Vec3? AxisAsymmetric {
            get { return Vec3.AxisY; }
            set { }
        }

        [XmlIgnore]
        public override Vec3? ReferencePoint {
            get { return Vec3.Zero; }
            set { }
        }

        [XmlIgnore]
        public override Vec3? AxisRotationMarker {
            // No rotation marker; always null, and assignments are ignored.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Order matters: the base load creates the loaded instance, it is stored as the tooth's
        /// surgical guide driver, and only then positioned. PositionComponent reads the guide's
        /// sleeve and drill handle and does nothing while the instance has no Tooth.
        /// </summary>
        public override ImplantDriver LoadToTooth(Tooth t, ToothPartTypeCollection onlyLoadThese = null, Scene scene = null) {
            ImplantDriver loaded = base.LoadToTooth(t, onlyLoadThese, scene);
            t.SurgicalGuideConfiguration.ImplantDriver = loaded;
            loaded.PositionComponent();
            return loaded;
        }

        /// <summary>
        /// Reads the same slot that LoadToTooth fills and RemoveFromTooth clears.
        /// </summary>
        public override LibraryDataForDentalScene<ImplantDriver> GetAlreadyLoadedConfig(Tooth t) {
            return t.SurgicalGuideConfiguration.ImplantDriver;
        }

        /// <summary>
        /// Same load and positioning as LoadToTooth but with no scene, and the tooth's surgical
        /// guide configuration is not updated, so GetAlreadyLoadedConfig will not return this
        /// instance.
        /// </summary>
        public ImplantDriver LoadToToothWithoutSurgicalGuideConfiguration(Tooth t, ToothPartTypeCollection onlyLoadThese = null) {
            ImplantDriver loaded = base.LoadToTooth(t, onlyLoadThese, null);
            loaded.PositionComponent();
            return loaded;
        }

        public override void RemoveFromTooth() {
            // A driver not on a tooth has nothing to remove. The configuration slot is cleared
            // before the base removal runs.
            if (this.Tooth == null) {
                return;
            }
            this.Tooth.SurgicalGuideConfiguration.ImplantDriver = null;
            base.RemoveFromTooth();
        }

        /// <summary>
        /// Builds the matrix that places the driver mesh on a sleeve by multiplying in order: the
        /// drill handle's depth offset along Z, the sleeve part's stored "ImplantMatrixLibrary"
        /// matrix, then the sleeve part's world matrix. If the sleeve has no tooth or no sleeve
        /// part, the editor transform is used instead when given. For example, a handle with
        /// DepthOffset 2 and no sleeve part or editor transform gives a pure translation of (0, 0,
        /// 2).
        /// </summary>
        public Matrix4 GetMeshTransformationToCompatibleSleeve(Sleeve sleeve, DrillHandle usedHandle, Matrix4? sleeveTransForEditor = default) {
            Matrix4 transformation = Matrix4.Identity;
            // A handle without a specified depth offset adds no translation, and neither does a
            // null handle.
            if (usedHandle != null && usedHandle.DepthOffsetSpecified) {
                transformation *= Matrix4.Translation(Vec3.AxisZ * (double)usedHandle.DepthOffset.Value);
            }
            // Either the sleeve's tooth or its sleeve part may be missing; both cases go to the
            // editor transform branch.
            ToothPart sleevePart = sleeve.Tooth != null ? sleeve.Tooth[ToothPartType.Sleeve] : null;
            if (sleevePart != null) {
                Matrix4? libraryMatrix = sleevePart.GetMeshData_Matrix4("ImplantMatrixLibrary");
                if (libraryMatrix.HasValue) {
                    transformation *= libraryMatrix.Value;
                }
                transformation *= sleevePart.MatrixToWorld;
            } else if (sleeveTransForEditor.HasValue) {
                transformation *= sleeveTransForEditor.Value;
            }
            return transformation;
        }

        /// <summary>
        /// Placeholder meshes are refused in a Scene and allowed in any other viewer; the method is
        /// virtual, so subclasses can change the rule.
        /// </summary>
        protected virtual bool AllowDummyCreation(Viewer viewer) {
            return !(viewer is Scene);
        }

        /// <summary>
        /// Only the SurgicalImplantDriver part type gets a placeholder; other types, and viewers
        /// refused by AllowDummyCreation, get null.
        /// </summary>
        public override ViewerObject CreateDummyObject(Viewer viewer, ToothPartType tpt) {
            if (tpt != ToothPartType.SurgicalImplantDriver || !AllowDummyCreation(viewer)) {
                return null;
            }
            // A cylinder starting at z = -5 with its axis along +Z stands in for the missing
            // driver mesh.
            return MeshFactoryDotNet.CreateCylinder(viewer, Vec3.AxisZ * -5d, Vec3.AxisZ, 1f, 1f, 30, 5, 1, default(FeatureLabel), default(FeatureLabel), default(FeatureLabel));
        }

        /// <summary>
        /// Per-instance cache of decoded icons keyed by full path, shared by the preview and
        /// supplier icon getters and locked on itself.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        internal Dictionary<string, FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry> IconCache = new Dictionary<string, FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry>();

        public ImplantDriver() {
        }

        /// <summary>
        /// Keeps a deep clone of the source file info, whose Filename the icon, cache-check and
        /// Validate paths resolve against, and records the generic library entry this instance was
        /// generated from.
        /// </summary>
        public ImplantDriver(LibraryFileLoadedFromDisk source, IConfigWithPartInfo configSourceUsedToGenerateThisInstance) {
            LoadedFromFileInfo = source != null ? source.CloneDeep((ReflectionCache)null) as LibraryFileLoadedFromDisk : null;
            this.GenericLibraryEntrySource = configSourceUsedToGenerateThisInstance;
        }

        [XmlIgnore]
        public bool PartInfoPublicKeySpecified {
            get { return _PartInfoPublicKey != null; }
        }

        [XmlElement("PartInfoKeyInfo")]
        [IncludeInGenericSignature(3u, ConditionFlags.All, default(EvaluationMode))]
        public PartInfoKeyValue PartInfoPublicKey {
            get { return _PartInfoPublicKey; }
            set {
                // Compares references, not contents, so assigning an equal but different key
                // object still notifies.
                if (ReferenceEquals(_PartInfoPublicKey, value)) {
                    return;
                }
                _PartInfoPublicKey = value;
                RaisePropertyChanged("PartInfoPublicKey");
            }
        }

        [XmlIgnore]
        public override bool PartInfoKeyInfoSpecified {
            get { return _PartInfoPublicKey != null; }
        }

        /// <summary>
        /// Interface view of PartInfoPublicKey; the setter casts with as, so any IPartInfoKeyValue
        /// that is not a PartInfoKeyValue is stored as null.
        /// </summary>
        [XmlIgnore]
        public override IPartInfoKeyValue PartInfoKeyInfo {
            get { return PartInfoPublicKey; }
            set { PartInfoPublicKey = value as PartInfoKeyValue; }
        }

        [XmlIgnore]
        public override List<Type> GenericLibraryEntryTypes {
            // Uses the kit's list of supported generic entry types instead of keeping its own.
            get { return Kit.SupportedGenericLibraryEntryTypes; }
        }

        [XmlIgnore]
        public override object ImplantLibraryType {
            get { return EvreNor.ImplantLibraryType.SurgicalKit; }
        }

        [XmlIgnore]
        public override string ImplantLibraryTypeString {
            // Name of the enum member returned by ImplantLibraryType, which here is always
            // "SurgicalKit".
            get { return Enum.GetName(typeof(EvreNor.ImplantLibraryType), this.ImplantLibraryType); }
        }

        /// <summary>
        /// Searches the kit library for a driver in a kit with the same KitKeyword whose
        /// configuration equals this one, checking signatures only when checkSignature is set. A
        /// match whose cache is stale is replaced by the reloaded entry. With no match and
        /// fast-start caching on, the entry may be reloaded from its own file. Cache-invalid and
        /// blacklisted errors give null, and a missing compatibility gives null and fills
        /// missingCompatibilities.
        /// </summary>
        public override ILibraryEntryWithSignature FindInstalled(bool checkSignature, out List<Type> missingCompatibilities) {
            LibraryDataForDentalScene<ImplantDriver> installed = Config.KitLibrary.Entries
                .Where(k => k != null && k.KitKeyword == KitKeyword)
                .SelectMany(k => k.ImplantDrivers)
                .FirstOrDefault(d => d != null && d.ConfigurationEquals(this, checkSignature, true));
            // Set before the try block so the out parameter is an empty list on every path except
            // the compatibility error.
            missingCompatibilities = new List<Type>();
            try {
                if (installed != null) {
                    ILibraryDataForDentalScene reloaded;
                    // When the cache check fails, the reloaded instance is returned in place of
                    // the stale one; when it passes, the found instance is returned below.
                    if (!installed.CheckCacheIsValid(out reloaded, false)) {
                        return reloaded;
                    }
                } else if (!WasReloadedFromFile && Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart) {
                    // Reloading happens only when one of the two fast-start modes that skip
                    // looking for changed files or folders is on.
                    if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles || Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders) {
                        installed = ReLoadFromFile();
                        if (installed != null) {
                            installed.WasReloadedFromFile = true;
                        }
                    }
                }
                return installed;
            } catch (FileUtils.CacheInvalidException) {
            } catch (BlacklistedLibraryException) {
            } catch (MissingLibraryTypeCompatibilityException e) {
                // The missing types are copied into the out list so callers can report them; the
                // method still returns null.
                missingCompatibilities = new List<Type>(e.MissingCompatibleLibraryTypes);
            }
            return null;
        }

        public override LibraryDataForDentalScene<ImplantDriver> ReLoadFromFile() {
            return Config.KitLibrary.ReLoadFromFile(this) as ImplantDriver;
        }

        public override void CheckCachesAndReloadIfNecesarry() {
            // Checks and reloads the whole kit library folder that holds this entry's file, not
            // just this entry.
            Config.KitLibrary.CheckCachesAndReloadIfNecesarry(System.IO.Path.GetDirectoryName(LoadedFromFileInfo.Filename), true);
        }

        public override string CacheFilePrefix {
            get { return "kitLibraryCache"; }
        }

        /// <summary>
        /// Joins two results: reflection-driven checks of the properties and referenced files,
        /// resolved against the entry's folder, and the regulatory clearance check. The ref sets
        /// let repeated calls skip files and keywords already validated.
        /// </summary>
        public ValidateResult Validate(object scene, ref HashSet<string> alreadyValidatedFiles, ref HashSet<string> alreadyValidatedKeywords) {
            return ImplantDataQualityAnalysis.ValidateByReflection(this, scene as Viewer, System.IO.Path.GetDirectoryName(LoadedFromFileInfo.Filename), ref alreadyValidatedFiles, ref alreadyValidatedKeywords)
                + ImplantDataQualityAnalysis.CheckRegulatoryClearance((ILibraryDataForDentalScene)this, true, false);
        }

        /// <summary>
        /// A driver already on a tooth is only repositioned. Otherwise it is loaded onto
        /// backupTooth, after the backing driver is removed from its tooth, but only when signed or
        /// UseAnyWay is set; when neither is set nothing happens.
        /// </summary>
        public void UpdateComponent(ISurgicalKitComponent backingComponent, Tooth backupTooth) {
            if (this.Tooth != null) {
                PositionComponent();
                return;
            }
            if (IsSigned || UseAnyWay) {
                (backingComponent as ImplantDriver)?.RemoveFromTooth();
                LoadToTooth(backupTooth, null, null);
            }
        }

        /// <summary>
        /// Places every loaded mesh part of the driver: each part is first given the inverse of its
        /// stored "ImplantMatrixLibrary" matrix as world matrix, then moved onto the surgical
        /// guide's sleeve. Mesh transformations are applied before the world matrix is replaced and
        /// again after it is final.
        /// </summary>
        public void PositionComponent() {
            if (this.Tooth == null) {
                return;
            }
            // Loops over all part types of this library data type; types that have no part on the
            // tooth are skipped.
            foreach (ToothPartType partType in LibraryDataForDentalScene<ImplantDriver>.ToothPartTypes) {
                ToothPart part = this.Tooth[partType];
                if (part != null) {
                    part.ApplyTransformationToMesh();
                    Matrix4? libraryMatrix = part.GetMeshData_Matrix4("ImplantMatrixLibrary");
                    if (libraryMatrix.HasValue) {
                        // The inverse undoes the placement stored with the mesh, taking the part
                        // back to the library frame before the sleeve transform is added.
                        part.MatrixToWorld = libraryMatrix.Value.Inverse();
                    } else {
                        // A part with no stored matrix gets the identity saved, so later calls
                        // find a value; its world matrix is left as it was on this pass.
                        part.SetMeshData_Matrix4("ImplantMatrixLibrary", Matrix4.Identity);
                    }
                    // Without a sleeve in the guide configuration the part keeps only the
                    // library-frame matrix; the drill handle may be null, which adds no depth
                    // offset.
                    if (part?.Tooth?.SurgicalGuideConfiguration?.Sleeve != null) {
                        part.MatrixToWorld *= GetMeshTransformationToCompatibleSleeve(part.Tooth.SurgicalGuideConfiguration.Sleeve, part.Tooth.SurgicalGuideConfiguration.DrillHandle, null);
                    }
                    part.ApplyTransformationToMesh();
                }
            }
        }

        [XmlIgnore]
        private static Dictionary<string, ViewerObject> _dummyCaches = new Dictionary<string, ViewerObject>();
    }
}
