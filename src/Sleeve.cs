/*
 * Holds the library settings of one surgical-guide sleeve and places that sleeve on a tooth. The
 * settings are XML-bound: names, keywords, mesh and icon files, axes, official dimensions,
 * compatible kits and windows, and their setters raise change notifications. Compatibility queries
 * over CompatibleKits, or positions computed from drill protocols, give the sorted possible
 * positions for the tooth's kit and implant. LoadToTooth and the LoadSleeveToTooth overloads
 * attach the sleeve to a Tooth and then call PositionParts, which picks a SleevePosition and runs
 * PositionPart on each present part. PositionPart rebuilds a part's world matrix and stores
 * heights and matrices as mesh data, which PositionOffset, ManualRotationAngle and the height
 * getters read back later.
 */
using DentalConfig;
using DentalConfig.TypeExtensions;
using DentalConfig.GenericLibrary;
using DentalConfig.Utils;
using DentalBaseDotNet;
using welnodor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using EvreNor.LibraryPartInfoNS;
using System.Collections.ObjectModel;
using System.Resources;
using static DentalBaseDotNet.ViewerObject;

namespace EvreNor
{
    namespace SurgicalGuide
    {
        /// <summary>
        /// Configuration information for sleeves used in surgical guides
        /// </summary>
        [Serializable]
        [GenerateXmlSerializerIncludeAttribute]
        public class Sleeve : LibraryDataForDentalScene<Sleeve>, ISleeveInformation, ICloneableDeep, IValidatable
        {
            #region library entries
            [XmlIgnore]
            private string _SleeveName;

            /// <summary>
            /// Null, empty and whitespace-only names all count as unspecified. XmlSerializer reads
            /// a public bool named after the property plus Specified to decide whether to write the
            /// element, so blank values are left out of the saved XML. The same pattern repeats for
            /// every setting below.
            /// </summary>
            [XmlIgnore] public bool SleeveNameSpecified { get { return !string.IsNullOrWhiteSpace(_SleeveName); } }
            /// <summary>
            /// The setter raises SleeveName on every assignment, including when the value does not
            /// change. The string settings down to WarrantyInformation behave the same way, unlike
            /// the mesh, offset and angle setters further down, which return early on an equal
            /// value.
            /// </summary>
            [DisplayInformation(ImplantLibraryDisplayInformation.IndexName)]
            [RequirementsAttribute(true)]
            [IncludeInGenericSignatureAttribute] public string SleeveName { get { return _SleeveName; } set { _SleeveName = value; RaisePropertyChanged("SleeveName"); } }

            [XmlIgnore]
            private string _SleeveKeyword;

            [XmlIgnore] public bool SleeveKeywordSpecified { get { return !string.IsNullOrWhiteSpace(_SleeveKeyword); } }
            /// <summary>
            /// Pairs with SleeveName: both carry the same
            /// ImplantLibraryDisplayInformation.IndexName value, one on a DisplayInformation
            /// attribute and one on a KeywordAttribute.
            /// </summary>
            [KeywordAttribute(ImplantLibraryDisplayInformation.IndexName, true)]
            [RequirementsAttribute(true)]
            [IncludeInGenericSignatureAttribute] public string SleeveKeyword { get { return _SleeveKeyword; } set { _SleeveKeyword = value; RaisePropertyChanged("SleeveKeyword"); } }

            [XmlIgnore]
            private string _SleeveInnerRadiusName;

            [XmlIgnore] public bool SleeveInnerRadiusNameSpecified { get { return !string.IsNullOrWhiteSpace(_SleeveInnerRadiusName); } }
            /// <summary>
            /// Display name that pairs with SleeveInnerRadiusKeyword through the shared IndexType
            /// attribute value, in the same way the height name and keyword pair through
            /// IndexSubType.
            /// </summary>
            [DisplayInformation(ImplantLibraryDisplayInformation.IndexType)]
            [RequirementsAttribute(true)]
            [IncludeInGenericSignatureAttribute] public string SleeveInnerRadiusName { get { return _SleeveInnerRadiusName; } set { _SleeveInnerRadiusName = value; RaisePropertyChanged("SleeveInnerRadiusName"); } }

            [XmlIgnore]
            private string _SleeveInnerRadiusKeyword;

            [XmlIgnore] public bool SleeveInnerRadiusKeywordSpecified { get { return !string.IsNullOrWhiteSpace(_SleeveInnerRadiusKeyword); } }
            [KeywordAttribute(ImplantLibraryDisplayInformation.IndexType, true)]
            [RequirementsAttribute(true)]
            [IncludeInGenericSignatureAttribute] public string SleeveInnerRadiusKeyword { get { return _SleeveInnerRadiusKeyword; } set { _SleeveInnerRadiusKeyword = value; RaisePropertyChanged("SleeveInnerRadiusKeyword"); } }

            [XmlIgnore]
            private string _SleeveHeightName;

            [XmlIgnore] public bool SleeveHeightNameSpecified { get { return !string.IsNullOrWhiteSpace(_SleeveHeightName); } }
            /// <summary>
            /// Shown by SelectedSubtypeDisplayInformation, which falls back to the translated
            /// not-available text when this name is blank.
            /// </summary>
            [DisplayInformation(ImplantLibraryDisplayInformation.IndexSubType)]
            [RequirementsAttribute(true)]
            [IncludeInGenericSignatureAttribute] public string SleeveHeightName { get { return _SleeveHeightName; } set { _SleeveHeightName = value; RaisePropertyChanged("SleeveHeightName"); } }

            [XmlIgnore]
            private string _SleeveHeightKeyword;

            [XmlIgnore] public bool SleeveHeightKeywordSpecified { get { return !string.IsNullOrWhiteSpace(_SleeveHeightKeyword); } }
            [KeywordAttribute(ImplantLibraryDisplayInformation.IndexSubType, true)]
            [RequirementsAttribute(true)]
            [IncludeInGenericSignatureAttribute] public string SleeveHeightKeyword { get { return _SleeveHeightKeyword; } set { _SleeveHeightKeyword = value; RaisePropertyChanged("SleeveHeightKeyword"); } }

            [XmlIgnore]
            private string _DRMName;

            [XmlIgnore] public bool DRMNameSpecified { get { return !string.IsNullOrWhiteSpace(_DRMName); } }
            /// <summary>
            /// Overrides a base property. It carries RequirementsAttribute(false) and, like
            /// Supplier, SupplierLink, LegalInformation, WarrantyInformation, SupplierIconFilename
            /// and AxisOcclusal, OnlyDefineInLevelAttribute(0).
            /// </summary>
            [OnlyDefineInLevelAttribute(0)]
            [RequirementsAttribute(false)]
            public override string DRMName { get { return _DRMName; } set { _DRMName = value; RaisePropertyChanged("DRMName"); } }

            [XmlIgnore]
            private string _previewIconFilename;

            /// <summary>
            /// The value is combined with the directory of LoadedFromFileInfo.Filename to locate
            /// the icon. For example, a library file dir/sleeve.xml and the value icons/a.png
            /// resolve to dir/icons/a.png. The setter raises PreviewIconSource first, so a bound
            /// image reloads after the filename changes.
            /// </summary>
            [NotEncryptedByDefault]
            [FileRequirements(true, model: null, checkIfUsingAbsolutePaths: true, checkIfFilesAreFoundMethodname: "CheckPreviewIcon",
                validateOnlyWhenDesignSystemIconsShouldBeSaved: true)]//pictures have to be in a subdirectory to allow fast loading
            [IncludeInGenericFileSignatures]
            [IncludeInGenericSignature(generateSignatureForExport: true)]
            public override string PreviewIconFilename { get { return _previewIconFilename; } set { _previewIconFilename = value; RaisePropertyChanged("PreviewIconSource"); RaisePropertyChanged("PreviewIconFilename"); } }

