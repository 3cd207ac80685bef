/*
 * Describes a surgical-guide sleeve as a library entry. It holds XML-serialised data (names,
 * keywords, mesh filenames, axes, official dimensions and compatible kits) and places the sleeve's
 * tooth parts on a planned implant. Compatibility data from kits, or positions collected from
 * drill protocols, yield a sorted list of possible positions. LoadToTooth and the
 * LoadSleeve…ToTooth methods register the sleeve with the tooth's surgical guide configuration and
 * call PositionParts. PositionParts chooses a position and runs PositionPart on each part;
 * PositionPart builds the world matrix from the reference frame, the implant transform, the mesial
 * axis and any manual rotation. For drill-protocol sleeves, SetPossiblePositionsFromDrillProtocols
 * must fill the stored position list before positions are read, because no other code in this
 * class fills it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.Utils.FileUtils;
 

namespace EvreNor.SurgicalGuide
{
    /// <summary>
    /// Most data members follow one pattern: a private backing field, a public property that raises
    /// a change notification, and an XmlIgnore'd "Specified" flag. XmlSerializer reads the flag and
    /// leaves the element out when it is false. For strings the flag is false for null, empty or
    /// whitespace-only text, so such values are never written.
    /// </summary>
    [Serializable]
    [welnodor.GenerateXmlSerializerIncludeAttribute]
    public class Sleeve : LibraryDataForDentalScene<Sleeve>, ISleeveInformation, DentalConfig.TypeExtensions.ICloneableDeep, DentalConfig.GenericLibrary.IValidatable
    {
        /// <summary>
        /// Whitespace-only names count as unspecified, so a name of "  " is not serialised and
        /// ModelForDisplay shows the not-available text in its place.
        /// </summary>
        [XmlIgnore]
        public bool SleeveNameSpecified => !string.IsNullOrWhiteSpace(this._SleeveName);
        [XmlIgnore]
        private string _SleeveName;
        [DisplayInformation(0)]
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public string SleeveName
        {
            get { return _SleeveName; }
            // Unlike the mesh filename and axis setters, this setter has no equality check, so
            // assigning the same value again still raises a notification.
            set { _SleeveName = value; RaisePropertyChanged("SleeveName"); }
        }

        [XmlIgnore]
        public bool SleeveKeywordSpecified => !string.IsNullOrWhiteSpace(this._SleeveKeyword);
        [XmlIgnore]
        private string _SleeveKeyword;
        [Keyword(0, true)]
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public string SleeveKeyword
        {
            get { return _SleeveKeyword; }
            set { _SleeveKeyword = value; RaisePropertyChanged("SleeveKeyword"); }
        }

        [XmlIgnore]
        public bool SleeveInnerRadiusNameSpecified => !string.IsNullOrWhiteSpace(this._SleeveInnerRadiusName);
        [XmlIgnore]
        private string _SleeveInnerRadiusName;
        [DisplayInformation(1)]
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public string SleeveInnerRadiusName
        {
            get { return _SleeveInnerRadiusName; }
            set { _SleeveInnerRadiusName = value; RaisePropertyChanged("SleeveInnerRadiusName"); }
        }

        [XmlIgnore]
        public bool SleeveInnerRadiusKeywordSpecified => !string.IsNullOrWhiteSpace(this._SleeveInnerRadiusKeyword);
        [XmlIgnore]
        private string _SleeveInnerRadiusKeyword;
        [Keyword(1, true)]
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public string SleeveInnerRadiusKeyword
        {
            get { return _SleeveInnerRadiusKeyword; }
            set { _SleeveInnerRadiusKeyword = value; RaisePropertyChanged("SleeveInnerRadiusKeyword"); }
        }

        [XmlIgnore]
        public bool SleeveHeightNameSpecified => !string.IsNullOrWhiteSpace(this._SleeveHeightName);
        [XmlIgnore]
        private string _SleeveHeightName;
        [DisplayInformation(2)]
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public string SleeveHeightName
        {
            get { return _SleeveHeightName; }
            set { _SleeveHeightName = value; RaisePropertyChanged("SleeveHeightName"); }
        }

        [XmlIgnore]
        public bool SleeveHeightKeywordSpecified => !string.IsNullOrWhiteSpace(this._SleeveHeightKeyword);
        [XmlIgnore]
        private string _SleeveHeightKeyword;
        [Keyword(2, true)]
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public string SleeveHeightKeyword
        {
            get { return _SleeveHeightKeyword; }
            set { _SleeveHeightKeyword = value; RaisePropertyChanged("SleeveHeightKeyword"); }
        }

        [XmlIgnore]
        public bool DRMNameSpecified => !string.IsNullOrWhiteSpace(this._DRMName);
        [XmlIgnore]
        private string _DRMName;
        /// <summary>
        /// Overrides the base entry's DRM name; unlike the display fields, its Requirements
        /// attribute has false as its first argument.
        /// </summary>
        [OnlyDefineInLevel(0)]
        [GenericLibrary.Requirements(false, null, true, false)]
        public override string DRMName
        {
            get { return _DRMName; }
            set { _DRMName = value; RaisePropertyChanged("DRMName"); }
        }

        [XmlIgnore]
        private string _previewIconFilename;
        [NotEncryptedByDefault()]
        [IncludeInGenericFileSignatures()]
        [FileRequirements(true, null, true, "CheckPreviewIcon", true)]
        [IncludeInGenericSignature(6, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public override string PreviewIconFilename
        {
            get { return _previewIconFilename; }
            // Also notifies PreviewIconSource, so a bound image re-reads the computed bitmap for
            // the new filename.
            set { _previewIconFilename = value; RaisePropertyChanged("PreviewIconSource"); RaisePropertyChanged("PreviewIconFilename"); }
        }

        /// <summary>
        /// Shared by the preview and supplier icon getters and keyed by full file path, so two
        /// entries that name the same icon file share one decoded bitmap. It is marked
        /// NonSerialized, so after binary deserialisation it can be null; both cache getters
        /// recreate it before locking on it.
        /// </summary>
        [XmlIgnore]
        [NonSerialized]
        internal Dictionary<string, FileContentInSubdirectoriesCachePreviewFileEntry> IconCache = new Dictionary<string, FileContentInSubdirectoriesCachePreviewFileEntry>();
        [XmlIgnore]
        protected override BitmapSource PreviewIconSourceFromCache
        {
            get
            {
                // Without a preview filename there is nothing to look up;
                // PreviewIconFilenameSpecified comes from the base type.
                if (!this.PreviewIconFilenameSpecified)
                {
                    return null;
                }
                // The filename is relative to the folder of the file this entry was loaded from;
                // for example, a file in C:\lib\sleeves with filename icons\p.png resolves to
                // C:\lib\sleeves\icons\p.png. This needs LoadedFromFileInfo to be set.
                string fullpath = Alphaleonis.Win32.Filesystem.Path.Combine(new[] { System.IO.Path.GetDirectoryName(this.LoadedFromFileInfo.Filename), this.PreviewIconFilename });
                if (this.IconCache == null)
                {
                    this.IconCache = new Dictionary<string, FileContentInSubdirectoriesCachePreviewFileEntry>();
                }

                // The dictionary is locked for the lookup because PreviewIconSource and
                // SupplierIconSource insert into the same instance under the same lock.
                lock (this.IconCache)
                {
                    FileContentInSubdirectoriesCachePreviewFileEntry existing ;
                    if (this.IconCache.TryGetValue(fullpath, out existing))
                    {
                        return existing.FileContentAsBitmapSource;
                    }
                }
                // This getter only reads the cache and never touches the disk; a miss is left for
                // PreviewIconSource to handle.
                return null;
            }
        }
        [XmlIgnore]
        public override BitmapSource PreviewIconSource
        {
            get
            {
                if (!this.PreviewIconFilenameSpecified)
                {
                    return null;
                }
                // A cache hit avoids decoding the image file again.
                var s = PreviewIconSourceFromCache;
                if (s != null)
                {
                    return s;
                }
                string fullpath = Alphaleonis.Win32.Filesystem.Path.Combine(new[] { System.IO.Path.GetDirectoryName(this.LoadedFromFileInfo.Filename), this.PreviewIconFilename });
                // A missing icon file yields null instead of an exception, so the UI shows no
                // image.
                if (!File.Exists(fullpath))
                {
                    return null;
                }
                // The image is decoded at the configured pixel width, which keeps library-sized
                // icons small in memory.
                var entry = new FileContentInSubdirectoriesCachePreviewFileEntry(fullpath, true, null, Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);

                if (entry != null)
                {
                    // Entries are stored only when the application setting allows it; otherwise
                    // every get decodes the file afresh.
                    if (Config.ApplicationSettings.ImplantLibraryCacheLoadedPictures)
                    {
                        lock (this.IconCache)
                        {
                            this.IconCache[fullpath] = entry;
                        }
                    }
                    return entry.FileContentAsBitmapSource;
                }
                return PreviewIconSource;
            }
        }

        [XmlIgnore]
        public bool SupplierSpecified => !string.IsNullOrWhiteSpace(this._Supplier);
        [XmlIgnore]
        private string _Supplier;
        [OnlyDefineInLevel(0)]
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public override string Supplier
        {
            get { return _Supplier; }
            set { _Supplier = value; RaisePropertyChanged("Supplier"); }
        }

        [XmlIgnore]
        public bool SupplierLinkSpecified => !string.IsNullOrWhiteSpace(this._SupplierLink);
        [XmlIgnore]
        private string _SupplierLink;
        [OnlyDefineInLevel(0)]
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public override string SupplierLink
        {
            get { return _SupplierLink; }
            set { _SupplierLink = value; RaisePropertyChanged("SupplierLink"); }
        }

        [XmlIgnore]
        private string _supplierIconFilename;
        [OnlyDefineInLevel(0)]
        [NotEncryptedByDefault()]
        [IncludeInGenericFileSignatures()]
        [FileRequirements(true, null, true, "CheckSupplierIcon", true)]
        [IncludeInGenericSignature(6, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public override string SupplierIconFilename
        {
            get { return _supplierIconFilename; }
            // Also notifies SupplierIconSource so the displayed supplier logo follows the
            // filename.
            set { _supplierIconFilename = value; RaisePropertyChanged("SupplierIconSource"); RaisePropertyChanged("SupplierIconFilename"); }
        }

        [XmlIgnore]
        public bool SupplierIconFilenameSpecified => !string.IsNullOrWhiteSpace(this._supplierIconFilename);
        [XmlIgnore]
        protected override BitmapSource SupplierIconSourceFromCache
        {
            get
            {
                if (!this.SupplierIconFilenameSpecified)
                {
                    return null;
                }
                // Resolved against the loaded file's folder exactly like the preview icon, and
                // looked up in the same shared IconCache.
                string fullpath = Alphaleonis.Win32.Filesystem.Path.Combine(new[] { System.IO.Path.GetDirectoryName(this.LoadedFromFileInfo.Filename), this.SupplierIconFilename });
                if (this.IconCache == null)
                {
                    this.IconCache = new Dictionary<string, FileContentInSubdirectoriesCachePreviewFileEntry>();
                }

                lock (this.IconCache)
                {
                    FileContentInSubdirectoriesCachePreviewFileEntry existing ;
                    if (this.IconCache.TryGetValue(fullpath, out existing))
                    {
                        return existing.FileContentAsBitmapSource;
                    }
                }
                return null;
            }
        }

        [XmlIgnore]
        public override BitmapSource SupplierIconSource
        {
            get
            {
                if (!this.SupplierIconFilenameSpecified)
                {
                    return null;
                }
                // Cache first, then the disk, with the same rules as PreviewIconSource: a missing
                // file gives null, and the decoded entry is cached only when the setting allows
                // it.
                var s = SupplierIconSourceFromCache;
                if (s != null)
                {
                    return s;
                }
                string fullpath = Alphaleonis.Win32.Filesystem.Path.Combine(new[] { System.IO.Path.GetDirectoryName(this.LoadedFromFileInfo.Filename), this.SupplierIconFilename });
                if (!File.Exists(fullpath))
                {
                    return null;
                }
                var entry = new FileContentInSubdirectoriesCachePreviewFileEntry(fullpath, true, null, Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);

                if (entry != null)
                {
                    if (Config.ApplicationSettings.ImplantLibraryCacheLoadedPictures)
                    {
                        lock (this.IconCache)
                        {
                            this.IconCache[fullpath] = entry;
                        }
                    }
                    return entry.FileContentAsBitmapSource;
                }
                return SupplierIconSource;
            }
        }

        [XmlIgnore]
        public bool LegalInformationSpecified => !string.IsNullOrWhiteSpace(this._LegalInformation);
        [XmlIgnore]
        private string _LegalInformation;
        [OnlyDefineInLevel(0)]
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public override string LegalInformation
        {
            get { return _LegalInformation; }
            set { _LegalInformation = value; RaisePropertyChanged("LegalInformation"); }
        }

        [XmlIgnore]
        public bool WarrantyInformationSpecified => !string.IsNullOrWhiteSpace(this._WarrantyInformation);
        [XmlIgnore]
        private string _WarrantyInformation;
        [OnlyDefineInLevel(0)]
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public override string WarrantyInformation
        {
            get { return _WarrantyInformation; }
            set { _WarrantyInformation = value; RaisePropertyChanged("WarrantyInformation"); }
        }

        [XmlIgnore]
        public bool SleeveMeshFilenameSpecified => !string.IsNullOrWhiteSpace(this._SleeveMeshFilename);
        [XmlIgnore]
        private string _SleeveMeshFilename;
        [IsPreviewMesh(EvreNor.ImplantLibraryType.Sleeve, true)]
        [ToothPartType(ToothPartType.Sleeve)]
        [GenericLibrary.ViewerObjectRequirements(true, null, true, null, false)]
        [IncludeInGenericFileSignatures()]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public string SleeveMeshFilename
        {
            get { return _SleeveMeshFilename; }
            // The equality check skips the notification when the same filename is assigned again;
            // the AxisOcclusal, HeightOffsetSleeveReference and similar setters below follow the
            // same rule.
            set { if (value == this._SleeveMeshFilename) return; _SleeveMeshFilename = value; RaisePropertyChanged("SleeveMeshFilename"); }
        }

        [XmlIgnore]
        public bool SupportMeshFilenameSpecified => !string.IsNullOrWhiteSpace(this._SupportMeshFilename);
        [XmlIgnore]
        private string _SupportMeshFilename;
        [IsNonPhysicalPart()]
        [ToothPartType(ToothPartType.SleeveSupport)]
        [GenericLibrary.ViewerObjectRequirements(true, null, true, "CheckSleeveSupportRequirement", false, 2, 0, false)]
        [IncludeInGenericFileSignatures()]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public string SupportMeshFilename
        {
            get { return _SupportMeshFilename; }
            set { if (value == this._SupportMeshFilename) return; _SupportMeshFilename = value; RaisePropertyChanged("SupportMeshFilename"); }
        }

        [XmlIgnore]
        public bool MinThicknessMeshFilenameSpecified => !string.IsNullOrWhiteSpace(this._MinThicknessMeshFilename);
        [XmlIgnore]
        private string _MinThicknessMeshFilename;
        [IsNonPhysicalPart()]
        [IsGenericLibraryDesignConstraint()]
        [ToothPartType(ToothPartType.MinThicknessMarker)]
        [GenericLibrary.Requirements(false, null, true, false)]
        [IncludeInGenericFileSignatures()]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public string MinThicknessMeshFilename
        {
            get { return _MinThicknessMeshFilename; }
            set { if (value == this._MinThicknessMeshFilename) return; _MinThicknessMeshFilename = value; RaisePropertyChanged("MinThicknessMeshFilename"); }
        }


        [XmlIgnore]
        public bool AxisOcclusalSpecified => this._AxisOcclusal.HasValue;
        [XmlIgnore]
        private Vec3? _AxisOcclusal = null;
        [OnlyDefineInLevel(0)]
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public override Vec3? AxisOcclusal
        {
            get { return _AxisOcclusal; }
            // AxisAsymmetric is notified only when the new occlusal axis is usable (non-null,
            // finite and non-zero), because only such an axis can change the AxisAsymmetric value
            // derived from it.
            set { if (this._AxisOcclusal == value) return; _AxisOcclusal = value; if (_AxisOcclusal.HasValue && !_AxisOcclusal.Value.isNaN_Or_Infinity && !_AxisOcclusal.Value.isZeroVector){ RaisePropertyChanged("AxisOcclusal"); RaisePropertyChanged("AxisAsymmetric"); } else{ RaisePropertyChanged("AxisOcclusal"); } }
        }

        /// <summary>
        /// Reads the property, not the field, so an asymmetric axis derived from AxisOcclusal also
        /// counts as specified and is written out on serialisation.
        /// </summary>
        [XmlIgnore]
        public bool AxisAsymmetricSpecified => this.AxisAsymmetric.HasValue;
        [XmlIgnore]
        private Vec3? _AxisAsymmetric = null;
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public override Vec3? AxisAsymmetric
        {
            // An explicitly set value always wins. Otherwise the axis is taken as BasisVector1 of
            // a plane through the origin whose normal is the occlusal axis, so the result lies
            // within that plane. With no usable occlusal axis the result is null.
            get
            {
                if (!_AxisAsymmetric.HasValue)
                {
                    if (!_AxisOcclusal.HasValue || _AxisOcclusal.Value.isNaN_Or_Infinity || _AxisOcclusal.Value.isZeroVector)
                    {
                        return null;
                    }
                    CPlane p = new CPlane(_AxisOcclusal.Value, 0.0);
                    return p.BasisVector1;
                }
                else
                {
                    return _AxisAsymmetric;
                }
            }
            set { if (this._AxisAsymmetric == value) return; _AxisAsymmetric = value; RaisePropertyChanged("AxisAsymmetric"); }
        }

        [XmlIgnore]
        public bool HeightOffsetSleeveReferenceSpecified => this._HeightOffsetSleeveReference.HasValue;
        [XmlIgnore]
        private float? _HeightOffsetSleeveReference = null;
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public float? HeightOffsetSleeveReference
        {
            get { return _HeightOffsetSleeveReference; }
            set { if (this._HeightOffsetSleeveReference == value) return; _HeightOffsetSleeveReference = value; RaisePropertyChanged("HeightOffsetSleeveReference"); }
        }

        [XmlIgnore]
        public bool RotationMarkerAngleSpecified => this._RotationMarkerAngle.HasValue;
        [XmlIgnore]
        private float? _RotationMarkerAngle = null;
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public float? RotationMarkerAngle
        {
            get { return _RotationMarkerAngle; }
            set { if (this._RotationMarkerAngle == value) return; _RotationMarkerAngle = value; RaisePropertyChanged("RotationMarkerAngle"); }
        }

        [XmlIgnore]
        public bool MinimumRimThicknessSpecified => this._MinimumRimThickness.HasValue;
        [XmlIgnore]
        private float? _MinimumRimThickness = null;
        [IsGenericLibraryDesignConstraint()]
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public float? MinimumRimThickness
        {
            get { return _MinimumRimThickness; }
            set { if (this._MinimumRimThickness == value) return; _MinimumRimThickness = value; RaisePropertyChanged("MinimumRimThickness"); }
        }

        [XmlIgnore]
        public bool MinimumRimHeightSpecified => this._MinimumRimHeight.HasValue;
        [XmlIgnore]
        private float? _MinimumRimHeight = null;
        [IsGenericLibraryDesignConstraint()]
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public float? MinimumRimHeight
        {
            get { return _MinimumRimHeight; }
            set { if (this._MinimumRimHeight == value) return; _MinimumRimHeight = value; RaisePropertyChanged("MinimumRimHeight"); }
        }

        [XmlIgnore]
        public bool SleeveGlueChannelOffsetSpecified => this._SleeveGlueChannelOffset.HasValue;
        [XmlIgnore]
        private float? _SleeveGlueChannelOffset = null;
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public float? SleeveGlueChannelOffset
        {
            get { return this._SleeveGlueChannelOffset; }
            set { if (this._SleeveGlueChannelOffset == value) return; _SleeveGlueChannelOffset = value; RaisePropertyChanged("SleeveGlueChannelOffset"); }
        }

        [XmlIgnore]
        public bool OfficialOuterDiameterSpecified => this._OfficialOuterDiameter.HasValue;
        [XmlIgnore]
        private float? _OfficialOuterDiameter = null;
        [Obsolete()]
        public float? OfficialOuterDiameter
        {
            get { return this._OfficialOuterDiameter; }
            set { _OfficialOuterDiameter = value; RaisePropertyChanged("OfficialOuterDiameter"); }
        }

        [XmlIgnore]
        public bool OfficialDiameterBodySpecified => this._OfficialDiameterBody.HasValue;
        [XmlIgnore]
        private float? _OfficialDiameterBody = null;
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public float? OfficialDiameterBody
        {
            get { return this._OfficialDiameterBody; }
            set { _OfficialDiameterBody = value; RaisePropertyChanged("OfficialDiameterBody"); }
        }

        [XmlIgnore]
        public bool OfficialDiameterCollarMinSpecified => this._OfficialDiameterCollarMin.HasValue;
        [XmlIgnore]
        private float? _OfficialDiameterCollarMin = null;
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public float? OfficialDiameterCollarMin
        {
            get { return _OfficialDiameterCollarMin; }
            set { _OfficialDiameterCollarMin = value; RaisePropertyChanged("OfficialDiameterCollarMin"); }
        }

        [XmlIgnore]
        public bool OfficialDiameterCollarMaxSpecified => this._OfficialDiameterCollarMax.HasValue;
        [XmlIgnore]
        private float? _OfficialDiameterCollarMax = null;
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public float? OfficialDiameterCollarMax
        {
            get { return _OfficialDiameterCollarMax; }
            set { _OfficialDiameterCollarMax = value; RaisePropertyChanged("OfficialDiameterCollarMax"); }
        }

        [XmlIgnore]
        public bool OfficialInnerDiameterSpecified => this._OfficialInnerDiameter.HasValue;
        [XmlIgnore]
        private float? _OfficialInnerDiameter = null;
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public float? OfficialInnerDiameter
        {
            get { return this._OfficialInnerDiameter; }
            set { _OfficialInnerDiameter = value; RaisePropertyChanged("OfficialInnerDiameter"); }
        }

        [XmlIgnore]
        public bool OfficialHeightSpecified => this._OfficialHeight.HasValue;
        [XmlIgnore]
        private float? _OfficialHeight = null;
        [GenericLibrary.Requirements(true, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public float? OfficialHeight
        {
            get { return this._OfficialHeight; }
            set { _OfficialHeight = value; RaisePropertyChanged("OfficialHeight"); }
        }

        [XmlIgnore]
        public bool OfficialCollarHeightSpecified => this._OfficialCollarHeight.HasValue;
        [XmlIgnore]
        private float? _OfficialCollarHeight = null;
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public float? OfficialCollarHeight
        {
            get { return _OfficialCollarHeight; }
            set { _OfficialCollarHeight = value; RaisePropertyChanged("OfficialCollarHeight"); }
        }

        [XmlIgnore]
        public bool MillableWithDiameterSpecified => this._MillableWithDiameter.HasValue;
        [XmlIgnore]
        private float? _MillableWithDiameter = null;
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public float? MillableWithDiameter
        {
            get { return _MillableWithDiameter; }
            set { _MillableWithDiameter = value; RaisePropertyChanged("MillableWithDiameter"); }
        }


        /// <summary>
        /// A Color.Empty value counts as unspecified, as does null.
        /// </summary>
        [XmlIgnore]
        public bool SleeveReferenceColorSpecified
        {
            get
            {
                if (_SleeveReferenceColor.HasValue)
                {
                    return !_SleeveReferenceColor.Value.IsEmpty;
                }
                return false;
            }
        }

        [XmlIgnore]
        public bool SleeveReferenceColorHtmlSpecified => this.SleeveReferenceColorSpecified;
        [XmlIgnore]
        private System.Drawing.Color? _SleeveReferenceColor = null;
        [XmlIgnore]
        public System.Drawing.Color? SleeveReferenceColor
        {
            get { return _SleeveReferenceColor; }
            set { if (this._SleeveReferenceColor == value) return; _SleeveReferenceColor = value; RaisePropertyChanged("SleeveReferenceColor"); }
        }

        /// <summary>
        /// This string is the serialised form of SleeveReferenceColor, written under the element
        /// name SleeveReferenceColor. Its Specified flag mirrors the colour's, so the element is
        /// left out when there is no colour. The setter parses the HTML form with
        /// ColorTranslator.FromHtml, which accepts hex strings such as "#FF0000" as well as named
        /// colours.
        /// </summary>
        [XmlElement("SleeveReferenceColor")]
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(4, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier|GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ConfigConfidential, default)]
        public string SleeveReferenceColorHtml
        {
            get
            {
                return System.Drawing.ColorTranslator.ToHtml(SleeveReferenceColor.GetValueOrDefault(System.Drawing.Color.Empty));
            }
            set
            {
                SleeveReferenceColor = System.Drawing.ColorTranslator.FromHtml(value);
            }
        }

        /// <summary>
        /// A null or empty kit collection counts as unspecified. This matters beyond serialisation:
        /// IsFullyUniversal treats a sleeve with no kits and no drill-protocol flag as compatible
        /// with everything.
        /// </summary>
        [XmlIgnore]
        public bool CompatibleKitsSpecified => this._CompatibleKits != null && this._CompatibleKits.Count() > 0;
        [XmlIgnore]
        private ObservableCollection<CompatibleKit> _CompatibleKits = new ObservableCollection<CompatibleKit>();
        [XmlArray("CompatibleKits")]
        [XmlArrayItem("CompatibleKit")]
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public ObservableCollection<CompatibleKit> CompatibleKits
        {
            get { return _CompatibleKits; }
            set { if (_CompatibleKits == value) return; _CompatibleKits = value; RaisePropertyChanged("CompatibleKits"); }
        }


        [XmlIgnore]
        public bool IsRotationSymmetricSpecified => this._IsRotationSymmetric.HasValue;
        /// <summary>
        /// Stored as a tri-state value, so that "not stated" can be told apart from false.
        /// </summary>
        [XmlIgnore]
        private bool? _IsRotationSymmetric;
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(4, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public bool? IsRotationSymmetric
        {
            get
            {
                return _IsRotationSymmetric;
            }
            set
            {
                _IsRotationSymmetric = value;
                RaisePropertyChanged("IsRotationSymmetric");
            }
        }

        [XmlIgnore]
        public bool HasDrillProtocolSpecified => this._hasDrillProtocol.HasValue;
        /// <summary>
        /// Tri-state: null means the library does not say. IsFullyUniversal, GetPossiblePositions
        /// and the other positioning members branch on both whether the value is specified and what
        /// it is.
        /// </summary>
        [XmlIgnore]
        private bool? _hasDrillProtocol;
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(6, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public bool? HasDrillProtocol
        {
            get
            {
                return _hasDrillProtocol;
            }
            set
            {
                _hasDrillProtocol = value;
                RaisePropertyChanged("HasDrillProtocol");
            }
        }

        [XmlIgnore]
        public bool TagsSpecified => !string.IsNullOrWhiteSpace(this._tags);
        [XmlIgnore]
        private string _tags;
        [GenericLibrary.Requirements(false, null, true, false)]
        [GenericLibrary.IncludeInGenericSignature(6, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public string Tags
        {
            get
            {
                return _tags;
            }
            set
            {
                _tags = value;
                RaisePropertyChanged("Tags");
            }
        }
        [XmlIgnore]
        public IEnumerable<string> TagList => this.Tags?.Split(',') ?? Enumerable.Empty<string>();

        [XmlIgnore]
        public override Vec3? ReferencePoint
        {
            get
            {
                // The point lies along the occlusal axis at the reference height offset; the axis
                // defaults to +Z and the offset to 0. For example, axis (0,0,1) with offset 2.5
                // gives (0,0,2.5). The setter ignores assignments because the value is always
                // derived.
                var x = this.AxisOcclusal.GetValueOrDefault(Vec3.AxisZ) * this.HeightOffsetSleeveReference.GetValueOrDefault(0);

                return x;
            }
            set
            {
                //nothing to do here...
            }
        }

        private float? _totalDrillHeightCalculated;
        [XmlIgnore]
        public float? TotalDrillHeightCalculated
        {
            get
            {
                // Computed lazily, once, when the tooth has a planning implant with a known length
                // and both the implant part and the sleeve part exist. Until then it stays null
                // and is retried on each get. The setter can override the cached value, and
                // assigning null forces a recomputation.
                if (!this._totalDrillHeightCalculated.HasValue)
                {
                    if (this.Tooth != null && this.Tooth.ImplantConfigs != null && this.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
                    {
                        if (this.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig.SelectedImplantLengthFromReferenceCalculated.HasValue &&
                            this.Tooth[ToothPartType.ImplantForImplantPlanning] != null && this.Tooth[ToothPartType.Sleeve] != null)
                        {
                            Matrix4 matrix = this.Tooth[ToothPartType.ImplantForImplantPlanning].GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault(Matrix4.Identity);
                            Matrix4 sleevematrix = this.Tooth[ToothPartType.Sleeve].GetMeshData_Matrix4("ImplantMatrixOnFileLoad").GetValueOrDefault(Matrix4.Identity);

                            ImplantConfig ic = this.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig;
                            // The drill tip lies below the implant reference along the negative
                            // occlusal axis. For example, axis (0,0,1), length 10 and reference
                            // offset 1 give a tip at (0,0,-9).
                            Vec3 implantDrillTip = -ic.SelectedAxisOcclusal * (ic.SelectedImplantLengthFromReferenceCalculated.Value - ic.SelectedReferenceHeightOffset);
                            // Both points are mapped by the matrices saved as mesh data when the
                            // parts were loaded (identity when absent). The sleeve reference point
                            // is taken in the sleeve's frame and the tip in the implant's frame,
                            // and the result is the distance between them.
                            this._totalDrillHeightCalculated = (float)((sleevematrix * this.ReferencePoint.GetValueOrDefault(Vec3.Zero)).distanceTo(matrix * implantDrillTip));
                        }
                    }
                }
                return this._totalDrillHeightCalculated;
            }
            set { this._totalDrillHeightCalculated = value; }
        }

        [XmlIgnore]
        public override Vec3? AxisRotationMarker
        {
            get
            {
                if (!this.RotationMarkerAngle.HasValue)
                {
                    return null;
                }
                // The marker angle is stored in degrees and converted to radians, so 90 becomes
                // PI/2. The asymmetric axis, or +Y by default, is rotated by it about the occlusal
                // axis, or +Z by default. Without a marker angle there is no marker axis.
                Matrix4 rot = Matrix4.Rotation(this.AxisOcclusal.GetValueOrDefault(Vec3.AxisZ), this.RotationMarkerAngle.GetValueOrDefault(0) / 180 * Math.PI);
                return rot.MultDirMatrix(this.AxisAsymmetric.GetValueOrDefault(Vec3.AxisY));
            }
            set
            {
                //nothing to do here...
            }
        }

        /// <summary>
        /// Used only for drill-protocol sleeves. SetPossiblePositionsFromDrillProtocols fills it,
        /// LoadToTooth copies it to the loaded instance, and GetPossiblePositions returns it as is.
        /// </summary>
        private IList<PositionProperty> _possiblePositions = new List<PositionProperty>();
        [XmlIgnore]
        public PositionProperty SleevePosition { get; private set; }

        /// <summary>
        /// Sets the position without moving any part, unlike PositionParts.
        /// </summary>
        public void SetSleevePositionForBackupOrEditorOnly(PositionProperty pp)
        {
            this.SleevePosition = pp;
        }

        [XmlIgnore]
        public float? PositionOffset
        {
            get
            {
                // The chosen position's offset wins. Otherwise the value comes from the
                // "SleeveHeightToBoneLevel" mesh data that PositionPart writes, read from the
                // first part in ToothPartTypes order that exists on the tooth. The loop returns at
                // that first part even when it has no such data.
                if (this.SleevePosition != null && this.SleevePosition.OffsetSleeveReferenceToImplantBoneLevelSpecified)
                {
                    return this.SleevePosition.OffsetSleeveReferenceToImplantBoneLevel.Value;
                }

                if (this.Tooth == null)
                {
                    return null;
                }

                foreach (ToothPartType tpt in ToothPartTypes)
                {
                    ToothPart tp = this.Tooth[tpt];
                    if (tp != null)
                    {
                        double? offsetlibrary = tp.GetMeshData_Double("SleeveHeightToBoneLevel");
                        return (float?)offsetlibrary;
                    }
                }

                return null;
            }
        }

        [XmlIgnore]
        public float? ManualRotationAngle
        {
            get
            {
                if (this.Tooth == null)
                {
                    return null;
                }

                // Reads only the first existing sleeve part. Rotations whose absolute value does
                // not exceed the threshold are reported as null, meaning no manual rotation.
                foreach (ToothPartType tpt in ToothPartTypes)
                {
                    ToothPart tp = this.Tooth[tpt];
                    if (tp != null)
                    {
                        float rotation = this.CalculateManualRotationFromMetadata(tp);
                        return Math.Abs(rotation) > THRESHOLD_FOR_MIN_MANUAL_ROTATION ? (float?)rotation : null;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// These record the kit keyword and implant compatibility ID used when the drill-protocol
        /// positions were last set. GetPossiblePositions compares them with its arguments and
        /// reports a mismatch.
        /// </summary>
        [NonSerialized]
        private string _kitKeywordUsedInSetPossiblePositions;
        [NonSerialized]
        private string _implantKeywordUsedInSetPossiblePositions;
        /// <summary>
        /// The limit below which a rotation in radians counts as zero, both for applying manual
        /// rotation and for reporting it.
        /// </summary>
        private const double THRESHOLD_FOR_MIN_MANUAL_ROTATION = 0.00017453292129831807;

        /// <summary>
        /// A caller-set lower bound; MinimumPlacementHeight returns the larger of this and the
        /// geometric or rim-based height.
        /// </summary>
        [XmlIgnore]
        private float _MinimumPlacementHeight = 0;
        /// <summary>
        /// Set by GetOrCalculateMesialAxis and reused by every later call on this instance, unless
        /// a valid imported orientation replaces it.
        /// </summary>
        [XmlIgnore]
        private Vec3? _cachedMesialAxis;
        [XmlIgnore]
        private EvreNor.LibraryPartInfoNS.PartInfoKeyValue _PartInfoPublicKey;
        /// <summary>
        /// Lazily computed by CompatibleProtocolFound and kept for the lifetime of this instance.
        /// </summary>
        private bool? _compatibleProtocolFound;

        [XmlIgnore]
        public bool PartInfoPublicKeySpecified => this._PartInfoPublicKey != null;
        [XmlElement("PartInfoKeyInfo")]
        [GenericLibrary.IncludeInGenericSignature(3, GenericLibrary.IncludeInGenericSignatureAttribute.ConditionFlags.ImplantLibraryPremiumTier, default)]
        public EvreNor.LibraryPartInfoNS.PartInfoKeyValue PartInfoPublicKey
        {
            get { return _PartInfoPublicKey; }
            set { if (_PartInfoPublicKey == value) return; _PartInfoPublicKey = value; RaisePropertyChanged("PartInfoPublicKey"); }
        }

        [XmlIgnore]
        public override bool PartInfoKeyInfoSpecified => this._PartInfoPublicKey != null;
        [XmlIgnore]
        public override IPartInfoKeyValue PartInfoKeyInfo 
        { 
            // The setter casts with "as", so a key value of any other IPartInfoKeyValue type is
            // stored as null.
            get => PartInfoPublicKey; 
            set => PartInfoPublicKey = value as LibraryPartInfoNS.PartInfoKeyValue; 
        }

        [XmlIgnore]
        public override object ImplantLibraryType => EvreNor.ImplantLibraryType.Sleeve;
        [XmlIgnore]
        public override string ImplantLibraryTypeString => Enum.GetName(typeof(EvreNor.ImplantLibraryType), this.ImplantLibraryType);

        public Sleeve()
        {

        }
        public Sleeve(DentalConfig.GenericLibrary.LibraryFileLoadedFromDisk source, DentalConfig.GenericLibrary.IConfigWithPartInfo configSourceUsedToGenerateThisInstance)
        {
            // The load information is deep-cloned, so later changes to the caller's source object
            // do not change where this entry resolves icons and meshes from.
            this.LoadedFromFileInfo = source == null ? null : source.CloneDeep() as DentalConfig.GenericLibrary.LibraryFileLoadedFromDisk;
            this.GenericLibraryEntrySource = configSourceUsedToGenerateThisInstance;
        }
        public override GenericLibrary.ILibraryEntryWithSignature FindInstalled(bool checkSignature, out List<Type> missingCompatibilities)
        {
            // Looks for an installed library entry that is configuration-equal to this one. If one
            // is found and its cache check fails, the reloaded entry is returned; if the check
            // passes, the cached entry is returned.
            LibraryDataForDentalScene<Sleeve> cachedconfig = Config.SleeveLibrary.Entries.FirstOrDefault(s => s != null && s.ConfigurationEquals(this, checkSignature, true));
            missingCompatibilities = new List<Type>();
            try
            {
                if (cachedconfig != null)
                {
                    ILibraryDataForDentalScene reloadedconfig;
                    if (!cachedconfig.CheckCacheIsValid(out reloadedconfig, false))
                    {
                        return reloadedconfig;
                    }
                }
                else if (!this.WasReloadedFromFile && Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart)
                {
                    if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles ||
                        Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders)
                    {
                        cachedconfig = this.ReLoadFromFile();
                        if (cachedconfig != null) cachedconfig.WasReloadedFromFile = true;
                    }
                }
                return cachedconfig;
            }
            catch (CacheInvalidException)
            {
            }
            catch (MissingLibraryTypeCompatibilityException ex)
            {
                missingCompatibilities = new List<Type>(ex.MissingCompatibleLibraryTypes);
            }
            return null;
        }

        public override LibraryDataForDentalScene<Sleeve> ReLoadFromFile()
        {
            return Config.SleeveLibrary.ReLoadFromFile(this);
        }

        public override void CheckCachesAndReloadIfNecesarry()
        {
            // Checks the library caches for the folder this entry was loaded from.
            Config.SleeveLibrary.CheckCachesAndReloadIfNecesarry(Path.GetDirectoryName(LoadedFromFileInfo.Filename),true);
        }

        [XmlIgnore]
        public override string CacheFilePrefix => "sleeveLibraryCache";

        public bool? CompatibleProtocolFound
        {
            get
            {
                // Only sleeves marked with a drill protocol are checked; for the others the value
                // stays null. Once computed it is cached, so protocols added to the library later
                // are not seen by this instance.
                if (!_compatibleProtocolFound.HasValue)
                {
                    if (this.HasDrillProtocol.GetValueOrDefault(false))
                    {
                        // True when any installed protocol lists this sleeve's CAM descriptor
                        // among its compatible sleeves.
                        _compatibleProtocolFound = Config.ProtocolLibrary.Entries.Any(protocol => protocol.CompatibleSleeves.Contains(this.CAMDescriptorForSelected));
                    }
                }
                return _compatibleProtocolFound;
            }
        }

        public override bool CheckCacheIsValid(out ILibraryDataForDentalScene reloadedEntry, bool mayShowUnsignedWarning = true)
        {
            // After the base check passes, a drill-protocol sleeve with no compatible protocol is
            // rejected with an exception naming DrillProtocol as the missing type. A null result
            // (no drill protocol) counts as found through GetValueOrDefault(true).
            var valid = base.CheckCacheIsValid(out reloadedEntry, mayShowUnsignedWarning);
            if (valid)
            {
                if (!this.CompatibleProtocolFound.GetValueOrDefault(true))
                {
                    throw new MissingLibraryTypeCompatibilityException(this, typeof(DrillProtocol));
                }
            }
            return valid;
        }

        #region Validate
        public GenericLibrary.ValidateResult Validate(object scene, ref HashSet<string> alreadyValidatedFiles, ref HashSet<string> alreadyValidatedKeywords)
        {
            // The four checks are combined with the ValidateResult + operator. The shared file and
            // keyword sets let one validation pass over many entries skip files and keywords
            // already checked.
            return
                ImplantDataQualityAnalysis.ValidateByReflection(this, scene as Viewer, Path.GetDirectoryName(LoadedFromFileInfo.Filename), ref alreadyValidatedFiles, ref alreadyValidatedKeywords) +
                ImplantDataQualityAnalysis.CheckForDuplicateImplantKeywordsInCompatibleKits(this) +
                ImplantDataQualityAnalysis.CheckAxisAsymmetricVsAxisOcclusal(this) +
                ImplantDataQualityAnalysis.CheckRegulatoryClearance(this);
        }
        #endregion

        #region SelectionGUI
        #region GUIRepresentation
        /// <summary>
        /// These display members dereference Tooth directly, so they are only usable once the
        /// sleeve is loaded onto a tooth.
        /// </summary>
        public int ToothNumberFDI => this.Tooth.ToothNumber;

        public string ToothNumberForDisplay => this.Tooth.ToothNumberForDisplay;

        /// <summary>
        /// The FDI tooth number converted by Tooth.TOOTH_NUMBER_TO_EXTENDED, shown as text.
        /// </summary>
        public string ToothNumberAlongJaw => EvreNor.Tooth.TOOTH_NUMBER_TO_EXTENDED(this.Tooth.ToothNumber).ToString();

        /// <summary>
        /// Blank or whitespace-only library text is replaced by the translated not-available
        /// string; the next display members follow the same rule.
        /// </summary>
        public string ModelForDisplay => !this.SleeveNameSpecified ? ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"] : this.SleeveName;

        public string SelectedTypeDisplayInformation => !this.SleeveInnerRadiusNameSpecified ? ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"] : this.SleeveInnerRadiusName;

        public string SelectedSubtypeDisplayInformation => !this.SleeveHeightNameSpecified ? ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"] : this.SleeveHeightName;

        /// <summary>
        /// Numbers are formatted with the configured length precision of the implant planning
        /// library.
        /// </summary>
        public string OfficialHeightForDisplay => !this.OfficialHeightSpecified ? ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"] : UserInputFloat.ToString(this.OfficialHeight.Value, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision);

        public string OfficialInnerDiameterForDisplay => !this.OfficialInnerDiameterSpecified ? ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"] : UserInputFloat.ToString(this.OfficialInnerDiameter.Value, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision);

        /// <summary>
        /// Only a missing position gives the not-available text; a position that exists is shown
        /// through its offset's Value.
        /// </summary>
        public string OffsetSleeveReferenceToImplantBoneLevelForDisplay => this.SleevePosition == null ? ConfigBase.Translation["SurgicalGuide.Information.NotAvailable"] : UserInputFloat.ToString(this.SleevePosition.OffsetSleeveReferenceToImplantBoneLevel.Value, Config.ApplicationSettings.ImplantPlanningLibraryLengthDecimalPrecision);

        #endregion
        public SurgicalGuideConfiguration SurgicalGuideConfigurationForThisPart => this.Tooth.SurgicalGuideConfiguration;
        #endregion

        #region Positioning
        #region CompatibilityHelpers
        /// <summary>
        /// A kit that lists no implants accepts any implant. Otherwise the kit must list an implant
        /// whose keyword equals the planned implant's compatibility ID, and a blank ID matches
        /// nothing. A null kit collection gives an empty list.
        /// </summary>
        public IEnumerable<CompatibleKit> KitsForImplant(ImplantConfig implantConfig)
        {
            if (this.CompatibleKits == null)
            {
                return new List<CompatibleKit>();
            }
            string implantCompatibilityID = implantConfig.GetCompatibilityIDOrImplantID();
            return this.CompatibleKits?.Where(kit =>
                !kit.CompatibleImplantsSpecified || kit.CompatibleImplants.Any(ci => ci.ImplantKeyword == implantCompatibilityID && !string.IsNullOrWhiteSpace(implantCompatibilityID)));
        }
        /// <summary>
        /// Fully universal sleeves have no per-implant data, so they return null. A blank kit
        /// keyword searches every kit; otherwise only kits with exactly that keyword are searched.
        /// The first matching implant in kit order is returned.
        /// </summary>
        public CompatibleImplant GetCompatibleImplant(string kitKeyword, ImplantConfig implantConfig)
        {
            if (implantConfig == null)
            {
                return null;
            }
            string implantCompatibilityID = implantConfig.GetCompatibilityIDOrImplantID();
            if (this.IsFullyUniversal)
            {
                return null;
            }
            return (string.IsNullOrWhiteSpace(kitKeyword) ? this.CompatibleKits.Where(kit => kit != null) : this.CompatibleKits.Where(kit => kit != null && kit.KitKeywordSpecified && kit.KitKeyword == kitKeyword))
                .SelectMany(kit => kit.CompatibleImplants)
                .Where(ci => ci != null && ci.ImplantKeyword == implantCompatibilityID && !string.IsNullOrWhiteSpace(implantCompatibilityID))
                .FirstOrDefault();
        }
        /// <summary>
        /// Fully universal sleeves fit every implant. Otherwise one of the kits that accept the
        /// implant must carry the given non-blank keyword.
        /// </summary>
        public bool IsCompatiblToImplant(string kitKeyword, ImplantConfig implantConfig)
        {
            if (this.IsFullyUniversal)
            {
                return true;
            }
            return this.KitsForImplant(implantConfig).Any(k => k.KitKeywordSpecified && !string.IsNullOrWhiteSpace(kitKeyword) && k.KitKeyword == kitKeyword);
        }

        /// <summary>
        /// A drill-protocol sleeve is never free, a sleeve not on a tooth gives null, and otherwise
        /// free positioning means the kit and implant pair gives no possible positions.
        /// </summary>
        [XmlIgnore]
        public bool? CanBePositionedFreely
        {
            get
            {
                if (this.HasDrillProtocol.GetValueOrDefault(false))
                {
                    return false;
                }
                if (this.Tooth == null)
                {
                    return null;
                }
                return this.PossiblePositions == null || this.PossiblePositions.Count == 0;
            }
        }
        #endregion
        [XmlIgnore]
        public IList<PositionProperty> PossiblePositions
        {
            get
            {
                // A blank kit keyword becomes "undefined". This keeps GetCompatibleImplant away
                // from its search-all-kits branch, so only a kit literally keyed "undefined" would
                // match.
                string kitKeyword = !string.IsNullOrWhiteSpace(this.Tooth?.SurgicalGuideConfiguration?.SurgicalKitKeyword) ? this.Tooth.SurgicalGuideConfiguration.SurgicalKitKeyword : "undefined";
                ImplantConfig implantConfig = this.Tooth?.ImplantConfigs?.ImplantForImplantPlanningConfig;
                return GetPossiblePositions(kitKeyword, implantConfig);
            }
        }

        /// <summary>
        /// Checked in order: fully universal gives true, a drill protocol gives false, and a
        /// missing tooth or guide configuration gives null. Otherwise a generic kit considers all
        /// compatible kits and any other kit only the kits with its keyword. The sleeve is
        /// universal when any kit considered lists no implants.
        /// </summary>
        [XmlIgnore]
        public bool? IsUniversal
        {
            get
            {
                if (IsFullyUniversal)
                {
                    return true;
                }
                if (this.HasDrillProtocol.GetValueOrDefault(false))
                {
                    return false;
                }
                if (this.Tooth == null || this.Tooth.SurgicalGuideConfiguration == null)
                {
                    return null;
                }
                string kitKeyword = !string.IsNullOrWhiteSpace(this.Tooth.SurgicalGuideConfiguration.SurgicalKitKeyword) ? this.Tooth.SurgicalGuideConfiguration.SurgicalKitKeyword : "undefined";
                IEnumerable<CompatibleKit> kits = this.Tooth.SurgicalGuideConfiguration.SurgicalKitData == null || !this.Tooth.SurgicalGuideConfiguration.SurgicalKitData.IsGenericKit
                      ? this.CompatibleKits.Where(kit => kit != null && kit.KitKeywordSpecified && kit.KitKeyword == kitKeyword)
                      : this.CompatibleKits;
                return kits.Any(ck => !ck.CompatibleImplantsSpecified);
            }
        }

        /// <summary>
        /// With neither a drill-protocol flag nor kits the result is true. With the flag specified
        /// the result is its negation, so false means fully universal whatever kits exist and true
        /// means not. With only kits specified the result is false.
        /// </summary>
        [XmlIgnore]
        public bool IsFullyUniversal
        {
            get
            {
                if (!this.HasDrillProtocolSpecified && !this.CompatibleKitsSpecified)
                {
                    return true;
                }
                if (this.HasDrillProtocolSpecified)
                {
                    return !this.HasDrillProtocol.Value;
                }
                return false;
            }
        }

        /// <summary>
        /// True when the sleeve is neither fully universal nor drill-protocol based and one of its
        /// kits uses the reserved "__GenericKit" keyword.
        /// </summary>
        [XmlIgnore]
        public bool IsExplicitlyCompatibleToGeneric
        {
            get
            {
                if (this.IsFullyUniversal)
                {
                    return false;
                }

                if (this.HasDrillProtocol.GetValueOrDefault(false))
                {
                    return false;
                }

                return this.CompatibleKits.Any(ck => ck.KitKeyword == "__GenericKit");
            }
        }

        [XmlIgnore]
        public bool FreelyPositionableConfigurationExists
        {
            get
            {
                // On a tooth the answer comes from CanBePositionedFreely. Its Value is safe here
                // because that property is null only when Tooth is null.
                if (this.Tooth != null)
                {
                    return this.CanBePositionedFreely.Value;
                }
                if (this.IsFullyUniversal)
                {
                    return true;
                }
                if (this.HasDrillProtocol.GetValueOrDefault(false))
                {
                    return false;
                }
                // Off a tooth the library data decides. Having no compatible implants in any kit
                // counts as free, as does any implant without position properties.
                IEnumerable<CompatibleImplant> ciss = this.CompatibleKits.SelectMany(kit => kit.CompatibleImplants);
                if (ciss == null || ciss.Count() == 0)
                {
                    return true;
                }
                return ciss.Any(ci => ci.PositionProperties == null || ci.PositionProperties.Count == 0);
            }
        }

        /// <summary>
        /// There are three cases. A fully universal sleeve gets an empty list, which means free
        /// placement. A drill-protocol sleeve gets its stored list, with a reported error when that
        /// list was built for a different kit or implant; the list is still returned. Any other
        /// sleeve gets a fresh copy of the matching implant's positions, sorted by
        /// PositionProperty's default ordering.
        /// </summary>
        public IList<PositionProperty> GetPossiblePositions(string kitKeyword, ImplantConfig implantConfig)
        {
            if (this.IsFullyUniversal)
            {
                return new List<PositionProperty>();
            }

            if (this.HasDrillProtocol.GetValueOrDefault(false))
            {
                if (this._kitKeywordUsedInSetPossiblePositions != null && this._implantKeywordUsedInSetPossiblePositions != null)
                {
                    if (!string.Equals(this._kitKeywordUsedInSetPossiblePositions, kitKeyword) || !string.Equals(this._implantKeywordUsedInSetPossiblePositions, implantConfig?.GetCompatibilityIDOrImplantID()))
                    {
                        ErrorReporting.HandleException(new ArgumentException($"{this.CAMDescriptorForSelected} {nameof(PossiblePositions)} was set with another kit or implant as input in {nameof(GetPossiblePositions)}"));
                    }
                }
                return this._possiblePositions;
            }
            CompatibleImplant ci = this.GetCompatibleImplant(kitKeyword, implantConfig);
            if (ci == null || ci.PositionProperties == null)
            {
                return new List<PositionProperty>();
            }
            List<PositionProperty> returnlist = ci.PositionProperties.ToList<PositionProperty>();
            returnlist.Sort();
            return returnlist;
        }
        /// <summary>
        /// Without a drill-protocol flag this falls back to the kit-based positions. A false flag
        /// or any missing input gives an empty list. Otherwise each protocol may add one position
        /// for this kit, implant and sleeve, and the result is sorted.
        /// </summary>
        public IList<PositionProperty> GetPossiblePositionsFromDrillProtocols(string kitKeyword, ImplantConfig implantConfig, IEnumerable<DrillProtocol> protocols)
        {

            List<PositionProperty> returnlist = new List<PositionProperty>();
            if (!this.HasDrillProtocolSpecified)
            {
                return this.GetPossiblePositions(kitKeyword, implantConfig);
            }

            if (!this.HasDrillProtocol.Value || kitKeyword == null || implantConfig == null || protocols == null || !protocols.Any())
            {
                return returnlist;
            }
            foreach (var protocol in protocols)
            {
                PositionProperty pp = protocol.GetPositionProperty(kitKeyword, implantConfig, this);
                if (pp != null)
                {
                    returnlist.Add(pp);
                }
            }
            returnlist.Sort();
            return returnlist;
        }
        /// <summary>
        /// Sleeves that are not drill-protocol based only clear the recorded keys and leave the
        /// stored list untouched. Otherwise the keys are recorded before the list is rebuilt, so
        /// later reads can detect a change of kit or implant.
        /// </summary>
        public void SetPossiblePositionsFromDrillProtocols(string kitKeyword, ImplantConfig implantConfig, IEnumerable<DrillProtocol> protocols)
        {
            if (!this.HasDrillProtocolSpecified || !this.HasDrillProtocol.Value)
            {
                this._kitKeywordUsedInSetPossiblePositions = null;
                this._implantKeywordUsedInSetPossiblePositions = null;
                return;
            }

            this._kitKeywordUsedInSetPossiblePositions = kitKeyword;
            this._implantKeywordUsedInSetPossiblePositions = implantConfig?.GetCompatibilityIDOrImplantID();
            this._possiblePositions = this.GetPossiblePositionsFromDrillProtocols(kitKeyword, implantConfig, protocols);
        }

        /// <summary>
        /// A position without an offset has nothing to compare, so there is no match.
        /// </summary>
        public PositionProperty PositionWithSimilarOffset(PositionProperty position)
        {
            if (!position.OffsetSleeveReferenceToImplantBoneLevelSpecified)
            {
                return null;
            }
            return this.PositionWithSimilarOffset(position.OffsetSleeveReferenceToImplantBoneLevel.Value);
        }
        public PositionProperty PositionWithSimilarOffset(float offset)
        {
            if (this.PossiblePositions == null || this.PossiblePositions.Count <= 0)
            {
                return null;
            }
            return PositionWithSimilarOffset(this.PossiblePositions, offset);
        }
        /// <summary>
        /// Picks the position whose offset is closest to the target. For example, offsets 1, 3 and
        /// 5 with target 3.6 give 3 (distance 0.6 against 1.4). On a tie the earlier entry stays.
        /// Entries without an offset are skipped, but because Aggregate starts from the first
        /// element, a list in which no entry has an offset returns that first element.
        /// </summary>
        public static PositionProperty PositionWithSimilarOffset(IList<PositionProperty> possiblePositions, float offset)
        {
            if (possiblePositions == null || possiblePositions.Count <= 0)
            {
                return null;
            }
            return possiblePositions.Aggregate((curMin, pp) =>
            {
                if (pp == null || !pp.OffsetSleeveReferenceToImplantBoneLevelSpecified)
                {
                    return curMin;
                }
                if (curMin == null || !curMin.OffsetSleeveReferenceToImplantBoneLevelSpecified)
                {
                    if (!pp.OffsetSleeveReferenceToImplantBoneLevelSpecified)
                    {
                        return curMin;
                    }
                    return pp;
                }
                if (pp.OffsetSleeveReferenceToImplantBoneLevelSpecified)
                {
                    return Math.Abs(pp.OffsetSleeveReferenceToImplantBoneLevel.Value - offset) < Math.Abs(curMin.OffsetSleeveReferenceToImplantBoneLevel.Value - offset) ? pp : curMin;
                }
                return curMin;
            });
        }

        public override Sleeve LoadToTooth(Tooth t, ToothPartTypeCollection onlyLoadThese = null, Scene scene = null)
        {
            // The base creates the loaded instance. Drill-protocol positions are copied to it
            // because they cannot be rebuilt from kit data.
            var res = base.LoadToTooth(t, onlyLoadThese, scene);
            if (this.HasDrillProtocolSpecified)
            {
                res._possiblePositions = this._possiblePositions;
            }
            // The sleeve is registered before positioning, since positioning and the tool update
            // go through the tooth's guide configuration. PositionParts with no position then
            // takes the first possible position or the minimum height.
            t.SurgicalGuideConfiguration.Sleeve = res;
            res.PositionParts(null, null, null);
            return res;
        }
        public Sleeve LoadSleeveToTooth(Tooth t, PositionProperty sleevePosition, float? offsetIfPositionIsNull, float? initialRotation, ToothPartTypeCollection onlyLoadThese = null, Vec3? importedAxisOrientation = null, Scene scene = null)
        {
            var res = this.LoadToTooth(t, onlyLoadThese, scene);
            // Repositions after LoadToTooth's default placement. Without an explicit offset it
            // uses the minimum placement height plus the configured initial offset for free
            // sleeves; for example, 2.0 plus 0.5 gives 2.5.
            res.PositionParts(sleevePosition, offsetIfPositionIsNull ?? res.MinimumPlacementHeight + Config.ApplicationSettings.SurgicalGuideFreelyPlaceableSleeveInitialPlacementOffset, initialRotation, importedAxisOrientation);
            return res;
        }

        public Sleeve LoadSleeveFullDrillProtocolToTooth(Tooth t, string kitKeyword, ImplantConfig plannedImplantConfig, DrillProtocol drillProtocol, float? initialRotation, ToothPartTypeCollection onlyLoadThese = null, Vec3? importedAxisOrientation = null, Scene scene = null)
        {
            var res = this.LoadToTooth(t, onlyLoadThese, scene);
            // The list is built from this single protocol, so its first entry is that protocol's
            // position, if any. The protocol's sleeve offset is the fallback height when there is
            // none.
            res.SetPossiblePositionsFromDrillProtocols(kitKeyword, plannedImplantConfig, new List<DrillProtocol>() { drillProtocol });
            res.PositionParts(res.PossiblePositions.FirstOrDefault(), drillProtocol.SleeveOffset, initialRotation, importedAxisOrientation);
            return res;
        }

        public override LibraryDataForDentalScene<Sleeve> GetAlreadyLoadedConfig(Tooth t)
        {
            return t.SurgicalGuideConfiguration.Sleeve;
        }

        public override void RemoveFromTooth()
        {
            if (this.Tooth == null)
            {
                return;
            }
            this.Tooth.SurgicalGuideConfiguration.Sleeve = null;
            // The configuration is kept in a local so the tool and handle update can run after
            // base.RemoveFromTooth, whatever that does to Tooth.
            var sgc = this.Tooth.SurgicalGuideConfiguration;
            base.RemoveFromTooth();
            sgc.UpdateToolAndHandleInScene();
        }


        public void MoveUp()
        {
            // Moves to the next entry in the sorted list. If the current position is not in the
            // list, IndexOf gives -1 and the sleeve moves to the first entry; an empty list does
            // nothing.
            IList<PositionProperty> pps = this.PossiblePositions;
            int current = pps.IndexOf(this.SleevePosition);
            if (current < pps.Count - 1)
            {
                this.PositionParts(pps[current + 1],null,null);
            }
        }

        public void MoveDown()
        {
            // Moves to the previous entry; at the first entry, or when the current position is not
            // in the list, nothing happens.
            IList<PositionProperty> pps = this.PossiblePositions;
            int current = pps.IndexOf(this.SleevePosition);
            if (current > 0)
            {
                this.PositionParts(pps[current - 1], null, null);
            }
        }

        public float CalculateMinimumPlacementHeight(ViewerObject vo)
        {
            if (vo == null || vo.IsDisposedViewerObject)
            {
                return 0;
            }
            // The part's library matrix combined with its world matrix gives the frame whose Z
            // direction is used as the normal for an oriented box in the XY plane.
            Matrix4 matrix = vo.GetMeshData_Matrix4("ImplantMatrixLibrary").GetValueOrDefault(Matrix4.Identity);
            matrix = matrix * vo.MatrixToWorld;
            Vec3 normal = matrix.MultDirMatrix(Vec3.AxisZ);
            OBox3 obox = vo.GetBoundingBoxO_XY(normal);

            Vec3 base_v = matrix * Vec3.Zero;
            if (this.MinimumRimHeight.HasValue)
            {
                // The height is the distance from the box plane to the frame origin plus the rim
                // height when one is given; for example, rim 1.5 and distance 2 give 3.5. Without
                // a rim height, twice the box's z axis length is used instead.
                return this.MinimumRimHeight.Value + (float)obox.GetPlane(normal).GetDistance(base_v);
            }
            return (float)obox.AxisLengths.z * 2 + (float)obox.GetPlane(normal).GetDistance(base_v);
        }

        [XmlIgnore]
        public float MinimumPlacementHeight
        {
            get
            {
                // On a tooth the support part is measured first and the sleeve part otherwise. Off
                // a tooth only MinimumRimHeight applies. Either way the caller-set floor can raise
                // the result.
                float height = 0;
                if (this.Tooth != null)
                {
                    ToothPart vo = this.Tooth[ToothPartType.SleeveSupport] ?? this.Tooth[ToothPartType.Sleeve];
                    if (vo != null)
                    {
                        height = this.CalculateMinimumPlacementHeight(vo);
                    }
                }
                else
                {
                    if (this.MinimumRimHeight.HasValue)
                        height = Math.Max(height, this.MinimumRimHeight.Value);
                }

                return Math.Max(height, this._MinimumPlacementHeight);
            }
            set
            {
                this._MinimumPlacementHeight = value;
            }
        }

        public void PositionParts(PositionProperty position, float? offsetIfPositionIsNull, float? initialRotation, Vec3? importedAxisOrientation = null)
        {
            // A position already in the list is used as is, which relies on PositionProperty
            // equality. Otherwise the nearest listed position is chosen by the given position's
            // offset or by the fallback offset, and when that also fails the first listed position
            // is used.
            if (this.PossiblePositions.Contains(position))
            {
                this.SleevePosition = position;
            }
            else
            {
                if (position != null && position.OffsetSleeveReferenceToImplantBoneLevelSpecified)
                {
                    position = this.PositionWithSimilarOffset(position);
                }
                else if (offsetIfPositionIsNull.HasValue)
                {
                    position = this.PositionWithSimilarOffset(offsetIfPositionIsNull.Value);
                }

                this.SleevePosition = position ?? this.PossiblePositions.FirstOrDefault();
            }
            // No position means free placement. The height is the larger of the fallback offset
            // and the minimum height; for example, offset 2 with minimum 3.2 gives 3.2. That
            // placement cannot go below the rim height.
            if (this.SleevePosition == null)
            {
                float height = this.MinimumPlacementHeight;
                if (offsetIfPositionIsNull.HasValue)
                    height = Math.Max(offsetIfPositionIsNull.Value, height);
                this.PositionParts(height, initialRotation.GetValueOrDefault(0f), false, importedAxisOrientation);
                return;
            }
            else
            {
                foreach (ToothPartType tpt in ToothPartTypes)
                {
                    ToothPart tp = this.Tooth[tpt];
                    if (tp != null)
                    {
                        this.PositionPart(tp, initialRotation.GetValueOrDefault(0f), importedAxisOrientation);
                    }
                }
            }
            // The tool and handle are updated once, after all parts have moved.
            this.Tooth.SurgicalGuideConfiguration.UpdateToolAndHandleInScene();
        }
        /// <summary>
        /// Places every existing sleeve part at an explicit height and rotation in radians, then
        /// updates the tool; Tooth must be set.
        /// </summary>
        public void PositionParts(float height, float rotation, bool allowToGoBelowRimHeight, Vec3? importedAxisOrientation = null)
        {
            foreach (ToothPartType tpt in ToothPartTypes)
            {
                ToothPart tp = this.Tooth[tpt];
                if (tp != null)
                {
                    this.PositionPart(tp, height, rotation, allowToGoBelowRimHeight, importedAxisOrientation);
                }
            }
            this.Tooth.SurgicalGuideConfiguration.UpdateToolAndHandleInScene();
        }

        public Matrix4 GetTransformationToCompatibleWithoutReferenceTransformation(string kitkeyword, ImplantConfig config, ref PositionProperty position, ref float initialHeight, float rotation = 0)
        {
            // When no position is given, drill-protocol sleeves take the first stored position and
            // other sleeves the first kit position; both results are written back through the ref
            // parameters.
            if (position == null)
            {
                position = this.HasDrillProtocolSpecified ? this._possiblePositions?.FirstOrDefault() : this.GetPossiblePositions(kitkeyword, config).FirstOrDefault();
            }
            if (position != null)
            {
                // A found position dictates the height without clamping; a missing offset becomes
                // 0.
                initialHeight = position.OffsetSleeveReferenceToImplantBoneLevel.GetValueOrDefault(0f);
            }
            else
            {
                // Without a position the caller's height is kept and clamped: at least the minimum
                // placement height (or 0 when below-rim placement is allowed) and at most the
                // configured maximum. For example, 1 with minimum 2.5 and maximum 10 gives 2.5.
                initialHeight = position != null ? position.OffsetSleeveReferenceToImplantBoneLevel.GetValueOrDefault(0f) : initialHeight;
                initialHeight = Math.Max(initialHeight, Config.ApplicationSettings.SurgicalGuideSleeveAllowPlacementBelowRimHeight ? 0f :this.MinimumPlacementHeight);
                initialHeight = Math.Min(initialHeight, Config.ApplicationSettings.SurgicalGuideSleeveMaxPlacementHeight);
            }
            return this.GetTransformationToCompatibleWithoutReferenceTransformation(config, initialHeight, rotation);
        }

        public Matrix4 GetReferenceTransformation()
        {
            // The sleeve's library frame uses the occlusal axis as Z and the asymmetric axis as Y;
            // without an asymmetric axis, Y falls back to the plane's BasisVector0.
            Vec3 axisZ = this.AxisOcclusal.GetValueOrDefault(Vec3.AxisZ);
            Vec3 axisY = this.AxisAsymmetric.GetValueOrDefault(new CPlane(axisZ, 0).BasisVector0);
            var res = Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, axisY, axisZ);
            if (this.HeightOffsetSleeveReferenceSpecified)
            {
                // A translation of -HeightOffsetSleeveReference along Z is appended; for example,
                // offset 2 gives a shift of (0,0,-2).
                res *= Matrix4.Translation(Vec3.AxisZ * -this.HeightOffsetSleeveReference.Value);
            }
            return res;
        }
        public Matrix4 GetTransformationToCompatibleWithoutReferenceTransformation(ImplantConfig config, float height, float rotation)
        {
            // Builds the transform in a fixed order: the implant's bone height offset, the
            // placement height, the marker alignment, and then the extra rotation. The extra
            // rotation is in radians, while the marker angles are in degrees.
            Matrix4 res = Matrix4.Identity;
            if (config.SelectedBoneHeightOffset.HasValue)
            {
                res *= Matrix4.Translation(Vec3.AxisZ * config.SelectedBoneHeightOffset.Value);
            }
            res *= Matrix4.Translation(Vec3.AxisZ * height);
            if (this.RotationMarkerAngleSpecified && !double.IsNaN(config.SelectedRotationMarkerToReferenceOffset))//do not change rotation if the marker is not specified, because rotationsymmetry can be assumed
            {
                // For example, a marker-to-reference offset of 30, a reference rotation of 15 and
                // a sleeve marker of 45 give 0 degrees, so no turn is needed.
                double totalrot = config.SelectedRotationMarkerToReferenceOffset + config.SelectedReferenceRotationOffset - this.RotationMarkerAngle.Value;
                res *= Matrix4.Rotation(Vec3.AxisZ, totalrot / 180 * Math.PI);
            }
            res *= Matrix4.Rotation(Vec3.AxisZ, rotation);
            return res;
        }
        public void PositionPart(ToothPart tp, float rotation, Vec3? importedAxisOrientation = null)
        {
            // The chosen position's offset, or the minimum placement height when there is none.
            // Below-rim placement is allowed because the position already fixes the height.
            float height = this.SleevePosition?.OffsetSleeveReferenceToImplantBoneLevel.GetValueOrDefault(0f) ?? this.MinimumPlacementHeight;
            this.PositionPart(tp, height, rotation, true, importedAxisOrientation);
            tp.ApplyTransformationToMesh();
        }

        public bool? CanRotate
        {
            get
            {
                // Null when there is no planning implant. Otherwise the sleeve may rotate unless
                // both the implant and the sleeve define a rotation marker.
                if (this.Tooth == null || this.Tooth.ImplantConfigs == null)
                {
                    return null;
                }
                ImplantConfig ic = this.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig;
                if (ic == null)
                {
                    return null;
                }
                return (double.IsNaN(ic.SelectedRotationMarkerToReferenceOffset) || !RotationMarkerAngleSpecified);
            }
        }
        public void PositionPart(ToothPart tp, double height, double rotation, bool allowToGoBelowRimHeight, Vec3? importedAxisOrientation = null)
        {
            // The height is clamped into [0 or the minimum height, the configured maximum]; for
            // example, -1 with below-rim allowed gives 0, and 9 with a maximum of 8 gives 8.
            height = Math.Max(height, allowToGoBelowRimHeight ? 0f : this.MinimumPlacementHeight);
            height = Math.Min(height, Config.ApplicationSettings.SurgicalGuideSleeveMaxPlacementHeight);

            // Each placement starts over from the part's library frame, so repeated calls do not
            // pile up transforms.
            var ilmData_mw = tp.GetMeshData_Matrix4("ImplantMatrixLibrary");
            if (ilmData_mw.HasValue)
            {
                tp.MatrixToWorld = ilmData_mw.Value.Inverse(); //the inverse needs to be set not the original value
                tp.ApplyTransformationToMesh();
            }
            else
            {
                // Without a stored library matrix the reference transformation is applied and
                // identity is stored. Later placements of this part therefore start from the
                // inverse of identity, not from the reference transformation.
                tp.MatrixToWorld = this.GetReferenceTransformation();
                tp.ApplyTransformationToMesh();
                tp.SetMeshData_Matrix4("ImplantMatrixLibrary", Matrix4.Identity);
            }
            Vec3? geometricAxisOcclusal = null;
            Matrix4 turnRotation = Matrix4.Identity;
            if (tp.Tooth != null)
            {
                ImplantConfig ic = null;
                if (tp.Tooth.ImplantConfigs != null && tp.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
                {
                    ic = tp.Tooth.ImplantConfigs.ImplantForImplantPlanningConfig;
                    // The rotation argument is 0 here because the manual rotation is applied
                    // later, after the initial-placement matrix is recorded.
                    tp.MatrixToWorld = tp.MatrixToWorld * this.GetTransformationToCompatibleWithoutReferenceTransformation(ic, (float)height, 0f);
                }
                ToothPart implant = tp.Tooth[ToothPartType.ImplantForImplantPlanning];
                if (implant != null)
                {
                    Matrix4? ilpData_mw = implant.GetMeshData_Matrix4("ImplantMatrixLibrary");
                    if (ilpData_mw.HasValue)
                    {
                        // The implant's library matrix and its world matrix carry the sleeve into
                        // the implant's world placement. The implant's geometric axis is kept to
                        // check the result later.
                        tp.MatrixToWorld = tp.MatrixToWorld * ilpData_mw.Value;
                    }
                    tp.MatrixToWorld = tp.MatrixToWorld * implant.MatrixToWorld;
                    geometricAxisOcclusal = implant.AxisOcclusalFromLibrary(ic);
                }
                Vec3 ta = tp.MatrixToWorld.MultDirMatrix(Vec3.AxisZ);

                Vec3 ContactWithImplant = this.GetOrCalculateMesialAxis(tp, rotation, importedAxisOrientation, ta);
                // The signed angle about the part's Z axis between its Y axis and the mesial axis,
                // negated so that applying it turns Y onto the mesial direction.
                double turnAngle = -ContactWithImplant.CalculateInnerAngleRightHandedSigned(tp.MatrixToWorld.MultDirMatrix(Vec3.AxisY), tp.MatrixToWorld.MultDirMatrix(Vec3.AxisZ));
                if (importedAxisOrientation != null)
                {
                    // When the sleeve may not rotate, the imported orientation is compared with
                    // the computed mesial axis. If turnAngle exceeds the imported angle by more
                    // than 0.01, unit tests throw and a Viewer.CustomerID of 0 triggers a trace
                    // assertion.
                    if (!this.CanRotate.GetValueOrDefault(true))
                    {
                        double turnAngle2 = -ContactWithImplant.CalculateInnerAngleRightHandedSigned(importedAxisOrientation.Value, tp.MatrixToWorld.MultDirMatrix(Vec3.AxisZ));
                        if (turnAngle - turnAngle2 > 0.01)
                        {
                            if(Config.ApplicationSettings.UnitTestMode)
                            {
                                throw new PlacementErrorException(this);
                            }
                            else if (Viewer.CustomerID == 0)
                            {
                                System.Diagnostics.Trace.Assert(false, "inconsistency in importedAxisOrientation");
                            }
                        }
                    }
                }
                // The turn is about the part's own Z axis through its origin. It is applied only
                // when rotation is allowed, and is kept so the locked case can still record the
                // aligned matrix.
                turnRotation = Matrix4.Rotation(tp.MatrixToWorld.MultDirMatrix(Vec3.AxisZ), turnAngle, tp.MatrixToWorld * Vec3.Zero);
                if (this.CanRotate.GetValueOrDefault(true))
                {
                    tp.MatrixToWorld = tp.MatrixToWorld * turnRotation;
                    tp.SetMeshData_Int("RotatedToMesialAxis", 1);
                }
                tp.AxisMesial = ContactWithImplant;
                // For example, height 3 with a bone height offset of 0.5 stores 3.5.
                tp.SetMeshData_Double("SleeveHeightToImplantReference", height + (ic != null ? ic.SelectedBoneHeightOffset.GetValueOrDefault(0f) : 0f));
            }
          
            //normally stays unchanged. This data stays to indicate which mesh data matrix will result in a sleeve that is perfectly oriented without further transformations
            //(implying that if no position matrix was previously applied, which is the case for drill protocols, it can not be derived from the position matrix)
            //This mesh data matrix is nonetheless useful for libraries, where exact positions are not known a priori, and an orientation upon loading is desired
            if (!tp.GetMeshData_Matrix4("SleeveMatrixOnInitialPlacement").HasValue || importedAxisOrientation != null)
            {
                if (this.CanRotate.GetValueOrDefault(true))//since implant and sleeve orientations coincide, the inverse of the current sleeve orientation gives the perfect orientation
                {
                    tp.SetMeshData_Matrix4("SleeveMatrixOnInitialPlacement", tp.MatrixFromWorld);
                }
                else
                {
                    // Rotation is locked, so the stored matrix is the inverse of the placement the
                    // mesial turn would have produced.
                    tp.SetMeshData_Matrix4("SleeveMatrixOnInitialPlacement", (tp.MatrixToWorld * turnRotation).Inverse());
                }
            }

            // The manual rotation is applied after the initial-placement matrix is stored, so that
            // matrix excludes it and CalculateManualRotationFromMetadata can recover the angle.
            if (Math.Abs(rotation) > THRESHOLD_FOR_MIN_MANUAL_ROTATION)
            {
                if (this.CanRotate.GetValueOrDefault(true))
                {
                    tp.MatrixToWorld = tp.MatrixToWorld * Matrix4.Rotation(tp.MatrixToWorld.MultDirMatrix(Vec3.AxisZ), rotation, tp.MatrixToWorld * Vec3.Zero);
                }
            }

            // The resulting axis must match the implant's geometric axis to single precision, or
            // placement fails with an exception.
            tp.AxisOcclusal = tp.MatrixToWorld.MultDirMatrix(Vec3.AxisZ).GetNormalized();
            if (geometricAxisOcclusal.HasValue)
            {
                if (!tp.AxisOcclusal.isAlmostEqual_SinglePrecision(geometricAxisOcclusal.Value))
                {
                    throw new PlacementErrorException(this);
                }
            }
            // Read back by PositionOffset when no position is chosen.
            tp.SetMeshData_Double("SleeveHeightToBoneLevel", height);
            tp.ApplyTransformationToMesh();
        }

        public Vec3 GetOrCalculateMesialAxis(ViewerObject vo, double rotation, Vec3? importedAxisOrientation, Vec3 axisZ)
        {
            if (vo == null)
            {
                // Without an object, the library's asymmetric axis (or +Y) is used as is.
                return this.AxisAsymmetric.GetValueOrDefault(Vec3.AxisY);
            }
            axisZ.Normalize();
            Vec3 mesialAxis;
            // A valid imported orientation always wins and replaces the cached axis.
            if (importedAxisOrientation.HasValue && !importedAxisOrientation.Value.isNaN_Or_Infinity && !importedAxisOrientation.Value.isZeroVector)
            {
                mesialAxis = importedAxisOrientation.Value;
                if (Math.Abs(rotation) > THRESHOLD_FOR_MIN_MANUAL_ROTATION)
                {
                    Matrix4 matrix_to_world = vo.MatrixToWorld;
                    // The matrix is replaced by a pure rotation about the object's Z axis through
                    // its origin. Its inverse is applied to the imported axis to undo the manual
                    // rotation.
                    matrix_to_world = Matrix4.Rotation(matrix_to_world.MultDirMatrix(Vec3.AxisZ), rotation, vo.MatrixToWorld * Vec3.Zero);
                    Matrix4 matrix_from_world = matrix_to_world.Inverse();
                    mesialAxis = matrix_from_world.MultDirMatrix(mesialAxis);
                }
                _cachedMesialAxis = mesialAxis;
            }
            // Computed only when nothing is cached. The order is: the mesial axis of the part made
            // from the library model (unless that part was made by the named copy-and-paste
            // processor), then the jaw ridge spline tangent, then the object's Y axis.
            if (!_cachedMesialAxis.HasValue)
            {
                Matrix4 matrixToWorld = vo.MatrixToWorld;
                mesialAxis = matrixToWorld.MultDirMatrix(Vec3.AxisY);
                bool found = false;
                if (vo is ToothPart tp)
                {
                    ToothPart tpi = tp.Tooth.GetPartByType(ToothPartTypeCollection.PartsCreatedFromLibraryModelWithoutReduced);
                    if (tpi != null && !tpi.AxisMesial.isNaN_Or_Infinity && !tpi.AxisMesial.isZeroVector && !tpi.GetProcessorsUsed("PritaTracessors.CopyAndPasteToothProcessor"))
                    {
                        mesialAxis = tpi.AxisMesial;
                        found = true;
                    }
                    else if (tp.Jaw.ImplantPlanningData != null)
                    {
                        SplineCurveDrawingInterface sc = tp.Jaw.ImplantPlanningData.ImplantJawRidgeSplineCurve;
                        if (sc != null)
                        {
                            int nearestIndex = -1;
                            int nearestRenderIndex = -1;
                            // The origin of the part's library frame, taken into world space, is
                            // used as the point to find the nearest position on the ridge spline.
                            Vec3 implantBottomEndMesialJawline = tp.GetMeshData_Matrix4("ImplantMatrixLibrary").GetValueOrDefault(Matrix4.Identity) * Vec3.Zero;
                            implantBottomEndMesialJawline = tp.MatrixToWorld * implantBottomEndMesialJawline;
                            sc.GetNearestRenderPoint(implantBottomEndMesialJawline, ref nearestIndex, ref nearestRenderIndex);
                            mesialAxis = sc.GetRenderPointTangentEstimation(nearestIndex, nearestRenderIndex);
                            ToothDir td = ToothDirHelper.distinguishMesialDistal(mesialAxis, axisZ, tp.Jaw.ImplantPlanningData.JawAxisFront, this.Tooth.Quadrant);

                            // The spline tangent may point either way along the jaw, so a distal
                            // result is flipped to point mesially.
                            if (td == ToothDir.Distal)
                            {
                                mesialAxis = -mesialAxis;
                            }
                            else if (td == ToothDir.Undefined)
                            {
                                if (this.Tooth.Quadrant == 2 || this.Tooth.Quadrant == 3)//so that lower mesial is always directed lingually in molares and premolares otherwise mesial would be direced distally in 3rd and 4rth quadrant
                                {
                                    mesialAxis = -mesialAxis;
                                }
                            }
                            found = true;
                        }

                    }
                }

                // Only an axis found from model or spline data is cached; the Y-axis fallback is
                // computed again on each call.
                if (found)
                    _cachedMesialAxis = mesialAxis;
            }
            else
            {
                mesialAxis = _cachedMesialAxis.Value;
            }
            // The axis is made perpendicular to the occlusal axis and normalised, so the callers'
            // signed angles are measured within the rotation plane.
            mesialAxis = mesialAxis.GetOrthogonalized(axisZ);
            mesialAxis.Normalize();
            return mesialAxis;
        }
        #endregion
        public float CalculateManualRotationFromMetadata(ViewerObject sleeve)
        {
            if (sleeve == null)
            {
                return 0;
            }
            double? ManualRotation = sleeve.GetMeshData_Double("ManualRotation");
            Matrix4? mXgetmesh = sleeve.GetMeshData_Matrix4("SleeveMatrixOnInitialPlacement");
            // Without the stored initial-placement matrix, the "ManualRotation" mesh data value is
            // returned, or 0.
            if (!mXgetmesh.HasValue) return (float)ManualRotation.GetValueOrDefault(0);

            // The geometric frame is the library matrix times the world matrix. Its Z direction is
            // the rotation axis and its X direction the reference direction.
            Matrix4 matrixAsGeometric = sleeve.GetMeshData_Matrix4("ImplantMatrixLibrary").GetValueOrDefault(Matrix4.Identity) * sleeve.MatrixToWorld;
            Vec3 matrixAxisY_Geometric = matrixAsGeometric.MultDirMatrix(Vec3.AxisZ);
            Vec3 matrixAxisMesial_Geometric = matrixAsGeometric.MultDirMatrix(Vec3.AxisX);

            // The reference direction is mapped by the initial-placement matrix combined with the
            // current world matrix. It is then made perpendicular to the axis so that only a turn
            // about that axis remains.
            Matrix4 mXmesh = mXgetmesh.Value * sleeve.MatrixToWorld;
            Vec3 meshAxisY_Current_scene = mXmesh.MultDirMatrix(matrixAxisMesial_Geometric);//Aim: we correct the orientation by leveling the axisY again
            meshAxisY_Current_scene = meshAxisY_Current_scene.GetOrthogonalized(matrixAxisY_Geometric);
            meshAxisY_Current_scene.Normalize();
           
            // The signed angle between the reference direction and its mapped version about the
            // geometric axis is the manual rotation that PositionPart applied after recording the
            // initial placement.
            return (float)matrixAxisMesial_Geometric.CalculateInnerAngleRightHandedSigned(meshAxisY_Current_scene, matrixAxisY_Geometric);
        }
    }
}