            /// <summary>
            /// Only looks up the cache and never touches the file system. It returns null when no
            /// filename is set or when the resolved absolute path has no cache entry.
            /// </summary>
            [XmlIgnore]
            protected override BitmapSource PreviewIconSourceFromCache
            {
                get
                {
                    // No filename means no icon. LoadedFromFileInfo is only read after this check,
                    // so an entry without an icon needs no load information here.
                    if (!PreviewIconFilenameSpecified)
                        return null;
                    // The cache key is built exactly as in PreviewIconSource. The two must stay in
                    // step, or icons stored there are never found here.
                    var absoluteIconPath = Alphaleonis.Win32.Filesystem.Path.Combine(Path.GetDirectoryName(LoadedFromFileInfo.Filename), PreviewIconFilename);

                    // The field is NonSerialized, so an instance restored by a serializer that
                    // skips field initializers can have a null cache. It is recreated before the
                    // lock, because locking on a null reference throws.
                    if (IconCache == null)
                    {
                        IconCache = new Dictionary<string, FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry>();
                    }
                    // Locked because PreviewIconSource and SupplierIconSource write into this same
                    // dictionary under the same lock.
                    lock (IconCache)
                    {
                        FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry cacheEntry;
                        if (IconCache.TryGetValue(absoluteIconPath, out cacheEntry))
                        {
                            return cacheEntry.FileContentAsBitmapSource;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Resolves the icon in three steps: a cache hit, else null when the file is missing,
            /// else the file decoded at ImplantLibraryIconDecodePixelWidth. The decoded entry is
            /// kept only when ImplantLibraryCacheLoadedPictures is on. With that setting off, every
            /// get decodes the file again.
            /// </summary>
            [XmlIgnore]
            public override BitmapSource PreviewIconSource
            {
                get
                {
                    if (!PreviewIconFilenameSpecified)
                        return null;

                    BitmapSource source = PreviewIconSourceFromCache;
                    if (source != null)
                        return source;

                    var absoluteIconPath = Alphaleonis.Win32.Filesystem.Path.Combine(Path.GetDirectoryName(LoadedFromFileInfo.Filename), PreviewIconFilename);
                    // A missing file gives null rather than an exception, so an icon named in the
                    // XML but absent on disk simply shows nothing.
                    if (!File.Exists(absoluteIconPath))
                        return null;

                    var cacheEntry = new FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry(absoluteIconPath, true, null, Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);
                    if (cacheEntry != null)
                    {
                        if (Config.ApplicationSettings.ImplantLibraryCacheLoadedPictures)
                        {
                            lock (IconCache)
                            {
                                // Indexer assignment overwrites an entry that another caller may
                                // have stored for the same path in the meantime, where Add would
                                // throw.
                                IconCache[absoluteIconPath] = cacheEntry;
                            }
                        }
                        return cacheEntry.FileContentAsBitmapSource;
                    }
                    return PreviewIconSource;
                }
            }

            [XmlIgnore]
            private string _Supplier;

            [XmlIgnore] public bool SupplierSpecified { get { return !string.IsNullOrWhiteSpace(_Supplier); } }
            /// <summary>
            /// One of the three settings limited by OnlyDefineInLevelAttribute(0) that also carry
            /// RequirementsAttribute(true); SupplierLink and WarrantyInformation are the other two.
            /// </summary>
            [OnlyDefineInLevelAttribute(0)]
            [RequirementsAttribute(true)]
            [IncludeInGenericSignature] public override string Supplier { get { return _Supplier; } set { _Supplier = value; RaisePropertyChanged("Supplier"); } }

            [XmlIgnore]
            private string _SupplierLink;

            [XmlIgnore] public bool SupplierLinkSpecified { get { return !string.IsNullOrWhiteSpace(_SupplierLink); } }
            [OnlyDefineInLevelAttribute(0)]
            [RequirementsAttribute(true)]
            [IncludeInGenericSignature] public override string SupplierLink { get { return _SupplierLink; } set { _SupplierLink = value; RaisePropertyChanged("SupplierLink"); } }

            [XmlIgnore]
            private string _supplierIconFilename;

            /// <summary>
            /// Uses the same resolution scheme as PreviewIconFilename. The setter raises
            /// SupplierIconSource before SupplierIconFilename so the bound image refreshes.
            /// </summary>
            [OnlyDefineInLevelAttribute(0)]
            [NotEncryptedByDefault]
            [FileRequirements(true, model: null, checkIfUsingAbsolutePaths: true, checkIfFilesAreFoundMethodname: "CheckSupplierIcon",
                validateOnlyWhenDesignSystemIconsShouldBeSaved: true)]//pictures have to be in a subdirectory to allow fast loading
            [IncludeInGenericFileSignatures]
            [IncludeInGenericSignature(generateSignatureForExport: true)]
            public override string SupplierIconFilename
            {
                get => _supplierIconFilename;
                set
                {
                    _supplierIconFilename = value;
                    RaisePropertyChanged("SupplierIconSource");
                    RaisePropertyChanged("SupplierIconFilename");
                }
            }
            [XmlIgnore]
            public bool SupplierIconFilenameSpecified => !string.IsNullOrWhiteSpace(this._supplierIconFilename);
            /// <summary>
            /// One dictionary for both preview and supplier icons, keyed by absolute path, so both
            /// properties naming the same file share one decoded entry. It is NonSerialized and
            /// XmlIgnore, so it never reaches saved library files.
            /// </summary>
            [NonSerialized]
            [XmlIgnore]
            internal Dictionary<string, FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry> IconCache = new Dictionary<string, FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry>();
            /// <summary>
            /// Mirrors PreviewIconSourceFromCache for SupplierIconFilename, with the same IconCache
            /// and the same key scheme.
            /// </summary>
            [XmlIgnore]
            protected override BitmapSource SupplierIconSourceFromCache
            {
                get
                {
                    if (!SupplierIconFilenameSpecified)
                        return null;
                    var absoluteIconPath = Alphaleonis.Win32.Filesystem.Path.Combine(Path.GetDirectoryName(LoadedFromFileInfo.Filename), SupplierIconFilename);

                    if (IconCache == null)
                    {
                        IconCache = new Dictionary<string, FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry>();
                    }
                    lock (IconCache)
                    {
                        FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry cacheEntry;
                        if (IconCache.TryGetValue(absoluteIconPath, out cacheEntry))
                        {
                            return cacheEntry.FileContentAsBitmapSource;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Mirrors PreviewIconSource: cache lookup, existence check, decode at the configured
            /// pixel width, and optional caching controlled by ImplantLibraryCacheLoadedPictures.
            /// </summary>
            [XmlIgnore]
            public override BitmapSource SupplierIconSource
            {
                get
                {
                    if (!SupplierIconFilenameSpecified)
                        return null;

                    BitmapSource source = SupplierIconSourceFromCache;
                    if (source != null)
                        return source;

                    var absoluteIconPath = Alphaleonis.Win32.Filesystem.Path.Combine(Path.GetDirectoryName(LoadedFromFileInfo.Filename), SupplierIconFilename);
                    if (!File.Exists(absoluteIconPath))
                        return null;

                    var cacheEntry = new FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry(absoluteIconPath, true, null, Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);
                    if (cacheEntry != null)
                    {
                        if (Config.ApplicationSettings.ImplantLibraryCacheLoadedPictures)
                        {
                            lock (IconCache)
                            {
                                IconCache[absoluteIconPath] = cacheEntry;
                            }
                        }
                        return cacheEntry.FileContentAsBitmapSource;
                    }
                    return SupplierIconSource;
                }
            }

            [XmlIgnore]
            private string _LegalInformation;

            [XmlIgnore] public bool LegalInformationSpecified { get { return !string.IsNullOrWhiteSpace(_LegalInformation); } }
            [OnlyDefineInLevelAttribute(0)]
            [RequirementsAttribute(false)]
            [IncludeInGenericSignature] public override string LegalInformation { get { return _LegalInformation; } set { _LegalInformation = value; RaisePropertyChanged("LegalInformation"); } }

            [XmlIgnore]
            private string _WarrantyInformation;

            [XmlIgnore] public bool WarrantyInformationSpecified { get { return !string.IsNullOrWhiteSpace(_WarrantyInformation); } }
            /// <summary>
            /// Required, unlike LegalInformation just above, which carries
            /// RequirementsAttribute(false).
            /// </summary>
            [OnlyDefineInLevelAttribute(0)]
            [RequirementsAttribute(true)]
            [IncludeInGenericSignature] public override string WarrantyInformation { get { return _WarrantyInformation; } set { _WarrantyInformation = value; RaisePropertyChanged("WarrantyInformation"); } }

            [XmlIgnore]
            private string _SleeveMeshFilename;
            [XmlIgnore] public bool SleeveMeshFilenameSpecified { get { return !string.IsNullOrWhiteSpace(_SleeveMeshFilename); } }
            /// <summary>
            /// From here on the mesh filename setters return early when the new string equals the
            /// current one, so re-assigning the same file raises no notification.
            /// </summary>
            [ToothPartType(ToothPartType.Sleeve)]
            [ViewerObjectRequirements(true, checkIfUsingAbsolutePaths: true)]
            [IsPreviewMesh(EvreNor.ImplantLibraryType.Sleeve, true)]
            [IncludeInGenericFileSignatures]
            [IncludeInGenericSignature]
            public string SleeveMeshFilename { get { return _SleeveMeshFilename; } set { if (value == _SleeveMeshFilename) return; _SleeveMeshFilename = value; RaisePropertyChanged("SleeveMeshFilename"); } }

            [XmlIgnore]
            private string _SupportMeshFilename;
            [XmlIgnore] public bool SupportMeshFilenameSpecified { get { return !string.IsNullOrWhiteSpace(_SupportMeshFilename); } }
            /// <summary>
            /// Marked non-physical. Its validation attribute names a check method,
            /// CheckSleeveSupportRequirement, together with the fixed arguments 2, 0 and false.
            /// MinimumPlacementHeight measures this part in preference to the Sleeve part when both
            /// are loaded.
            /// </summary>
            [ToothPartType(ToothPartType.SleeveSupport)]
            [IsNonPhysicalPart]
            [ViewerObjectRequirements(true, checkIfUsingAbsolutePaths: true, checkFileMethodName: "CheckSleeveSupportRequirement", checkMethodParameters: new object[] { 2, 0, false })]
            [IncludeInGenericFileSignatures]
            [IncludeInGenericSignature]
            public string SupportMeshFilename { get { return _SupportMeshFilename; } set { if (value == _SupportMeshFilename) return; _SupportMeshFilename = value; RaisePropertyChanged("SupportMeshFilename"); } }

            [XmlIgnore]
            private string _MinThicknessMeshFilename;
            [XmlIgnore] public bool MinThicknessMeshFilenameSpecified { get { return !string.IsNullOrWhiteSpace(_MinThicknessMeshFilename); } }
            /// <summary>
            /// An optional marker mesh. Like MinimumRimThickness and MinimumRimHeight, it carries
            /// IsGenericLibraryDesignConstraint.
            /// </summary>
            [ToothPartType(ToothPartType.MinThicknessMarker)]
            [IsNonPhysicalPart]
            [IsGenericLibraryDesignConstraint]
            [RequirementsAttribute(false)]
            [IncludeInGenericFileSignatures]
            [IncludeInGenericSignature]
            public string MinThicknessMeshFilename { get { return _MinThicknessMeshFilename; } set { if (value == _MinThicknessMeshFilename) return; _MinThicknessMeshFilename = value; RaisePropertyChanged("MinThicknessMeshFilename"); } }

            [XmlIgnore]
            private Vec3? _AxisOcclusal;

            /// <summary>
            /// Null is the only unspecified state, so a zero or NaN vector is still written to XML.
            /// </summary>
            [XmlIgnore] public bool AxisOcclusalSpecified { get { return _AxisOcclusal != null; } }
            [OnlyDefineInLevelAttribute(0)]
            [RequirementsAttribute(true)]
            [IncludeInGenericSignature]
            public override Vec3? AxisOcclusal
            {
                get
                {
                    return _AxisOcclusal;
                }
                set
                {
                    if (_AxisOcclusal == value) return;
                    _AxisOcclusal = value;
                    // A usable axis (non-null, finite, non-zero) also raises AxisAsymmetric,
                    // because AxisAsymmetric's getter derives its default from this axis when
                    // nothing is stored. A null, NaN, infinite or zero axis raises only
                    // AxisOcclusal, since no default can come from it.
                    if (_AxisOcclusal != null && !_AxisOcclusal.Value.isNaN_Or_Infinity && !_AxisOcclusal.Value.isZeroVector) 
                    { RaisePropertyChanged("AxisOcclusal"); RaisePropertyChanged("AxisAsymmetric"); }
                    else
                        RaisePropertyChanged("AxisOcclusal");
                }
            }

            [XmlIgnore]
            private Vec3? _AxisAsymmetric;

            /// <summary>
            /// Reads the property, not the field, so a derived axis counts as specified. With only
            /// a valid AxisOcclusal set, this is true and XmlSerializer writes the derived value
            /// into the file.
            /// </summary>
            [XmlIgnore] public bool AxisAsymmetricSpecified { get { return AxisAsymmetric != null; } }
            [RequirementsAttribute(true)]
            [IncludeInGenericSignature]
            public override Vec3? AxisAsymmetric
            {
                get
                {
                    // When no value is stored, a default is derived as BasisVector1 of a CPlane
                    // built on AxisOcclusal. If AxisOcclusal is null, NaN, infinite or zero, the
                    // result is null. GetReferenceTransformation uses a CPlane BasisVector0
                    // fallback only in that null case.
                    if (_AxisAsymmetric == null)
                    {
                        if (_AxisOcclusal == null || _AxisOcclusal.Value.isNaN_Or_Infinity || _AxisOcclusal.Value.isZeroVector)
                        {
                            return null;
                        }
                        else
                        {
                            var p = new CPlane(_AxisOcclusal.Value);
                            return p.BasisVector1;
                        }
                    }
                    return _AxisAsymmetric;
                }
                set
                {
                    if (_AxisAsymmetric == value) return;
                    _AxisAsymmetric = value;
                    RaisePropertyChanged("AxisAsymmetric");
                }
            }

            [XmlIgnore]
            private float? _HeightOffsetSleeveReference;

            [XmlIgnore] public bool HeightOffsetSleeveReferenceSpecified { get { return _HeightOffsetSleeveReference != null; } }
            /// <summary>
            /// A scalar applied along the occlusal axis. ReferencePoint scales AxisOcclusal by it,
            /// and GetReferenceTransformation translates by its negative along Z. A null value
            /// counts as 0 in ReferencePoint and adds no translation in GetReferenceTransformation.
            /// </summary>
            [RequirementsAttribute(true)]
            [IncludeInGenericSignature] public float? HeightOffsetSleeveReference { get { return _HeightOffsetSleeveReference; } set { if (_HeightOffsetSleeveReference == value) return; _HeightOffsetSleeveReference = value; RaisePropertyChanged("HeightOffsetSleeveReference"); } }

            [XmlIgnore]
            private float? _RotationMarkerAngle;

            [XmlIgnore] public bool RotationMarkerAngleSpecified { get { return _RotationMarkerAngle != null; } }
            /// <summary>
            /// Interpreted in degrees: AxisRotationMarker and
            /// GetTransformationToCompatibleWithoutReferenceTransformation both divide it by 180
            /// and multiply by pi. When it is null, AxisRotationMarker is null, no marker alignment
            /// rotation is composed, and CanRotate can only be true or null.
            /// </summary>
            [RequirementsAttribute(false)]
            [IncludeInGenericSignature] public float? RotationMarkerAngle { get { return _RotationMarkerAngle; } set { if (_RotationMarkerAngle == value) return; _RotationMarkerAngle = value; RaisePropertyChanged("RotationMarkerAngle"); } }

            [XmlIgnore]
            private float? _MinimumRimThickness;

            [XmlIgnore] public bool MinimumRimThicknessSpecified { get { return _MinimumRimThickness != null; } }
            [RequirementsAttribute(false)]
            [IsGenericLibraryDesignConstraint]
            [IncludeInGenericSignature] public float? MinimumRimThickness { get { return _MinimumRimThickness; } set { if (_MinimumRimThickness == value) return; _MinimumRimThickness = value; RaisePropertyChanged("MinimumRimThickness"); } }

            [XmlIgnore]
            private float? _MinimumRimHeight;

            [XmlIgnore] public bool MinimumRimHeightSpecified { get { return _MinimumRimHeight != null; } }
            /// <summary>
            /// When set, CalculateMinimumPlacementHeight adds it to a measured plane distance.
            /// Without a tooth, MinimumPlacementHeight uses it on its own, clamped at 0.
            /// </summary>
            [RequirementsAttribute(false)]
            [IsGenericLibraryDesignConstraint]
            [IncludeInGenericSignature] public float? MinimumRimHeight { get { return _MinimumRimHeight; } set { if (_MinimumRimHeight == value) return; _MinimumRimHeight = value; RaisePropertyChanged("MinimumRimHeight"); } }

            [XmlIgnore]
            private float? _SleeveGlueChannelOffset;

            [XmlIgnore] public bool SleeveGlueChannelOffsetSpecified { get { return _SleeveGlueChannelOffset != null; } }
            [RequirementsAttribute(false)]
            [IncludeInGenericSignature] public float? SleeveGlueChannelOffset { get { return _SleeveGlueChannelOffset; } set { if (_SleeveGlueChannelOffset == value) return; _SleeveGlueChannelOffset = value; RaisePropertyChanged("SleeveGlueChannelOffset"); } }

            [XmlIgnore]
            private float? _OfficialOuterDiameter;

            [XmlIgnore] public bool OfficialOuterDiameterSpecified { get { return _OfficialOuterDiameter != null; } }
            /// <summary>
            /// Marked Obsolete and, unlike its neighbours, has no requirement or signature
            /// attribute. It is still written to XML whenever it is non-null.
            /// </summary>
            [Obsolete]
            public float? OfficialOuterDiameter { get { return _OfficialOuterDiameter; } set { _OfficialOuterDiameter = value; RaisePropertyChanged("OfficialOuterDiameter"); } }

            [XmlIgnore]
            private float? _OfficialDiameterBody;

            [XmlIgnore] public bool OfficialDiameterBodySpecified { get { return _OfficialDiameterBody != null; } }
            /// <summary>
            /// The official dimension setters below raise a notification on every assignment,
            /// without the equality check used by the offset and angle setters above.
            /// </summary>
            [RequirementsAttribute(true)]
            [IncludeInGenericSignature] public float? OfficialDiameterBody { get { return _OfficialDiameterBody; } set { _OfficialDiameterBody = value; RaisePropertyChanged("OfficialDiameterBody"); } }

            [XmlIgnore]
            private float? _OfficialDiameterCollarMin;

            [XmlIgnore] public bool OfficialDiameterCollarMinSpecified { get { return _OfficialDiameterCollarMin != null; } }
            [RequirementsAttribute(false)]
            [IncludeInGenericSignature] public float? OfficialDiameterCollarMin { get { return _OfficialDiameterCollarMin; } set { _OfficialDiameterCollarMin = value; RaisePropertyChanged("OfficialDiameterCollarMin"); } }

            [XmlIgnore]
            private float? _OfficialDiameterCollarMax;

            [XmlIgnore] public bool OfficialDiameterCollarMaxSpecified { get { return _OfficialDiameterCollarMax != null; } }
            [RequirementsAttribute(false)]
            [IncludeInGenericSignature] public float? OfficialDiameterCollarMax { get { return _OfficialDiameterCollarMax; } set { _OfficialDiameterCollarMax = value; RaisePropertyChanged("OfficialDiameterCollarMax"); } }

            [XmlIgnore]
            private float? _OfficialInnerDiameter;

            [XmlIgnore] public bool OfficialInnerDiameterSpecified { get { return _OfficialInnerDiameter != null; } }
            [RequirementsAttribute(true)]
            [IncludeInGenericSignature] public float? OfficialInnerDiameter { get { return _OfficialInnerDiameter; } set { _OfficialInnerDiameter = value; RaisePropertyChanged("OfficialInnerDiameter"); } }

            [XmlIgnore]
            private float? _OfficialHeight;

            [XmlIgnore] public bool OfficialHeightSpecified { get { return _OfficialHeight != null; } }
            [RequirementsAttribute(true)]
            [IncludeInGenericSignature] public float? OfficialHeight { get { return _OfficialHeight; } set { _OfficialHeight = value; RaisePropertyChanged("OfficialHeight"); } }

            [XmlIgnore]
            private float? _OfficialCollarHeight;

            [XmlIgnore] public bool OfficialCollarHeightSpecified { get { return _OfficialCollarHeight != null; } }
            [RequirementsAttribute(false)]
            [IncludeInGenericSignature] public float? OfficialCollarHeight { get { return _OfficialCollarHeight; } set { _OfficialCollarHeight = value; RaisePropertyChanged("OfficialCollarHeight"); } }

            [XmlIgnore]
            private float? _MillableWithDiameter;

            [XmlIgnore] public bool MillableWithDiameterSpecified { get { return _MillableWithDiameter != null; } }
            [RequirementsAttribute(false)]
            [IncludeInGenericSignature] public float? MillableWithDiameter { get { return _MillableWithDiameter; } set { _MillableWithDiameter = value; RaisePropertyChanged("MillableWithDiameter"); } }

            [XmlIgnore]
            private Color? _SleeveReferenceColor;

            /// <summary>
            /// Both null and Color.Empty count as unspecified. A null color is rendered through
            /// Color.Empty by SleeveReferenceColorHtml, so both cases stay out of the XML.
            /// </summary>
            [XmlIgnore] public bool SleeveReferenceColorSpecified { get { return _SleeveReferenceColor != null && !_SleeveReferenceColor.Value.IsEmpty; } }
            /// <summary>
            /// SleeveReferenceColorHtml is the member XmlSerializer writes, so its Specified flag
            /// forwards to the color's own flag.
            /// </summary>
            [XmlIgnore] public bool SleeveReferenceColorHtmlSpecified { get { return SleeveReferenceColorSpecified; } }
            /// <summary>
            /// Excluded from XML; the HTML string property below is its serialized form under the
            /// element name SleeveReferenceColor.
            /// </summary>
            [XmlIgnore]
            public Color? SleeveReferenceColor { get { return _SleeveReferenceColor; } set { if (_SleeveReferenceColor == value) return; _SleeveReferenceColor = value; RaisePropertyChanged("SleeveReferenceColor"); } }

            /// <summary>
            /// Round-trips through ColorTranslator's HTML form. Reading a value goes through the
            /// SleeveReferenceColor setter, which ignores an unchanged color, so loading the same
            /// color again raises no notification.
            /// </summary>
            [XmlElement("SleeveReferenceColor")]
            [RequirementsAttribute(false)]
            [IncludeInGenericSignature(conditionsAreGeneralizable: true)]
            public string SleeveReferenceColorHtml { get { return ColorTranslator.ToHtml(SleeveReferenceColor ?? Color.Empty); } set { SleeveReferenceColor = ColorTranslator.FromHtml(value); } }

            [XmlIgnore]
            private ObservableCollection<CompatibleKit> _CompatibleKits = new ObservableCollection<CompatibleKit>();

            /// <summary>
            /// A null collection, which the setter accepts, and an empty one both count as
            /// unspecified.
            /// </summary>
            [XmlIgnore] public bool CompatibleKitsSpecified { get { return _CompatibleKits != null && _CompatibleKits.Count() > 0; } }
            /// <summary>
            /// Written as a CompatibleKits element with CompatibleKit children. The setter swaps
            /// the whole collection; edits inside it raise only the collection's own events, not
            /// CompatibleKits.
            /// </summary>
            [XmlArray("CompatibleKits")]
            [XmlArrayItem("CompatibleKit")]
            [RequirementsAttribute(false)]
            [IncludeInGenericSignature]
            public ObservableCollection<CompatibleKit> CompatibleKits { get { return _CompatibleKits; } set { if (_CompatibleKits == value) return; _CompatibleKits = value; RaisePropertyChanged("CompatibleKits"); } }

            [XmlIgnore]
            private bool? _IsRotationSymmetric;

            [XmlIgnore] public bool IsRotationSymmetricSpecified { get { return _IsRotationSymmetric != null; } }
            [RequirementsAttribute(false)]
            [IncludeInGenericSignature(4)] public bool? IsRotationSymmetric { get { return _IsRotationSymmetric; } set { _IsRotationSymmetric = value; RaisePropertyChanged("IsRotationSymmetric"); } }

            [XmlIgnore]
            private bool? _hasDrillProtocol;

            [XmlIgnore] public bool HasDrillProtocolSpecified { get { return _hasDrillProtocol != null; } }
            /// <summary>
            /// A three-state switch that drives most of the compatibility logic. True makes
            /// positions come from drill protocols and rules out free positioning. False with the
            /// value specified makes the sleeve fully universal. Null leaves the decision to
            /// CompatibleKits.
            /// </summary>
            [RequirementsAttribute(false)]
            [IncludeInGenericSignature(6)]
            public bool? HasDrillProtocol { get { return _hasDrillProtocol; } set { _hasDrillProtocol = value; RaisePropertyChanged("HasDrillProtocol"); } }

            [XmlIgnore]
            private string _tags;
            [XmlIgnore] public bool TagsSpecified { get { return !string.IsNullOrWhiteSpace(_tags); } }
            /// <summary>
            /// Stored as one comma-separated string; TagList splits it.
            /// </summary>
            [RequirementsAttribute(false)]
            [IncludeInGenericSignature(6)] public string Tags { get { return _tags; } set { _tags = value; RaisePropertyChanged("Tags"); } }

            /// <summary>
            /// Empty when Tags is not set. Items are not trimmed, so "a, b" yields "a" and " b".
            /// </summary>
            [XmlIgnore]
            public IEnumerable<string> TagList => Tags?.Split(',') ?? Enumerable.Empty<string>();

            [XmlIgnore]
            private ObservableCollection<SleeveWindow> _sleeveWindows = new ObservableCollection<SleeveWindow>();

            /// <summary>
            /// Reads the property, so a null collection assigned through the setter counts as
            /// unspecified instead of throwing.
            /// </summary>
            [XmlIgnore] public bool SleeveWindowsSpecified => SleeveWindows != null && SleeveWindows.Count > 0;
            /// <summary>
            /// Also steers GetOrCalculateMesialAxis. With windows, the guide part's mesial axis is
            /// skipped, and the ridge tangent is rotated using the first window that has an
            /// ExtrusionDirection.
            /// </summary>
            [XmlArrayItem("SleeveWindow")]
            [RequirementsWitExtraValidation(false, extraValidationFullyQualifiedClassName: "CheckExtrusionDirectionsFulfillRequirements",
                extraValidationIsGeneralizable: true)]
            [IncludeInGenericSignature(7)]
            public ObservableCollection<SleeveWindow> SleeveWindows { get { return _sleeveWindows; } set { if (_sleeveWindows == value) return; _sleeveWindows = value; RaisePropertyChanged("SleeveWindows"); } }

            /// <summary>
            /// Filled by SetPossiblePositionsFromDrillProtocols and returned by reference from
            /// GetPossiblePositions for drill-protocol sleeves. LoadToTooth copies the reference
            /// onto the Sleeve it returns.
            /// </summary>
            private IList<PositionProperty> _possiblePositions = new List<PositionProperty>();

            /// <summary>
            /// Together with the implant field below, records the kit keyword and implant ID passed
            /// to SetPossiblePositionsFromDrillProtocols. GetPossiblePositions compares them with
            /// later requests and reports a mismatch; both are reset to null for sleeves without a
            /// drill protocol.
            /// </summary>
            [NonSerialized]
            private string _kitKeywordUsedInSetPossiblePositions;

            [NonSerialized]
            private string _implantKeywordUsedInSetPossiblePositions;

            #endregion

            #region convenience properties

            /// <summary>
            /// A point at the origin of the sleeve in its original coordinate system
            /// </summary>
            [XmlIgnore]
            public override Vec3? ReferencePoint
            {
                // Falls back to +Z when AxisOcclusal is null and to 0 when the height offset is
                // null, so with neither set the point is the origin. Example: AxisOcclusal (0,0,1)
                // and HeightOffsetSleeveReference 2.5 give (0,0,2.5). The setter discards
                // assignments because the value is always derived.
                get { return AxisOcclusal.GetValueOrDefault(Vec3.AxisZ) * (HeightOffsetSleeveReference ?? 0); }
                set { }
            }

            /// <summary>
            /// The asymmetric axis rotated by the RotationMarkerAngle around the occlusal axis, null if no RotationMarkerAngle is defined
            /// </summary>
            [XmlIgnore]
            public override Vec3? AxisRotationMarker
            {
                get
                {
                    if (RotationMarkerAngle == null)
                        return null;
                    // Rotates AxisAsymmetric (default +Y) about AxisOcclusal (default +Z) by the
                    // marker angle converted to radians. Example: an angle of 90 becomes pi/2, so
                    // the rotation is a quarter turn about the occlusal axis applied to the
                    // asymmetric axis.
                    return Matrix4.Rotation(AxisOcclusal.GetValueOrDefault(Vec3.AxisZ), (RotationMarkerAngle ?? 0) / 180f * Math.PI).MultDirMatrix(AxisAsymmetric.GetValueOrDefault(Vec3.AxisY));
                }
                set { }
            }

            /// <summary>
            /// The offset of the current SleevePosition, if not specified the height to the bone level stored on the loaded sleeve part
            /// </summary>
            [XmlIgnore]
            public float? PositionOffset
            {
                get
                {
                    // A selected position with a specified offset takes precedence. Otherwise the
                    // first present part in ToothPartTypes order supplies the
                    // SleeveHeightToBoneLevel mesh value that PositionPart stores. Only that first
                    // part is read, even when its value is null.
                    if (SleevePosition != null && SleevePosition.OffsetSleeveReferenceToImplantBoneLevelSpecified)
                        return SleevePosition.OffsetSleeveReferenceToImplantBoneLevel.Value;
                    if (Tooth == null)
                        return null;
                    foreach (var type in ToothPartTypes)
                    {
                        var part = Tooth[type];
                        if (part != null)
                        {
                            double? result = part.GetMeshData_Double("SleeveHeightToBoneLevel");
                            return (float?)result;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// Rotation values whose magnitude is at or below this threshold count as no rotation
            /// in ManualRotationAngle, PositionPart and GetOrCalculateMesialAxis; each compares
            /// with a strict greater-than.
            /// </summary>
            private const double THRESHOLD_FOR_MIN_MANUAL_ROTATION = 0.00017453292129831807;

            [XmlIgnore]
            public float? ManualRotationAngle
            {
                get
                {
                    if (Tooth == null)
                        return null;
                    foreach (var type in ToothPartTypes)
                    {
                        var part = Tooth[type];
                        if (part != null)
                        {
                            // Only the first present part in ToothPartTypes order is measured. A
                            // result within the threshold is reported as null instead of a
                            // near-zero angle.
                            float result = CalculateManualRotationFromMetadata(part);
                            return Math.Abs(result) > THRESHOLD_FOR_MIN_MANUAL_ROTATION ? result : null;
                        }
                    }
                    return null;
                }
            }
            float? _totalDrillHeightCalculated;
            [XmlIgnore]
            public float? TotalDrillHeightCalculated
            {
                // Computed once and then cached. The value stays null, and is retried on each get,
                // until the tooth has a planning implant config with a calculated implant length
                // and both the implant and sleeve parts exist. Later changes to the implant or
                // sleeve are not reflected unless the setter resets the value.
                get
                {
                    if (_totalDrillHeightCalculated == null)
                    {
                        if (Tooth != null && Tooth.ImplantConfigs != null && Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
                        {
                            if (Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantLengthFromReferenceCalculated != null)
                            {
                                var imp = Tooth[ToothPartType.ImplantForImplantPlanning];
                                var sleeve = Tooth[ToothPartType.Sleeve];
                                if (imp != null && sleeve != null)
                                {

                                    Matrix4 implantMatrixOnOriginalCoordinateSystem = imp.GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault(Matrix4.Identity);
                                    Matrix4 sleeveMatrixOnOriginalCoordinateSystem = sleeve.GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault(Matrix4.Identity);
                                    ImplantConfig iConfig = Tooth.ImplantConfigs.ImplantForImplantPlanningConfig;
                                    // The implant top in its library frame: down the selected
                                    // occlusal axis by the implant length minus the reference
                                    // height offset. Example: axis (0,0,1), length 10 and offset 1
                                    // give (0,0,-9).
                                    Vec3 implantTopOnOriginalCoordinateSystem = -iConfig.SelectedAxisOcclusal * (iConfig.SelectedImplantLengthFromReferenceCalculated.Value - iConfig.SelectedReferenceHeightOffset);

                                    // The distance between the sleeve's ReferencePoint and the
                                    // implant top, each mapped by its part's
                                    // ImplantMatrixOnFileLoad matrix, with identity used when that
                                    // mesh data is missing.
                                    _totalDrillHeightCalculated = (float)((sleeveMatrixOnOriginalCoordinateSystem * ReferencePoint.GetValueOrDefault(Vec3.Zero)).distanceTo(implantMatrixOnOriginalCoordinateSystem * implantTopOnOriginalCoordinateSystem));
                                }
                            }
                        }
                    }
                    return _totalDrillHeightCalculated;
                }
                set { _totalDrillHeightCalculated = value; }
            }
            /// <summary>
            /// the possible positions for this Sleeve when used with the current implant and the current drill kit
            /// </summary>
            [XmlIgnore]
            public IList<PositionProperty> PossiblePositions => GetPossiblePositions(!string.IsNullOrWhiteSpace(Tooth?.SurgicalGuideConfiguration?.SurgicalKitKeyword) ? Tooth.SurgicalGuideConfiguration.SurgicalKitKeyword : "undefined", Tooth?.ImplantConfigs?.ImplantForImplantPlanningConfig);

            /// <summary>
            /// true, if the sleeve has no drill protocol and no possible positions for the current kit and implant; null if it is not loaded to a tooth
            /// </summary>
            [XmlIgnore]
            public bool? CanBePositionedFreely
            {
                get
                {
                    // Order matters: a drill protocol answers false even without a tooth, and only
                    // after that does a missing tooth give null. Otherwise the answer is true when
                    // no positions exist for the tooth's kit (or "undefined" when none is set) and
                    // its planning implant.
                    if (HasDrillProtocol ?? false)
                        return false;
                    if (Tooth == null)
                        return null;
                    return PossiblePositions == null || PossiblePositions.Count == 0;
                }
            }

            /// <summary>
            /// true, if this sleeve has no SurgicalInformation, or one of the compatible kits (all kits for a generic kit, otherwise the selected kit) has no compatible implants specified
            /// </summary>
            [XmlIgnore]
            public bool? IsUniversal
            {
                get
                {
                    if (IsFullyUniversal)
                        return true;
                    if (HasDrillProtocol ?? false)
                        return false;
                    // IsFullyUniversal and the drill-protocol check come first because they need
                    // no tooth. Without a surgical guide configuration the answer is unknown, so
                    // the result is null.
                    if (Tooth?.SurgicalGuideConfiguration == null)
                        return null;
                    var kitKeyword = !string.IsNullOrWhiteSpace(Tooth.SurgicalGuideConfiguration.SurgicalKitKeyword) ? Tooth.SurgicalGuideConfiguration.SurgicalKitKeyword : "undefined";
                    // For a generic kit every compatible kit is considered; otherwise only kits
                    // whose keyword equals the tooth's kit keyword. Example: one kit K without
                    // implants and tooth kit K give true; tooth kit L leaves the set empty, so Any
                    // gives false.
                    IEnumerable<CompatibleKit> kits = (Tooth.SurgicalGuideConfiguration.SurgicalKitData != null && Tooth.SurgicalGuideConfiguration.SurgicalKitData.IsGenericKit) ? CompatibleKits : CompatibleKits.Where(kit => kit != null && kit.KitKeywordSpecified && kit.KitKeyword == kitKeyword);
                    return kits.Any(ck => !ck.CompatibleImplantsSpecified);
                }
            }

            /// <summary>
            /// Case by case: HasDrillProtocol null with no compatible kits gives true;
            /// HasDrillProtocol false gives true; HasDrillProtocol true gives false;
            /// HasDrillProtocol null with at least one kit gives false. No tooth is needed, so the
            /// compatibility and position methods can call it first.
            /// </summary>
            [XmlIgnore]
            public bool IsFullyUniversal => !HasDrillProtocolSpecified && !CompatibleKitsSpecified ? true : HasDrillProtocolSpecified ? !HasDrillProtocol.Value : false;

            /// <summary>
            /// Checks if the Sleeve is "compatible" to the __GenericKit explicitly, that is only if it hast a CompaibleKit specified with the GenericKit keyword. In the other cases this may cause errors in the GUI (like displaying "all Implants" for a universal sleeve)
            /// </summary>
            [XmlIgnore]
            public bool IsExplicitlyCompatibleToGeneric =>
                IsFullyUniversal || (HasDrillProtocol ?? false) ? false :
                CompatibleKits.Any(ck => ck.KitKeyword == "__GenericKit");

            /// <summary>
            /// true, if the Sleeve has a CompatibleKit with a CompatibleImplant with no PossiblePositions specified or no CompatibleImplant specified or the surgical information configuration could not be resolved and the sleeve may be freely placed with all possible heights
            /// </summary>
            [XmlIgnore]
            public bool FreelyPositionableConfigurationExists
            {
                get
                {
                    // With a tooth, CanBePositionedFreely returns only true or false, never null,
                    // so reading Value here cannot throw.
                    if (Tooth != null)
                        return CanBePositionedFreely.Value;
                    if (IsFullyUniversal)
                        return true;
                    if (HasDrillProtocol ?? false)
                    {
                        return false;
                    }
                    // Without a tooth, all implant entries across all kits are inspected. No
                    // entries at all, or any entry without position properties, means free
                    // placement is possible. Example: kit K1 with implant A having positions and
                    // kit K2 with implant B having none give true.
                    var impls = CompatibleKits.SelectMany(kit => kit.CompatibleImplants);
                    if (impls == null || impls.Count() == 0)
                        return true;
                    return impls.Any(ci => ci.PositionProperties == null || ci.PositionProperties.Count == 0);
                }
            }
            #endregion
            #region scene instance specific properties

            /// <summary>
            /// Set by PositionParts. 
            /// </summary>
            [XmlIgnore]
            public PositionProperty SleevePosition { get; private set; }
            /// <summary>
            /// Sets SleevePosition directly, bypassing PositionParts, so no part moves and the
            /// value need not be among PossiblePositions.
            /// </summary>
            public void SetSleevePositionForBackupOrEditorOnly(PositionProperty pp) => SleevePosition = pp;

            /// <summary>
            /// Per-instance memo filled by GetOrCalculateMesialAxis. Once set, it is reused on
            /// every later call unless a usable imported axis replaces it, so moving the tooth does
            /// not recompute it.
            /// </summary>
            [XmlIgnore]
            Vec3? _cachedMesialAxis = null;
            #endregion
            #region PartInfo

            [XmlIgnore]
            LibraryPartInfoNS.PartInfoKeyValue _PartInfoPublicKey;

            [XmlIgnore]
            public bool PartInfoPublicKeySpecified { get { return _PartInfoPublicKey != null; } }
            /// <summary>
            /// Serialized under the element name PartInfoKeyInfo, which is also the name of the
            /// base-class property that forwards here.
            /// </summary>
            [XmlElement("PartInfoKeyInfo")]
            [IncludeInGenericSignature]
            public LibraryPartInfoNS.PartInfoKeyValue PartInfoPublicKey { get { return _PartInfoPublicKey; } set { if (_PartInfoPublicKey == value) return; _PartInfoPublicKey = value; RaisePropertyChanged("PartInfoPublicKey"); } }

            [XmlIgnore]
            public override bool PartInfoKeyInfoSpecified => PartInfoPublicKeySpecified;

            /// <summary>
            /// Exposes PartInfoPublicKey through the base interface. Because of the as cast,
            /// assigning an IPartInfoKeyValue of any other type stores null.
            /// </summary>
            [XmlIgnore]
            public override IPartInfoKeyValue PartInfoKeyInfo { get => PartInfoPublicKey; set => PartInfoPublicKey = value as PartInfoKeyValue; }
            #endregion

            #region interface implementation

            [XmlIgnore]
            public override object ImplantLibraryType => EvreNor.ImplantLibraryType.Sleeve;

            /// <summary>
            /// The Enum.GetName name of the value returned by ImplantLibraryType above, within the
            /// ImplantLibraryType enum.
            /// </summary>
            [XmlIgnore]
            public override string ImplantLibraryTypeString => Enum.GetName(typeof(ImplantLibraryType), ImplantLibraryType);
            #endregion
            #region Cache handling

            /// <summary>
            /// Searches the installed SleeveLibrary for the first entry whose configuration equals
            /// this one; the signature is compared only when checkSignature is true. For a found
            /// entry whose cache is not valid, the reloaded entry from CheckCacheIsValid is
            /// returned instead. Cache-invalid and blacklisted entries give null, and a missing
            /// compatibility gives null with the missing types listed.
            /// </summary>
            public override ILibraryEntryWithSignature FindInstalled(bool checkSignature, out List<Type> missingCompatibilities)
            {
                LibraryDataForDentalScene<Sleeve> foundConfig = Config.SleeveLibrary.Entries.FirstOrDefault(s => s != null && s.ConfigurationEquals(this, checkSignature, true));
                // Assigned before the try so the out parameter has a value on every path,
                // including the handlers that fall through to return null.
                missingCompatibilities = new List<Type>();
                try
                {
                    if (foundConfig != null)
                    {
                        ILibraryDataForDentalScene invalidConfig;
                        // Sleeve's own override can throw MissingLibraryTypeCompatibilityException
                        // when no matching protocol exists. That exception is caught below and its
                        // types are copied into missingCompatibilities.
                        if (!foundConfig.CheckCacheIsValid(out invalidConfig, false))
                        {
                            return invalidConfig;
                        }
                    }
                    else if (!WasReloadedFromFile
                        && Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart
                        && (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles || Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders)
                        )
                    {
                        // When fast-start caching may skip changed config files or folders, an
                        // entry not found in the library is reloaded from its own file. Setting
                        // WasReloadedFromFile on the reloaded entry stops that entry from taking
                        // this branch again.
                        foundConfig = ReLoadFromFile();
                        if (foundConfig != null)
                            foundConfig.WasReloadedFromFile = true;
                    }
                    return foundConfig;
                }
                catch (FileUtils.CacheInvalidException)//happens in CheckCacheIsValid, we can only continue
                {

                }
                catch (BlacklistedLibraryException) //just continue the search, the blacklisted sleeve should not be considered as a candidate
                {

                }
                catch (MissingLibraryTypeCompatibilityException e)
                {
                    missingCompatibilities = new List<Type>(e.MissingCompatibleLibraryTypes);
                }
                return null;
            }

            /// <summary>
            /// Reloads the entry wherefrom the current Sleeve was loaded from and returns the result
            /// (It may happen that the config is no longer in this Library e.g. in licensesystem)
            /// </summary>
            public override LibraryDataForDentalScene<Sleeve> ReLoadFromFile()
            {
                return Config.SleeveLibrary.ReLoadFromFile(this);
            }

            public override void CheckCachesAndReloadIfNecesarry()
            {
                Config.SleeveLibrary.CheckCachesAndReloadIfNecesarry(Path.GetDirectoryName(LoadedFromFileInfo.Filename), true);
            }

            public override string CacheFilePrefix => "sleeveLibraryCache";
            #endregion

            bool? _compatibleProtocolFound = null;
            /// <summary>
            /// Determines if there is a compatibel protocol for the drill protocol if at last one drill protocol is found at some point with the ProtocolLibrary
            /// The protocol may not be in the Protocol library when this method is called
            /// </summary>
            public bool? CompatibleProtocolFound
            {
                // Computed once for a sleeve whose HasDrillProtocol is true: whether any protocol
                // in the ProtocolLibrary lists CAMDescriptorForSelected among its
                // CompatibleSleeves. A false result is cached too, so protocols added later are
                // not noticed by this instance. Other sleeves get null on each call.
                get
                {
                    if (_compatibleProtocolFound == null)
                    {
                        if (HasDrillProtocol == true)
                        {
                            _compatibleProtocolFound = Config.ProtocolLibrary.Entries.Any(protocol => protocol.CompatibleSleeves.Contains(CAMDescriptorForSelected));
                        }
                    }
                    return _compatibleProtocolFound;
                }
            }

            public override bool CheckCacheIsValid(out ILibraryDataForDentalScene reloadedEntry, bool mayShowUnsignedWarning = true)
            {
                bool isValid = base.CheckCacheIsValid(out reloadedEntry, mayShowUnsignedWarning);

                if (isValid)
                {
                    // Checked only when the base cache is valid. Null (no drill protocol) passes,
                    // while false throws with DrillProtocol as the missing type, which
                    // FindInstalled turns into its missingCompatibilities list.
                    if (!(CompatibleProtocolFound ?? true))
                        throw new MissingLibraryTypeCompatibilityException(this, typeof(DrillProtocol));
                }
                return isValid;
            }

            public ValidateResult Validate(object scene, ref HashSet<string> alreadyValidatedFiles, ref HashSet<string> alreadyValidatedKeywords)
            {
                // Concatenates four ValidateResult values with +: the ValidateByReflection result
                // relative to the library file's directory, duplicate implant keywords in the
                // compatible kits, the asymmetric versus occlusal axis check, and regulatory
                // clearance. The hash sets are passed by ref so repeated validation across entries
                // can skip files and keywords already seen. A scene that is not a Viewer is passed
                // on as null.
                return EvreNor.ImplantDataQualityAnalysis.ValidateByReflection(this, scene as DentalBaseDotNet.Viewer, System.IO.Path.GetDirectoryName(LoadedFromFileInfo.Filename), ref alreadyValidatedFiles, ref alreadyValidatedKeywords)
                    + EvreNor.ImplantDataQualityAnalysis.CheckForDuplicateImplantKeywordsInCompatibleKits(this)
                    + ImplantDataQualityAnalysis.CheckAxisAsymmetricVsAxisOcclusal(this)
                    + ImplantDataQualityAnalysis.CheckRegulatoryClearance(this, true, false)
                    ;
            }
            #region Methods
            /// <summary>
            /// A public parameterless constructor, which XmlSerializer needs to create instances
            /// while reading library XML.
            /// </summary>
            public Sleeve()
            {
            }

            /// <summary>
            /// Creates a new instance with the source of the loaded Xml file
            /// </summary>
            /// <param name="source"></param>
            /// <param name="configSourceUsedToGenerateThisInstance">The config source used to generate the current instance.
            /// By default this is simply a reference to the scene instance config file</param>
            public Sleeve(LibraryFileLoadedFromDisk source, IConfigWithPartInfo configSourceUsedToGenerateThisInstance)
            {
                // A null source leaves LoadedFromFileInfo null through the null-conditional call.
                // The icon, cache-check and validation paths later read
                // LoadedFromFileInfo.Filename.
                LoadedFromFileInfo = source?.CloneDeep() as LibraryFileLoadedFromDisk;
                GenericLibraryEntrySource = configSourceUsedToGenerateThisInstance;
            }

            #region Compatibility and possible positions

            /// <summary>
            /// The compatible kits that contain no implant restriction or the compatibility id of the given implant
            /// </summary>
            public IEnumerable<CompatibleKit> KitsForImplant(ImplantConfig implantConfig)
            {
                if (CompatibleKits == null)
                    return new List<CompatibleKit>();
                // implantConfig is dereferenced here without a check, so it must not be null. A
                // blank ID matches only kits without an implant list, because the second condition
                // also requires a non-blank ID.
                var implantCompatibilityID = implantConfig.GetCompatibilityIDOrImplantID();
                return CompatibleKits.Where(kit => !kit.CompatibleImplantsSpecified
                    || kit.CompatibleImplants.Any(ci => ci.ImplantKeyword == implantCompatibilityID && !string.IsNullOrWhiteSpace(implantCompatibilityID)));
            }

            /// <summary>
            /// The compatible implant entry for the given kit (all kits if no kit keyword is given) and implant, null for fully universal sleeves
            /// </summary>
            public CompatibleImplant GetCompatibleImplant(string kitKeyword, ImplantConfig implantConfig)
            {
                // A null config and fully universal sleeves return null before any kit is
                // searched. The first matching entry in kit order wins. Example: kits K1 with
                // implant A and K2 with implants A and B, with no kit keyword and ID A, return
                // K1's entry.
                if (implantConfig == null)
                    return null;
                var implantCompatibilityID = implantConfig.GetCompatibilityIDOrImplantID();
                if (IsFullyUniversal)
                    return null;
                var kits = string.IsNullOrWhiteSpace(kitKeyword)
                    ? CompatibleKits.Where(kit => kit != null)
                    : CompatibleKits.Where(kit => kit != null && kit.KitKeywordSpecified && kit.KitKeyword == kitKeyword);
                return kits.SelectMany(kit => kit.CompatibleImplants)
                    .FirstOrDefault(ci => ci != null && ci.ImplantKeyword == implantCompatibilityID && !string.IsNullOrWhiteSpace(implantCompatibilityID));
            }

            public bool IsCompatiblToImplant(string kitKeyword, ImplantConfig implantConfig)
            {
                // Fully universal sleeves match any kit and implant. Otherwise the kit must be
                // named (a blank keyword never matches) and be among KitsForImplant, so a kit
                // without an implant list accepts every implant.
                if (IsFullyUniversal)
                    return true;
                return KitsForImplant(implantConfig).Any(k => k.KitKeywordSpecified && !string.IsNullOrWhiteSpace(kitKeyword) && k.KitKeyword == kitKeyword);
            }

            /// <summary>
            /// The sorted possible positions for the given kit and implant. For sleeves with drill protocol, the positions set by <see cref="SetPossiblePositionsFromDrillProtocols"/> are returned
            /// </summary>
            public IList<PositionProperty> GetPossiblePositions(string kitKeyword, ImplantConfig implantConfig)
            {
                // Three sources. Fully universal gives a new empty list. A drill protocol gives
                // the stored list, and a mismatch with its recorded inputs is reported but the
                // list is still returned. Otherwise the result is a sorted copy of the matching
                // implant's PositionProperties; ToList makes the copy, so sorting never reorders
                // the library's own list.
                if (IsFullyUniversal)
                    return new List<PositionProperty>();
                if (HasDrillProtocol ?? false)
                {
                    // The comparison runs only after both recorded values are non-null, that is
                    // after SetPossiblePositionsFromDrillProtocols stored them for a
                    // drill-protocol sleeve.
                    if (_kitKeywordUsedInSetPossiblePositions != null && _implantKeywordUsedInSetPossiblePositions != null
                        && (!string.Equals(_kitKeywordUsedInSetPossiblePositions, kitKeyword) || !string.Equals(_implantKeywordUsedInSetPossiblePositions, implantConfig?.GetCompatibilityIDOrImplantID())))
                    {
                        DentalConfig.ErrorReporting.HandleException(new ArgumentException($"{CAMDescriptorForSelected} {nameof(PossiblePositions)} was set with another kit or implant as input in {nameof(GetPossiblePositions)}"), false);
                    }
                    return _possiblePositions;
                }
                var compatibleImplant = GetCompatibleImplant(kitKeyword, implantConfig);
                if (compatibleImplant == null || compatibleImplant.PositionProperties == null)
                    return new List<PositionProperty>();
                var positions = compatibleImplant.PositionProperties.ToList();
                positions.Sort();
                return positions;
            }

            public IList<PositionProperty> GetPossiblePositionsFromDrillProtocols(string kitKeyword, ImplantConfig implantConfig, IEnumerable<DrillProtocol> protocols)
            {
                var result = new List<PositionProperty>();
                // HasDrillProtocol unset falls back to the kit-based GetPossiblePositions. Set to
                // false, or called with a missing kit, implant or protocol list, it returns an
                // empty list. Otherwise each protocol can contribute at most one position for this
                // kit, implant and sleeve, and the result is sorted.
                if (!HasDrillProtocolSpecified)
                    return GetPossiblePositions(kitKeyword, implantConfig);
                if (!HasDrillProtocol.Value || kitKeyword == null || implantConfig == null || protocols == null || !protocols.Any())
                    return result;
                foreach (var protocol in protocols)
                {
                    var position = protocol.GetPositionProperty(kitKeyword, implantConfig, this);
                    if (position != null)
                        result.Add(position);
                }
                result.Sort();
                return result;
            }

            public void SetPossiblePositionsFromDrillProtocols(string kitKeyword, ImplantConfig implantConfig, IEnumerable<DrillProtocol> protocols)
            {
                // For sleeves without a drill protocol only the recorded inputs are cleared.
                // _possiblePositions keeps its previous contents, which GetPossiblePositions does
                // not return for such sleeves.
                if (!HasDrillProtocolSpecified || !HasDrillProtocol.Value)
                {
                    _kitKeywordUsedInSetPossiblePositions = null;
                    _implantKeywordUsedInSetPossiblePositions = null;
                    return;
                }
                _kitKeywordUsedInSetPossiblePositions = kitKeyword;
                _implantKeywordUsedInSetPossiblePositions = implantConfig?.GetCompatibilityIDOrImplantID();
                _possiblePositions = GetPossiblePositionsFromDrillProtocols(kitKeyword, implantConfig, protocols);
            }

            public PositionProperty PositionWithSimilarOffset(PositionProperty position)
            {
                // A position without an offset gives nothing to compare, so the result is null.
                if (!position.OffsetSleeveReferenceToImplantBoneLevelSpecified)
                    return null;
                return PositionWithSimilarOffset(position.OffsetSleeveReferenceToImplantBoneLevel.Value);
            }

            public PositionProperty PositionWithSimilarOffset(float offset)
            {
                // Searches the tooth-dependent PossiblePositions, so the result depends on the
                // tooth's current kit and planning implant.
                if (PossiblePositions == null || PossiblePositions.Count <= 0)
                    return null;
                return PositionWithSimilarOffset(PossiblePositions, offset);
            }

            /// <summary>
            /// The position with the offset closest to <paramref name="offset"/>
            /// </summary>
            public static PositionProperty PositionWithSimilarOffset(IList<PositionProperty> possiblePositions, float offset)
            {
                if (possiblePositions == null || possiblePositions.Count <= 0)
                    return null;
                // Aggregate seeds with the first element and keeps the entry whose offset is
                // nearest. Entries without an offset are skipped unless the running minimum has
                // none, and a strict less-than keeps the earlier entry on ties. Example: offsets
                // 2, 4 and 6 with target 5 give 4. If no entry has an offset, the first element is
                // returned unchanged.
                return possiblePositions.Aggregate((curMin, pp) =>
                {
                    if (pp == null || !pp.OffsetSleeveReferenceToImplantBoneLevelSpecified)
                        return curMin;
                    if (curMin == null || !curMin.OffsetSleeveReferenceToImplantBoneLevelSpecified)
                        return pp;
                    return Math.Abs(pp.OffsetSleeveReferenceToImplantBoneLevel.Value - offset) < Math.Abs(curMin.OffsetSleeveReferenceToImplantBoneLevel.Value - offset) ? pp : curMin;
                });
            }
            #endregion

            /// <summary>
            /// Loads the sleeve into the <paramref name="t"/> or replaces an already loaded sleeve for this tooth. Items that are not in <paramref name="onlyLoadThese"/> are not loaded! If onlyLoadThese is null or empty, all parts defined in the config are loaded
            /// </summary>
            /// <param name="t"></param>
            /// <returns></returns>
            public override Sleeve LoadToTooth(Tooth t, ToothPartTypeCollection onlyLoadThese = null, Scene scene = null)
            {
                // The drill-protocol positions are copied before PositionParts, because
                // PossiblePositions on such a sleeve returns exactly this list. The sleeve is
                // registered on the tooth and then placed with no position, offset or rotation,
                // which picks the first possible position or, when there is none,
                // MinimumPlacementHeight.
                var l = base.LoadToTooth(t, onlyLoadThese, scene);
                if (HasDrillProtocolSpecified)
                {
                    l._possiblePositions = this._possiblePositions;
                }
                t.SurgicalGuideConfiguration.Sleeve = l;
                //support SleevePosition == null and so on
                l.PositionParts(null, null, null);
                return l;
            }

            /// <summary>
            /// Loads the sleeve into the <paramref name="t"/> or replaces an already loaded sleeve for this tooth. Items that are not in <paramref name="onlyLoadThese"/> are not loaded! If onlyLoadThese is null or empty, all parts defined in the config are loaded
            /// </summary>
            /// <param name="t"></param>
            /// <returns></returns>
            public Sleeve LoadSleeveToTooth(Tooth t, PositionProperty sleevePosition, float? offsetIfPositionIsNull, float? initialRotation, ToothPartTypeCollection onlyLoadThese = null, Vec3? importedAxisOrientation = null, Scene scene = null)
            {
                var l = LoadToTooth(t, onlyLoadThese, scene);
                // This positions a second time, after LoadToTooth's default placement. Without an
                // explicit offset, MinimumPlacementHeight plus
                // SurgicalGuideFreelyPlaceableSleeveInitialPlacementOffset is used, both to pick
                // the nearest position and as the free-placement height. Example: 3 plus 0.5 gives
                // 3.5.
                l.PositionParts(sleevePosition, (offsetIfPositionIsNull == null) ? l.MinimumPlacementHeight + Config.ApplicationSettings.SurgicalGuideFreelyPlaceableSleeveInitialPlacementOffset : offsetIfPositionIsNull, initialRotation, importedAxisOrientation);
                return l;
            }

            /// <summary>
            /// Loads the sleeve without a position; <paramref name="sleeveOffsetOverride"/>, when given, replaces the initial placement offset.
            /// </summary>
            public Sleeve LoadSleeveToTooth(Tooth t, float? sleeveOffsetOverride = null, Scene scene = null)
            {
                // Passes the override as offsetIfPositionIsNull with no position or rotation.
                // scene is passed by name to skip onlyLoadThese and importedAxisOrientation.
                return LoadSleeveToTooth(t, null, sleeveOffsetOverride, null, scene: scene);
            }

            /// <summary>
            /// Loads the sleeve into the <paramref name="t"/> or replaces an already loaded sleeve for this tooth. Items that are not in <paramref name="onlyLoadThese"/> are not loaded! If onlyLoadThese is null or empty, all parts defined in the config are loaded
            /// </summary>
            /// <param name="t"></param>
            /// <returns></returns>
            public Sleeve LoadSleeveFullDrillProtocolToTooth(Tooth t, string kitKeyword, ImplantConfig plannedImplantConfig, DrillProtocol drillProtocol, float? initialRotation, ToothPartTypeCollection onlyLoadThese = null, Vec3? importedAxisOrientation = null, Scene scene = null)
            {
                var l = LoadToTooth(t, onlyLoadThese, scene);
                // Restricts the positions to those from this single protocol. drillProtocol must
                // not be null, because its SleeveOffset is read next. If kitKeyword or
                // plannedImplantConfig differ from the tooth's current kit and planning implant,
                // reading PossiblePositions afterwards reports a mismatch through ErrorReporting.
                l.SetPossiblePositionsFromDrillProtocols(kitKeyword, plannedImplantConfig, new[] { drillProtocol });
                // Places the sleeve at the first protocol position. The protocol's SleeveOffset is
                // the fallback offset when that protocol yields no position.
                l.PositionParts(l.PossiblePositions.FirstOrDefault(), drillProtocol.SleeveOffset, initialRotation, importedAxisOrientation);
                return l;
            }

            public override LibraryDataForDentalScene<Sleeve> GetAlreadyLoadedConfig(Tooth t)
            {
                return t.SurgicalGuideConfiguration.Sleeve;
            }

            public override void RemoveFromTooth()
            {
                if (Tooth == null)
                    return;
                // The tooth's sleeve reference is cleared and the configuration is kept in a local
                // before base.RemoveFromTooth runs. Tooth is not read after the base call, and the
                // scene tool and handle are refreshed last.
                Tooth.SurgicalGuideConfiguration.Sleeve = null;
                var config = Tooth.SurgicalGuideConfiguration;
                base.RemoveFromTooth();
                config.UpdateToolAndHandleInScene();
            }

            #region Position and Rotation
            public void MoveUp()
            {
                // Steps through the sorted PossiblePositions. When SleevePosition is not in the
                // list, IndexOf gives -1, so MoveUp moves to the first entry and MoveDown does
                // nothing. At the last or first entry the respective method does nothing.
                var pp = PossiblePositions;
                var index = pp.IndexOf(SleevePosition);
                if (index < pp.Count - 1)
                    PositionParts(pp[index + 1], null, null);
            }

            public void MoveDown()
            {
                var pp = PossiblePositions;
                var index = pp.IndexOf(SleevePosition);
                if (index > 0)
                    PositionParts(pp[index - 1], null, null);
            }


            public float CalculateMinimumPlacementHeight(ViewerObject vo)
            {
                // A null or disposed object has nothing to measure, so the result is 0.
                if (vo == null || vo.IsDisposedViewerObject)
                    return 0;

                // Combines the library matrix with the world matrix to get the part's Z axis and
                // library origin in world space, then fits an oriented box around that axis.
                var mLibrary = vo.GetMeshData_Matrix4("ImplantMatrixLibrary") ?? Matrix4.Identity;
                mLibrary *= vo.MatrixToWorld;
                Vec3 axisZ = mLibrary.MultDirMatrix(Vec3.AxisZ);
                OBox3 obb = vo.GetBoundingBoxO_XY(axisZ);
                Vec3 actVal = mLibrary * Vec3.Zero;
                if (MinimumRimHeight != null)
                {
                    // The rim height plus the distance from the library origin to the box plane
                    // for axisZ. Example: MinimumRimHeight 1.5 and distance 2 give 3.5.
                    return MinimumRimHeight.Value + (float)obb.GetPlane(axisZ).GetDistance(actVal);
                }
                else
                {
                    // Without a rim height, the box's z axis length is doubled and added to the
                    // same distance. Example: z length 4 and distance 2 give 10.
                    return (float)obb.AxisLengths.z * 2 + (float)obb.GetPlane(axisZ).GetDistance(actVal);
                }
            }
            [XmlIgnore]
            float _MinimumPlacementHeight = 0;

            [XmlIgnore]
            public float MinimumPlacementHeight
            {
                get
                {
                    // With a tooth, the SleeveSupport part is measured if present, else the Sleeve
                    // part. Without a tooth, MinimumRimHeight clamped at 0 is used. Either way the
                    // stored value acts as a lower bound. Example: measured 2.8 and stored 3 give
                    // 3.
                    float result = 0;
                    if (Tooth != null)
                    {
                        var spv = Tooth[ToothPartType.SleeveSupport] ?? Tooth[ToothPartType.Sleeve];
                        if (spv != null)
                            result = CalculateMinimumPlacementHeight(spv);
                    }
                    else if (MinimumRimHeight != null)
                        result = Math.Max((float)MinimumRimHeight, result);
                    return Math.Max(result, _MinimumPlacementHeight);
                }
                set
                {
                    _MinimumPlacementHeight = value;
                }
            }

            /// <summary>
            /// Positions the parts according to a position an the given values.
            /// </summary>
            /// <param name="position"></param>
            /// <param name="offsetIfPositionIsNull">The offset used to find a similar position, or the height if no position is available</param>
            /// <param name="initialRotation"></param>
            /// <param name="importedAxisOrientation"></param>
            public void PositionParts(PositionProperty position, float? offsetIfPositionIsNull, float? initialRotation, Vec3? importedAxisOrientation = null)
            {
                // Selection order: an exact member of PossiblePositions is used as is. Otherwise
                // the nearest position by the given position's offset, else by
                // offsetIfPositionIsNull, else the first possible position. Example: positions at
                // offsets 2 and 4 and a foreign position at 3.9 select 4.
                if (PossiblePositions.Contains(position))
                {
                    SleevePosition = position;
                }
                else
                {
                    // A non-null position without an offset, with no fallback offset given, is
                    // kept as SleevePosition even though it is not in PossiblePositions.
                    if (position != null && position.OffsetSleeveReferenceToImplantBoneLevelSpecified)
                        position = PositionWithSimilarOffset(position);
                    else if (offsetIfPositionIsNull != null)
                        position = PositionWithSimilarOffset(offsetIfPositionIsNull.Value);
                    SleevePosition = position ?? PossiblePositions.FirstOrDefault();
                }
                // No position at all means free placement. The height is MinimumPlacementHeight,
                // raised to offsetIfPositionIsNull when larger, and the height overload is called
                // with allowToGoBelowRimHeight false, so it is clamped again there.
                if (SleevePosition == null)
                {
                    float heig = MinimumPlacementHeight;
                    if (offsetIfPositionIsNull != null)
                        heig = Math.Max(offsetIfPositionIsNull.Value, heig);
                    PositionParts(heig, initialRotation ?? 0, false, importedAxisOrientation);
                    return;
                }

                // Each present part is placed at the selected position's height, and the tool and
                // handle are refreshed once after all parts.
                foreach (var type in ToothPartTypes)
                {
                    var part = Tooth[type];
                    if (part != null)
                        PositionPart(part, initialRotation ?? 0, importedAxisOrientation: importedAxisOrientation);
                }

                Tooth.SurgicalGuideConfiguration.UpdateToolAndHandleInScene();
            }

            /// <summary>
            /// Positions the parts according to a position an the given values
            /// </summary>
            /// <param name="height"></param>
            /// <param name="rotation"></param>
            /// <param name="allowToGoBelowRimHeight">If true, the sleeve is not rescaled or adapted, although the sleeve may not be high enough to hold on the bone</param>
            /// <param name="importedAxisOrientation"></param>
            public void PositionParts(float height, float rotation, bool allowToGoBelowRimHeight, Vec3? importedAxisOrientation = null)
            {
                // Tooth is dereferenced without a check, so the sleeve must be loaded to a tooth.
                // The tool and handle are refreshed once after all parts are placed.
                foreach (var type in ToothPartTypes)
                {
                    var part = Tooth[type];
                    if (part != null)
                        PositionPart(part, height, rotation, allowToGoBelowRimHeight, importedAxisOrientation);
                }
                Tooth.SurgicalGuideConfiguration.UpdateToolAndHandleInScene();
            }

            public Matrix4 GetTransformationToCompatibleWithoutReferenceTransformation(string kitkeyword, ImplantConfig config, ref PositionProperty position, ref float initialHeight, float rotation = 0)
            {
                // When no position is passed, one is chosen automatically: the stored list when
                // HasDrillProtocol is specified, else the kit-based list. Both position and
                // initialHeight are ref parameters, so the caller sees the chosen values.
                position ??= HasDrillProtocolSpecified ? _possiblePositions?.FirstOrDefault() : GetPossiblePositions(kitkeyword, config).FirstOrDefault();//auto position
                if (position != null)
                {
                    // A found position fixes the height to its offset, or 0 when it has none,
                    // without any clamping.
                    initialHeight = position.OffsetSleeveReferenceToImplantBoneLevel ?? 0;
                }
                else
                {
                    initialHeight = position != null ? (position.OffsetSleeveReferenceToImplantBoneLevel ?? 0) : initialHeight;
                    // Without a position, the caller's height is clamped between a minimum and the
                    // maximum placement height; the minimum is 0 when placement below rim height
                    // is allowed, else MinimumPlacementHeight. Example: 1 with minimum 2.5 and
                    // maximum 10 gives 2.5.
                    initialHeight = Math.Max(initialHeight, Config.ApplicationSettings.SurgicalGuideSleeveAllowPlacementBelowRimHeight ? 0 : MinimumPlacementHeight);//height 0 has to result in a reference on the top rim of the sleeve
                    initialHeight = Math.Min(initialHeight, Config.ApplicationSettings.SurgicalGuideSleeveMaxPlacementHeight);
                }
                return GetTransformationToCompatibleWithoutReferenceTransformation(config, initialHeight, rotation);
            }

            /// <summary>
            /// Builds the sleeve's library frame from the origin with AxisAsymmetric and
            /// AxisOcclusal, passed in that order (defaults +Z and a CPlane basis vector). When a
            /// height offset exists, it then multiplies by a translation of its negative along Z.
            /// PositionPart uses this for parts that have no ImplantMatrixLibrary entry, and the
            /// windowed mesial-axis calculation uses it too.
            /// </summary>
            public Matrix4 GetReferenceTransformation()
            {
                var axisZ = AxisOcclusal ?? Vec3.AxisZ;
                var axisY = AxisAsymmetric ?? new CPlane(axisZ).BasisVector0;
                var result = Matrix4.TransformationFromCoordinateSystem(
                    Vec3.Zero,
                    axisY,
                    axisZ
                    );

                if (HeightOffsetSleeveReferenceSpecified)
                {
                    result *= Matrix4.Translation(Vec3.AxisZ * -HeightOffsetSleeveReference!.Value);
                }

                return result;
            }

            /// <summary>
            /// Composes, in order: the implant's SelectedBoneHeightOffset along Z, the placement
            /// height along Z, a marker alignment rotation, and the given rotation. The config must
            /// not be null. The given rotation goes to Matrix4.Rotation unconverted, unlike the
            /// degree values from the configs.
            /// </summary>
            public Matrix4 GetTransformationToCompatibleWithoutReferenceTransformation(ImplantConfig config, float height, float rotation)
            {
                var m = Matrix4.Identity;

                if (config.SelectedBoneHeightOffset != null)
                {
                    m *= Matrix4.Translation(Vec3.AxisZ * config.SelectedBoneHeightOffset.Value);
                }
                m *= Matrix4.Translation(Vec3.AxisZ * height);

                // Applied only when this sleeve defines RotationMarkerAngle and the implant's
                // marker offset is not NaN. Config angles are degrees: offsets 30 and 15 with
                // marker 20 give 25 degrees, converted to radians on the next line.
                if (RotationMarkerAngleSpecified && !double.IsNaN(config.SelectedRotationMarkerToReferenceOffset))
                {
                    var singlerrot = config.SelectedRotationMarkerToReferenceOffset + config.SelectedReferenceRotationOffset - RotationMarkerAngle.Value;
                    m *= Matrix4.Rotation(Vec3.AxisZ, singlerrot / 180 * Math.PI);
                }
                m *= Matrix4.Rotation(Vec3.AxisZ, rotation);

                return m;
            }


            public void PositionPart(ToothPart tp, float rotation, Vec3? importedAxisOrientation = null)
            {
                // The selected position's offset (0 when it has none), or MinimumPlacementHeight
                // when no position is selected. allowToGoBelowRimHeight is true, so a position's
                // own offset is not raised to the rim minimum.
                var height = SleevePosition != null ? SleevePosition.OffsetSleeveReferenceToImplantBoneLevel ?? 0 : MinimumPlacementHeight;
                PositionPart(tp, height, rotation, true, importedAxisOrientation);
                tp.ApplyTransformationToMesh();
            }

            /// <summary>
            /// Null when the tooth, its implant configs or the planning config is missing. True
            /// when the implant has a NaN marker offset or this sleeve has no RotationMarkerAngle.
            /// False means the marker alignment fixes the rotation, and PositionPart then skips the
            /// mesial and manual rotations.
            /// </summary>
            public bool? CanRotate => Tooth is null || Tooth.ImplantConfigs is null || Tooth.ImplantConfigs.ImplantForImplantPlanningConfig is not { } impCfg ?
                null : double.IsNaN(impCfg.SelectedRotationMarkerToReferenceOffset) || !RotationMarkerAngleSpecified;

            public void PositionPart(ToothPart tp, double height, double rotation, bool allowToGoBelowRimHeight, Vec3? importedAxisOrientation = null)
            {
                // Example: -1 with allowToGoBelowRimHeight true becomes 0; with it false and
                // MinimumPlacementHeight 2.5 it becomes 2.5; anything above
                // SurgicalGuideSleeveMaxPlacementHeight is cut to that maximum.
                height = Math.Max(height, allowToGoBelowRimHeight ? 0 : MinimumPlacementHeight);//height 0 has to result in a reference on the top rim of the sleeve
                height = Math.Min(height, Config.ApplicationSettings.SurgicalGuideSleeveMaxPlacementHeight);

                //reset MatrixToWorld to MatrixFromLibrary, if there is no MatrixFromLibrary, we use the Sleeve Reference
                var matrixFromLib = tp.GetMeshData_Matrix4("ImplantMatrixLibrary");

                // Every call starts from the library pose, so repeated positioning does not stack
                // transforms. A part without a library matrix gets the reference transformation
                // and an identity ImplantMatrixLibrary, so later calls take this first branch with
                // the identity matrix.
                if (matrixFromLib != null)
                {
                    tp.MatrixToWorld = matrixFromLib.Value.Inverse();
                    tp.ApplyTransformationToMesh();
                }
                else
                {
                    Matrix4 m = GetReferenceTransformation();
                    tp.MatrixToWorld = m;
                    tp.ApplyTransformationToMesh();
                    tp.SetMeshData_Matrix4("ImplantMatrixLibrary", Matrix4.Identity);
                }
                // oldOcc will hold the implant's library occlusal axis, so the final axis can be
                // checked against it at the end.
                Vec3? oldOcc = null;
                var rotationMatrix = Matrix4.Identity;
                if (tp.Tooth != null)
                {
                    ImplantConfig iConf = null;
                    if (tp.Tooth.ImplantConfigs != null && tp.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
                    {
                        iConf = tp.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig;
                        // The rotation is passed as 0 here; the mesial and manual rotations are
                        // applied separately in world space further down.
                        tp.MatrixToWorld *= GetTransformationToCompatibleWithoutReferenceTransformation(iConf, (float)height, 0);
                    }
                    var imp = tp.Tooth[ToothPartType.ImplantForImplantPlanning];
                    if (imp != null)
                    {
                        // The implant's library matrix and then its world matrix are appended,
                        // which places the sleeve in the implant's world pose.
                        var mImp = imp.GetMeshData_Matrix4("ImplantMatrixLibrary");
                        if (mImp != null)
                            tp.MatrixToWorld *= mImp.Value;
                        tp.MatrixToWorld *= imp.MatrixToWorld;
                        oldOcc = imp.AxisOcclusalFromLibrary(iConf);
                    }

                    Vec3 axisZ = tp.MatrixToWorld.MultDirMatrix(Vec3.AxisZ);

                    // Null when there is no usable imported axis, no cached axis, no usable guide
                    // part and no ridge curve. In that case the part keeps its Y axis and
                    // AxisMesial is derived from it in the else branch.
                    Vec3? mesialAxis = GetOrCalculateMesialAxis(tp, rotation, importedAxisOrientation, axisZ);
                    if (mesialAxis != null)
                    {
                        var X = mesialAxis ?? Vec3.Zero;

                        // A signed angle about the part's world Z between the mesial axis and the
                        // part's Y axis. The rotation matrix below turns the part by this angle
                        // about its Z axis through its origin.
                        double angleBetweenYZ = -X.CalculateInnerAngleRightHandedSigned(tp.MatrixToWorld.MultDirMatrix(Vec3.AxisY), tp.MatrixToWorld.MultDirMatrix(Vec3.AxisZ));
                        // When an imported axis is given but rotation is locked by the marker, the
                        // angle from the imported axis is compared with the locked pose. A
                        // difference above 0.01 throws in unit-test mode.
                        if (importedAxisOrientation.HasValue && CanRotate == false)
                        {
                            var result = -X.CalculateInnerAngleRightHandedSigned(importedAxisOrientation.Value, tp.MatrixToWorld.MultDirMatrix(Vec3.AxisZ));
                            //to ensure against small rounding errors when no rotation is needed
                            if (angleBetweenYZ - result > 0.01)
                            {
                                if (Config.ApplicationSettings.UnitTestMode)
                                    throw new PlacementErrorException(this);
                                if (Viewer.CustomerID == 0) //internal dev
                                    Trace.Assert(false, "inconsistency in importedAxisOrientation");
                            }
                        }
                        rotationMatrix = Matrix4.Rotation(tp.MatrixToWorld.MultDirMatrix(Vec3.AxisZ), angleBetweenYZ, tp.MatrixToWorld * Vec3.Zero);
                        // The rotation and the RotatedToMesialAxis flag apply only when rotation
                        // is not locked; AxisMesial is recorded either way.
                        if (CanRotate != false)
                        {
                            tp.MatrixToWorld *= rotationMatrix;
                            tp.SetMeshData_Int("RotatedToMesialAxis", 1);
                        }
                        tp.AxisMesial = X;
                    }
                    else
                    {
                        tp.AxisMesial = (tp.MatrixToWorld.MultDirMatrix(Vec3.AxisY).GetOrthogonalized(axisZ));
                    }
                    // Stores the height relative to the implant reference, that is the placement
                    // height plus the bone height offset. Example: 3 plus 1.5 gives 4.5.
                    tp.SetMeshData_Double("SleeveHeightToImplantReference", height + (iConf?.SelectedBoneHeightOffset ?? 0));
                }
                // Recorded on the first placement and again whenever an imported axis is given.
                // CalculateManualRotationFromMetadata measures manual rotation against this matrix
                // when no mesial axis is available.
                if ((tp.GetMeshData_Matrix4("SleeveMatrixOnInitialPlacement") == null || importedAxisOrientation != null))
                {
                    if (CanRotate != false)
                        tp.SetMeshData_Matrix4("SleeveMatrixOnInitialPlacement", tp.MatrixFromWorld); //this will be a 0 reference for several other runtime informations about the sleeve
                    else
                    {
                        //we have to include the possible rotation before, when we save the matrix, to prevent prevent ManualRotation from being calculated
                        //to a point with the same length, but the axis could be wrong then
                        tp.SetMeshData_Matrix4("SleeveMatrixOnInitialPlacement",
                        (tp.MatrixToWorld * rotationMatrix).Inverse());
                    }

                }
                //Add manual yaw rotation to the previous position
                if (Math.Abs(rotation) > THRESHOLD_FOR_MIN_MANUAL_ROTATION)
                {
                    //This rotation is in the coordinate system of AxisZ of the sleeve part in absolute world system
                    if (CanRotate != false)
                        tp.MatrixToWorld *= Matrix4.Rotation(tp.MatrixToWorld.MultDirMatrix(Vec3.AxisZ), rotation, tp.MatrixToWorld * Vec3.Zero);
                }

                // Every rotation applied above turns about the part's own Z axis, so the occlusal
                // axis must still match the implant's library occlusal axis within single
                // precision. Otherwise PlacementErrorException is thrown.
                tp.AxisOcclusal = tp.MatrixToWorld.MultDirMatrix(Vec3.AxisZ).GetNormalized();
                if (oldOcc != null)
                {
                    if (tp.AxisOcclusal.isAlmostEqual_SinglePrecision(oldOcc.Value) == false)
                        throw new PlacementErrorException(this);
                }
                // This is the value PositionOffset reads back when no selected position supplies
                // an offset.
                tp.SetMeshData_Double("SleeveHeightToBoneLevel", height);
                tp.ApplyTransformationToMesh();
            }


            /// <summary>
            /// Calculates a new axis direction that is mesially pointing, if not otherwise defined
            /// </summary>
            /// <returns></returns>
            public Vec3? GetOrCalculateMesialAxis(ViewerObject vo, double rotation, Vec3? importedAxisOrientation, Vec3 axisZ)
            {
                ArgumentNullException.ThrowIfNull(vo, "GetOrCalculateMesialAxis was called with null");
                axisZ.Normalize();
                Vec3? returnValue;
                Vec3 axis;
                // A usable imported axis always replaces the cache. When a manual rotation exceeds
                // the threshold, the axis is first mapped through the inverse of a rotation by
                // that angle about the part's world Z through its origin.
                if (importedAxisOrientation != null && !importedAxisOrientation.Value.isNaN_Or_Infinity && !importedAxisOrientation.Value.isZeroVector)
                {
                    axis = importedAxisOrientation.Value;
                    if (Math.Abs(rotation) > THRESHOLD_FOR_MIN_MANUAL_ROTATION)
                    {
                        var m = vo.MatrixToWorld;
                        //This rotation is in the coordinate system of AxisZ of the sleeve part in absolute world system
                        m = Matrix4.Rotation(m.MultDirMatrix(Vec3.AxisZ), rotation, vo.MatrixToWorld * Vec3.Zero);
                        var inverseM = m.Inverse();
                        axis = inverseM.MultDirMatrix(axis);
                    }
                    _cachedMesialAxis = axis;
                }
                // Computed only when nothing is cached. Sources in order: the guide part's mesial
                // axis, then the jaw ridge spline tangent at the render point nearest to the
                // part's library origin in world space. If neither applies, null is returned and
                // nothing is cached, so the next call tries again.
                if (_cachedMesialAxis == null)
                {
                    var m = vo.MatrixToWorld;
                    axis = m.MultDirMatrix(Vec3.AxisY);
                    var okSeeve = false;
                    if (vo is ToothPart thisToothPart)//sleeve is created in tooth context (we know tooth direction)
                    {
                        var guidePart = thisToothPart.Tooth?.GetPartByType(ToothPartTypeCollection.PartsCreatedFromLibraryModelWithoutReduced);
                        // The guide part's mesial axis is used only when the sleeve has no
                        // windows, the axis is finite and non-zero, and the part was not processed
                        // by "PritaTracessors.CopyAndPasteToothProcessor".
                        if (!SleeveWindowsSpecified && guidePart != null)
                        {
                            if (!guidePart.AxisMesial.isNaN_Or_Infinity && !guidePart.AxisMesial.isZeroVector && !guidePart.GetProcessorsUsed("PritaTracessors.CopyAndPasteToothProcessor"))
                            {
                                axis = guidePart.AxisMesial;
                                okSeeve = true;
                            }

                        }
                        // Used when the guide part gave no axis and the jaw has implant planning
                        // data. Without a ridge curve, okSeeve stays false and the method returns
                        // null.
                        if (!okSeeve && thisToothPart.Jaw?.ImplantPlanningData != null)
                        {
                            /// Find the slice curve render point that is nearest to the sleeve point. The nearest trig and the following of the mesh is used for tangent estimation.
                            var crc = thisToothPart.Jaw.ImplantPlanningData.ImplantJawRidgeSplineCurve;
                            if (crc != null)
                            {
                                int ix = -1;
                                int numRe = -1;
                                var refMeshPoint = (thisToothPart.GetMeshData_Matrix4("ImplantMatrixLibrary") ?? Matrix4.Identity) * Vec3.Zero;
                                refMeshPoint = thisToothPart.MatrixToWorld * refMeshPoint;
                                crc.GetNearestRenderPoint(refMeshPoint, ref ix, ref numRe);
                                axis = crc.GetRenderPointTangentEstimation(ix, numRe);
                                // Classifies the ridge tangent as mesial, distal or unknown from
                                // the occlusal axis, the jaw's front axis and the tooth's
                                // quadrant.
                                var dir = ToothDirHelper.distinguishMesialDistal(axis, axisZ, thisToothPart.Jaw.ImplantPlanningData.JawAxisFront, Tooth.Quadrant);

                                // With windows, the tangent is rotated by a matrix built from the
                                // first window that has an extrusion direction, and it is negated
                                // for an upper-jaw tooth when the reference frame leaves the
                                // occlusal axis unchanged. Without windows, a distal tangent is
                                // reversed, and the mesial/distal result is not used in the
                                // windowed case.
                                if (SleeveWindowsSpecified)
                                {
                                    var s = SleeveWindows.FirstOrDefault(w => w.ExtrusionDirectionSpecified == true);
                                    Matrix4 m_ref = GetReferenceTransformation();
                                    var left = m_ref.MultDirMatrix(AxisAsymmetric ?? Vec3.AxisY).Cross(m_ref.MultDirMatrix(AxisOcclusal ?? Vec3.AxisZ));
                                    Vec3 bottomAxis = m_ref.MultDirMatrix(AxisOcclusal ?? Vec3.AxisZ);
                                    var isUpperJoint = (bottomAxis.isAlmostEqual(AxisOcclusal ?? Vec3.AxisZ) && Tooth.IsUpper == true);
                                    Matrix4 newojmatrix = Matrix4.Rotation(m_ref.MultDirMatrix(s.ExtrusionDirection.Value), left, m_ref.MultDirMatrix(Vec3.AxisZ));
                                    var newAxis = newojmatrix.MultDirMatrix(axis);
                                    axis = isUpperJoint ? -newAxis : newAxis;
                                }
                                else if (dir == ToothDir.Distal)
                                    axis = -axis;
                                else if (dir == ToothDir.Unknown)
                                {
                                    // When the helper cannot decide the direction, quadrants 2 and
                                    // 3 get the reversed tangent and every other quadrant keeps
                                    // it.
                                    if (Tooth.Quadrant == 2 || Tooth.Quadrant == 3)
                                    {
                                        axis = -axis;
                                    }
                                }
                                okSeeve = true;
                            }
                        }
                    }
                    if (!okSeeve)
                    {
                        return null;
                    }
                    _cachedMesialAxis = axis;
                }
                else
                {
                    axis = _cachedMesialAxis.Value;
                }

                //This lets the sleeve axis vector correctly lie in the original sleeve orientation
                //if the sleeve is tilted the axis is saved correctly here
                axis = axis.GetOrthogonalized(axisZ);
                // The axis has just been projected onto the plane perpendicular to axisZ, so a
                // tilted sleeve gets a mesial axis lying in its own cross-section; normalizing
                // returns a unit vector.
                axis = axis.GetNormalized();
                returnValue = axis;
                return returnValue;
            }
            #region Manual Rotation getting

            /// <summary>
            /// Returns the negated signed angle about the part's world Z between its Y axis and a
            /// reference direction. A null part gives 0.
            /// </summary>
            public float CalculateManualRotationFromMetadata(ViewerObject sleeve)
            {
                if (sleeve == null)
                {
                    return 0;
                }
                var mLibrary = sleeve.GetMeshData_Matrix4("ImplantMatrixLibrary") ?? Matrix4.Identity;
                var m = mLibrary * sleeve.MatrixToWorld;
                Vec3 posZAxisSleeve = m.MultDirMatrix(Vec3.AxisZ);
                Vec3 posYAxisSleeve = m.MultDirMatrix(Vec3.AxisY);

                // No imported axis is passed, so this returns the cached axis or computes one, and
                // it returns null only when neither the guide part nor the ridge curve can supply
                // an axis.
                Vec3? cPOnPlane = GetOrCalculateMesialAxis(sleeve, double.NaN, null, axisZ: posZAxisSleeve);
                if (cPOnPlane != null)
                {
                    var X = cPOnPlane.Value.GetOrthogonalized(posZAxisSleeve);
                    X.Normalize();
                    return -(float)posYAxisSleeve.CalculateInnerAngleRightHandedSigned(X, posZAxisSleeve);
                }
                else
                {
                    // With no mesial axis and no initial-placement matrix, the stored
                    // ManualRotation mesh value, or 0, is returned unchanged.
                    double? manualRotation = sleeve.GetMeshData_Double("ManualRotation");
                    Matrix4? sleeveMatrixOnInitialPlacement = sleeve.GetMeshData_Matrix4("SleeveMatrixOnInitialPlacement");
                    if (sleeveMatrixOnInitialPlacement == null)
                        return (float)(manualRotation ?? 0);
                    // Combines the stored initial-placement matrix with the current world matrix
                    // and inverts the product to express the current Y axis in that frame. That
                    // axis is then projected perpendicular to Z and measured against Y.
                    var sleeveOriginalMatrix = sleeveMatrixOnInitialPlacement.Value * sleeve.MatrixToWorld;
                    var worldToObjectLocal = sleeveOriginalMatrix.Inverse();
                    var X = worldToObjectLocal.MultDirMatrix(posYAxisSleeve);
                    X = X.GetOrthogonalized(posZAxisSleeve);
                    X.Normalize();
                    return -(float)posYAxisSleeve.CalculateInnerAngleRightHandedSigned(X, posZAxisSleeve);
                }
            }
            #endregion
            #endregion


            /// <summary>
            /// The FDI tooth number
            /// </summary>
            public int ToothNumberFDI => Tooth.ToothNumber;

            /// <summary>
            /// The tooth number label text for display
            /// </summary>
            public string ToothNumberForDisplay => Tooth.ToothNumberForDisplay;

            /// <summary>
            /// Converts the tooth's FDI number with TOOTH_NUMBER_TO_EXTENDED. Like the other tooth
            /// display properties here, it requires the sleeve to be loaded to a tooth.
            /// </summary>
            public string ToothNumberAlongJaw                { get { return (EvreNor.Tooth.TOOTH_NUMBER_TO_EXTENDED(Tooth.ToothNumber)).ToString(); } }

            /// <summary>
            /// The sleeve name for display
            /// </summary>
            public string ModelForDisplay => !SleeveNameSpecified ? ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"] : SleeveName;

            /// <summary>
            /// The sleeve inner radius name for display
            /// </summary>
            public string SelectedTypeDisplayInformation => !SleeveInnerRadiusNameSpecified ? ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"] : SleeveInnerRadiusName;

            /// <summary>
            /// The sleeve height name for display
            /// </summary>
            public string SelectedSubtypeDisplayInformation => !SleeveHeightNameSpecified ? ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"] : SleeveHeightName;
            /// <summary>
            /// Formatted with ImplantPlanningLibraryLengthDecimalPrecision; an unset value shows
            /// the translated not-available text.
            /// </summary>
            public string OfficialHeightForDisplay => !OfficialHeightSpecified ? ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"] : UserInputFloat.ToString((double)OfficialHeight.Value, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision);
            public string OfficialInnerDiameterForDisplay => !OfficialInnerDiameterSpecified ? ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"] : UserInputFloat.ToString((double)OfficialInnerDiameter.Value, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision);
            /// <summary>
            /// Shows not-available only when no position is selected; otherwise the selected
            /// position's offset is formatted with the same precision.
            /// </summary>
            public string OffsetSleeveReferenceToImplantBoneLevelForDisplay => SleevePosition == null ? ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"] : UserInputFloat.ToString((double)SleevePosition.OffsetSleeveReferenceToImplantBoneLevel.Value, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision);
            public SurgicalGuideConfiguration SurgicalGuideConfigurationForThisPart
            {
                get { return Tooth.SurgicalGuideConfiguration; }
            }

            #endregion

        }
    }
}
