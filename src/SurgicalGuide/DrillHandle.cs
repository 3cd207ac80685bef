using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.LibraryAccessNS;
using static DentalConfig.Utils.FileUtils;
using welnodor;
using welnodor.Config;
using welnodor.DentalHelperDotNet.ImplantDataLibrary;
using welnodor.ImplantSelection;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using WPFExtensions;
using WPFExtensions.Primitives;
using Path = System.IO.Path;
using Image = System.Windows.Controls.Image;
using AssemblyLines = global::welnodor.DentalHelperDotNet.ImplantDataLibrary.AssemblyLines;
using AssemblyLine = global::welnodor.DentalHelperDotNet.ImplantDataLibrary.AssemblyLine;

namespace EvreNor.SurgicalGuide
{
    /// <summary>
    /// Drill handle for surgical drill guides.
    /// </summary>
#pragma warning disable 0618
    [Serializable]
#pragma warning restore 0618
    [welnodor.GenerateXmlSerializerIncludeAttribute]
    public class DrillHandle : 
        LibraryDataForDentalScene<DrillHandle>, IValidatable, ISurgicalKitComponent
    {
#pragma warning disable 0169
        /// <summary>
        /// Static, so one dummy mesh per parameter hash is shared by all drill handles and viewers.
        /// </summary>
        [XmlIgnore] private static Dictionary<string, ViewerObject> _dummyCaches = new Dictionary<string, ViewerObject>();
#pragma warning restore 0169

        /// <summary>
        /// The *Specified members let XmlSerializer omit elements. Whitespace-only strings count as
        /// not specified.
        /// </summary>
        [XmlIgnore] private string _KitName;

        /// <summary>
        /// Specifies whether the <see cref="KitName"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="KitName"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool KitNameSpecified => !string.IsNullOrWhiteSpace(this._KitName);

        /// <summary>
        /// Name of the kit this drill handle belongs to.
        /// </summary>
        [DisplayInformation(0)]
        [Requirements(true, null, true, false)]
        public string KitName
        {
            get => this._KitName;
            set
            {
                this._KitName = value;
                this.RaisePropertyChanged("KitName");
            }
        }

        [XmlIgnore] private string _KitKeyword;

        /// <summary>
        /// Specifies whether the <see cref="KitKeyword"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="KitKeyword"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool KitKeywordSpecified => !string.IsNullOrWhiteSpace(this._KitKeyword);

        /// <summary>
        /// Keyword of the kit this drill handle belongs to.
        /// </summary>
        [Keyword(0, true)]
        [IncludeInGenericSignature(3, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [Requirements(true, null, true, false)]
        public string KitKeyword
        {
            get => this._KitKeyword;
            set
            {
                this._KitKeyword = value;
                this.RaisePropertyChanged("KitKeyword");
            }
        }

        [XmlIgnore] private string _HandleName;

        /// <summary>
        /// Specifies whether the <see cref="HandleName"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="HandleName"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool HandleNameSpecified => !string.IsNullOrWhiteSpace(this._HandleName);

        /// <summary>
        /// Display name of the drill handle.
        /// </summary>
        [DisplayInformation(1)]
        [IncludeInGenericSignature(3, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [Requirements(true, null, true, false)]
        public string HandleName
        {
            get => this._HandleName;
            set
            {
                this._HandleName = value;
                this.RaisePropertyChanged("HandleName");
            }
        }

        [XmlIgnore] private string _DrillHandleKeyword;

        /// <summary>
        /// Specifies whether the <see cref="DrillHandleKeyword"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="DrillHandleKeyword"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool DrillHandleKeywordSpecified => !string.IsNullOrWhiteSpace(this._DrillHandleKeyword);

        /// <summary>
        /// Keyword of the drill handle.
        /// </summary>
        [Keyword(1, true)]
        [IncludeInGenericSignature(3, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [Requirements(true, null, true, false)]
        public string DrillHandleKeyword
        {
            get => this._DrillHandleKeyword;
            set
            {
                this._DrillHandleKeyword = value;
                this.RaisePropertyChanged("DrillHandleKeyword");
            }
        }

        [XmlIgnore] private float? _OfficialOuterDiameter;

        /// <summary>
        /// Specifies whether the <see cref="OfficialOuterDiameter"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="OfficialOuterDiameter"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool OfficialOuterDiameterSpecified => this._OfficialOuterDiameter != null;

        /// <summary>
        /// Official outer diameter of the drill handle.
        /// </summary>
        [OnlyDefineInLevel(new[] { 1 })]
        [IncludeInGenericSignature(3, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [Requirements(false, null, true, false)]
        public float? OfficialOuterDiameter
        {
            get => this._OfficialOuterDiameter;
            set
            {
                this._OfficialOuterDiameter = value;
                this.RaisePropertyChanged("OfficialOuterDiameter");
            }
        }

        [XmlIgnore] private float? _OfficialInnerDiameter;

        /// <summary>
        /// Specifies whether the <see cref="OfficialInnerDiameter"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="OfficialInnerDiameter"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool OfficialInnerDiameterSpecified => this._OfficialInnerDiameter != null;

        /// <summary>
        /// Official inner diameter of the drill handle.
        /// </summary>
        [OnlyDefineInLevel(new[] { 1 })]
        [IncludeInGenericSignature(4, IncludeInGenericSignatureAttribute.ConditionFlags.Always)]
        [Requirements(false, null, true, false)]
        public float? OfficialInnerDiameter
        {
            get => this._OfficialInnerDiameter;
            set
            {
                this._OfficialInnerDiameter = value;
                this.RaisePropertyChanged("OfficialInnerDiameter");
            }
        }

        [XmlIgnore] private float? _OfficialDepthOffset;

        /// <summary>
        /// Specifies whether the <see cref="OfficialDepthOffset"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="OfficialDepthOffset"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool OfficialDepthOffsetSpecified => this._OfficialDepthOffset != null;

        /// <summary>
        /// Official depth offset of the drill handle.
        /// </summary>
        [OnlyDefineInLevel(new[] { 1 })]
        [IncludeInGenericSignature(3, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [Requirements(true, null, true, false)]
        public float? OfficialDepthOffset
        {
            get => this._OfficialDepthOffset;
            set
            {
                this._OfficialDepthOffset = value;
                this.RaisePropertyChanged("OfficialDepthOffset");
            }
        }

        [XmlIgnore] private float? _DepthOffset;

        /// <summary>
        /// Specifies whether the <see cref="DepthOffset"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="DepthOffset"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool DepthOffsetSpecified => this._DepthOffset != null;

        /// <summary>
        /// Depth offset of the drill handle relative to the sleeve.
        /// </summary>
        [OnlyDefineInLevel(new[] { 1 })]
        [IncludeInGenericSignature(3, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [Requirements(true, null, true, false)]
        public float? DepthOffset
        {
            get => this._DepthOffset;
            set
            {
                this._DepthOffset = value;
                this.RaisePropertyChanged("DepthOffset");
            }
        }

        /// <summary>
        /// Reference color
        /// </summary>
        [XmlIgnore] public System.Drawing.Color? _ReferenceColor = null;

        /// <summary>
        /// Specifies whether the <see cref="ReferenceColor"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="ReferenceColor"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool ReferenceColorSpecified => this._ReferenceColor?.IsEmpty == false;

        /// <summary>
        /// Indicates whether <see cref="ReferenceColorHtml"/> is specified.
        /// </summary>
        /// <value><c>true</c> is specified; otherwise, <c>false</c>.</value>
        [XmlIgnore] public bool ReferenceColorHtmlSpecified => ReferenceColorSpecified;

        /// <summary>
        /// Reference color of the drill handle.
        /// </summary>
        [XmlIgnore]
        [IncludeInGenericSignature(3, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        public System.Drawing.Color? ReferenceColor
        {
            get => this._ReferenceColor;
            set
            {
                // Unlike most setters in this class, this one raises no change event when the
                // value is unchanged.
                if (this._ReferenceColor == value) return;
                this._ReferenceColor = value;
                this.RaisePropertyChanged("ReferenceColor");
            }
        }

        /// <summary>
        /// Reference color expressed as HTML color string in XmlSerializer.
        /// </summary>
        [XmlElement("ReferenceColor")]
        [OnlyDefineInLevel(new[] { 1 })]
        [Requirements(false, null, true, false)]
        public string ReferenceColorHtml
        {
            // A missing color is written through Color.Empty, which also counts as not specified.
            get => System.Drawing.ColorTranslator.ToHtml(this.ReferenceColor ?? System.Drawing.Color.Empty);
            set => this.ReferenceColor = System.Drawing.ColorTranslator.FromHtml(value);
        }

        /// <summary>
        /// Alternative reference color
        /// </summary>
        [XmlIgnore] public System.Drawing.Color? _ReferenceColor2 = null;

        /// <summary>
        /// Specifies whether the <see cref="_ReferenceColor2"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="_ReferenceColor2"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool ReferenceColor2Specified => this._ReferenceColor2?.IsEmpty == false;

        /// <summary>
        /// Indicates whether <see cref="ReferenceColor2Html"/> is specified.
        /// </summary>
        /// <value><c>true</c> is specified; otherwise, <c>false</c>.</value>
        [XmlIgnore] public bool ReferenceColor2HtmlSpecified => ReferenceColor2Specified;

        /// <summary>
        /// Alternative reference color of the drill handle.
        /// </summary>
        [XmlIgnore]
        [IncludeInGenericSignature(6, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        public System.Drawing.Color? ReferenceColor2
        {
            get => this._ReferenceColor2;
            set
            {
                if (this._ReferenceColor2 == value) return;
                this._ReferenceColor2 = value;
                this.RaisePropertyChanged("ReferenceColor2");
            }
        }

        /// <summary>
        /// Alternative reference color expressed as HTML color string in XmlSerializer.
        /// </summary>
        [XmlElement("ReferenceColor2")]
        [OnlyDefineInLevel(new[] { 1 })]
        [Requirements(false, null, true, false)]
        public string ReferenceColor2Html
        {
            get => System.Drawing.ColorTranslator.ToHtml(this.ReferenceColor2 ?? System.Drawing.Color.Empty);
            set => this.ReferenceColor2 = System.Drawing.ColorTranslator.FromHtml(value);
        }

        [XmlIgnore] private string _DRMName;

        /// <summary>
        /// Specifies whether the <see cref="DRMName"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="DRMName"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool DRMNameSpecified => !string.IsNullOrWhiteSpace(_DRMName);

        /// <summary>
        /// DRM name of the drill handle.
        /// </summary>
        [OnlyDefineInLevel(new[] { 0 })]
        [Requirements(false, null, true, false)]
        public override string DRMName
        {
            get => this._DRMName;
            set
            {
                this._DRMName = value;
                this.RaisePropertyChanged("DRMName");
            }
        }

        private string _previewIconFilename;

        /// <summary>
        /// Specifies whether the <see cref="PreviewIconFilename"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="PreviewIconFilename"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool PreviewIconFilenameSpecified => !string.IsNullOrWhiteSpace(_previewIconFilename);

        /// <summary>
        /// Relative file name of the icon that is shown in the preview window expressed as string in XmlSerializer.
        /// </summary>
        /// <value>The name of the preview icon file.</value>
        [IncludeInGenericSignature(6, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [IncludeInGenericFileSignatures]
        [FileRequirements(true, null, true, "CheckPreviewIcon", true)]
        [NotEncryptedByDefault]
        public override string PreviewIconFilename
        {
            get => this._previewIconFilename;
            set
            {
                this._previewIconFilename = value;
                // PreviewIconSource is also raised so that bindings reload the image after the
                // file name changes.
                this.RaisePropertyChanged("PreviewIconSource");
                this.RaisePropertyChanged("PreviewIconFilename");
            }
        }

        /// <summary>
        /// Keys are full paths, so preview and supplier icons share this dictionary and the same
        /// file maps to one entry.
        /// </summary>
        [NonSerialized] [XmlIgnore] internal Dictionary<string, FileContentInSubdirectoriesCachePreviewFileEntry> IconCache = new Dictionary<string, FileContentInSubdirectoriesCachePreviewFileEntry>();

        [XmlIgnore] protected override BitmapSource PreviewIconSourceFromCache
        {
            get
            {
                if (!this.PreviewIconFilenameSpecified) return null;

                var fileNameWithPath = Alphaleonis.Win32.Filesystem.Path.Combine(Path.GetDirectoryName(this.LoadedFromFileInfo.Filename),
                    this.PreviewIconFilename);

                // A deserialized instance can arrive without this non-serialized field, so it is
                // recreated on demand.
                if (this.IconCache == null)
                {
                    this.IconCache =
                        new Dictionary<string, FileContentInSubdirectoriesCachePreviewFileEntry>();
                }

                // Reads and writes lock on the dictionary itself.
                lock (this.IconCache)
                {
                    if (this.IconCache.TryGetValue(fileNameWithPath, out FileContentInSubdirectoriesCachePreviewFileEntry val))
                    {
                        return val.FileContentAsBitmapSource;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Source of the icon that is shown in the preview window.
        /// </summary>
        /// <value>The preview icon source.</value>
        [XmlIgnore] public override BitmapSource PreviewIconSource
        {
            get
            {
                if (!this.PreviewIconFilenameSpecified) return null;

                var src = this.PreviewIconSourceFromCache;
                if (src != null)
                    return src;

                var fileNameWithPath = Alphaleonis.Win32.Filesystem.Path.Combine(Path.GetDirectoryName(this.LoadedFromFileInfo.Filename),
                    this.PreviewIconFilename);
                if (!File.Exists(fileNameWithPath))
                {
                    return null;
                }

                // Icons are decoded at the configured pixel width and are kept only when caching
                // of loaded pictures is enabled.
                var cache = new FileContentInSubdirectoriesCachePreviewFileEntry(fileNameWithPath, true, null, Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);
                if (cache != null)
                {
                    if (Config.ApplicationSettings.ImplantLibraryCacheLoadedPictures)
                    {
                        lock (this.IconCache)
                        {
                            this.IconCache[fileNameWithPath] = cache;
                        }
                    }

                    return cache.FileContentAsBitmapSource;
                }
                else
                {
                    return this.PreviewIconSource;
                }
            }
        }

        [XmlIgnore] private string _DrillHandleFilename;

        /// <summary>
        /// Specifies whether the <see cref="DrillHandleFilename"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="DrillHandleFilename"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool DrillHandleFilenameSpecified => !string.IsNullOrWhiteSpace(_DrillHandleFilename);

        /// <summary>
        /// Relative file name of the drill handle mesh file expressed as string in XmlSerializer.
        /// </summary>
        [ToothPartTypeAttribute(ToothPartType.SurgicalDrillHandle)]
        [OnlyDefineInLevel(new[] { 1 })]
        [IncludeInGenericSignature(3, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [IncludeInGenericFileSignatures]
        [ViewerObjectRequirements(false, null, false, null, false)]
        [IsPreviewMesh(EvreNor.ImplantLibraryType.SurgicalKit, true)]
        public string DrillHandleFilename
        {
            get => this._DrillHandleFilename;
            set
            {
                this._DrillHandleFilename = value;
                this.RaisePropertyChanged("DrillHandleFilename");
            }
        }

        [XmlIgnore] private string _ReferenceIconFilename;

        [XmlIgnore] private LibraryFileLoadedFromDisk _referenceIconFile;

        [NonSerialized] [XmlIgnore] private Image _referenceIcon;

        /// <summary>
        /// Specifies whether the <see cref="ReferenceIconFilename"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="ReferenceIconFilename"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool ReferenceIconFilenameSpecified => !string.IsNullOrWhiteSpace(_ReferenceIconFilename);

        /// <summary>
        /// Relative file name of the reference icon expressed as string in XmlSerializer.
        /// </summary>
        [OnlyDefineInLevel(new[] { 1 })]
        [IncludeInGenericSignature(3, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [IncludeInGenericFileSignatures]
        [FileRequirements(false, null, true, "CheckReferenceIcon", false)]
        [NotEncryptedByDefault]
        public string ReferenceIconFilename
        {
            get => this._ReferenceIconFilename;
            set
            {
                this._ReferenceIconFilename = value;
                this.RaisePropertyChanged("ReferenceIconFilename");
            }
        }

        [XmlIgnore] public Image ReferenceIcon
        {
            get
            {
                if (this._referenceIcon != null)
                    return this._referenceIcon;

                // The result stays null when no file was loaded, loading failed or the content is
                // empty.
                if (this._referenceIconFile != null && !this._referenceIconFile.FailedToLoad && this._referenceIconFile.Content!=null)
                {
                    using (var stream = new MemoryStream(this._referenceIconFile.Content))
                    {
                        var src = ImageHelper.BitmapSourceFromStream(stream);
                        // Freezing makes the bitmap immutable, so WPF can use it from threads
                        // other than the creating one.
                        if(src.CanFreeze) src.Freeze();

                        this._referenceIcon = new Image();
                        this._referenceIcon.Source = src;
                    }
                }

                return this._referenceIcon;
            }
        }

        /// <summary>
        /// Accesses the _referenceIconFile to check if it matches. This check ignores the existence of ,embedded files and does only check if the actual file is different.
        /// </summary>
        /// <param name="otherDrillHandle"></param>
        /// <returns></returns>
        public bool ReferenceIconMatches(DrillHandle otherDrillHandle)
        {
            // If only one side has a reference icon, the result is false; if neither has one, it
            // is true. Otherwise the loaded file data is compared, and a path under the entry's
            // library folder stands in for a side without loaded file data.
            if (this.ReferenceIconFilenameSpecified != otherDrillHandle.ReferenceIconFilenameSpecified)
            {
                return false;
            }
            else if (this.ReferenceIconFilenameSpecified == false)
            {
                return true;
            }
            else
            {
                if (this._referenceIconFile != null && otherDrillHandle._referenceIconFile != null)
                {
                    return this._referenceIconFile.Matches(otherDrillHandle._referenceIconFile);
                }
                else if (this._referenceIconFile != null && otherDrillHandle._referenceIcon == null)
                {
                    // This side has file data and the other has no decoded image, so the other's
                    // file is compared through its path on disk.
                    if (otherDrillHandle.LoadedFromFileInfo == null || otherDrillHandle.LoadedFromFileInfo.FailedToLoad)
                    {
                        return false;
                    }

                    //that is loaded from cache
                    var thatLoaded = System.IO.Path.Combine(Path.GetDirectoryName(otherDrillHandle.LoadedFromFileInfo.Filename), otherDrillHandle.ReferenceIconFilename);
                    return this._referenceIconFile.Matches(thatLoaded);
                }
                else if (this._referenceIconFile == null && otherDrillHandle._referenceIcon != null)
                {
                    if (this.LoadedFromFileInfo == null || this.LoadedFromFileInfo.FailedToLoad)
                    {
                        return false;
                    }

                    //this is loaded from cache
                    var thisLoaded = System.IO.Path.Combine(Path.GetDirectoryName(this.LoadedFromFileInfo.Filename), this.ReferenceIconFilename);
                    return otherDrillHandle._referenceIconFile.Matches(thisLoaded);
                }
                else
                {
                    // Neither side has file data here, so both icons are compared as files on
                    // disk, relative to their library files.
                    if (this.LoadedFromFileInfo == null || this.LoadedFromFileInfo.FailedToLoad
                        || otherDrillHandle.LoadedFromFileInfo == null || otherDrillHandle.LoadedFromFileInfo.FailedToLoad)
                    {
                        return false;
                    }

                    //that is loaded from cache
                    var thatLoaded = System.IO.Path.Combine(Path.GetDirectoryName(otherDrillHandle.LoadedFromFileInfo.Filename), otherDrillHandle.ReferenceIconFilename);

                    //this is loaded from cache
                    var thisLoaded = System.IO.Path.Combine(Path.GetDirectoryName(this.LoadedFromFileInfo.Filename), this.ReferenceIconFilename);
                    return new LibraryFileLoadedFromDisk(thisLoaded, false).Matches(thatLoaded);
                }
            }
        }

        [XmlIgnore] private string _tags;

        /// <summary>
        /// Specifies whether the <see cref="TagsSpecified"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="TagsSpecified"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool TagsSpecified => !string.IsNullOrWhiteSpace(this._tags);

        /// <summary>
        /// Comma separated tags of the drill handle.
        /// </summary>
        [OnlyDefineInLevel(new[] { 0 })]
        [IncludeInGenericSignature(6, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [Requirements(false, null, true, true)]
        public string Tags
        {
            get => this._tags;
            set
            {
                this._tags = value;
                this.RaisePropertyChanged("Tags");
            }
        }

        /// <summary>
        /// The split does not trim, so "a, b" yields "a" and " b".
        /// </summary>
        [XmlIgnore] public IEnumerable<string> TagList => _tags?.Split(',') ?? Enumerable.Empty<string>();

        [XmlIgnore] private string _Supplier;

        /// <summary>
        /// Specifies whether the <see cref="SupplierSpecified"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="SupplierSpecified"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool SupplierSpecified => !string.IsNullOrWhiteSpace(this._Supplier);

        /// <summary>
        /// Supplier of the drill handle.
        /// </summary>
        [OnlyDefineInLevel(new[] { 0 })]
        [IncludeInGenericSignature(4, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [Requirements(true, null, true, false)]
        public override string Supplier
        {
            get => this._Supplier;
            set
            {
                this._Supplier = value;
                this.RaisePropertyChanged("Supplier");
            }
        }

        [XmlIgnore] private string _SupplierLink;

        /// <summary>
        /// Specifies whether the <see cref="SupplierLink"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="SupplierLink"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool SupplierLinkSpecified => !string.IsNullOrWhiteSpace(this._SupplierLink);

        /// <summary>
        /// Link to the supplier of the drill handle.
        /// </summary>
        [OnlyDefineInLevel(new[] { 0 })]
        [IncludeInGenericSignature(4, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [Requirements(true, null, true, false)]
        public override string SupplierLink
        {
            get => this._SupplierLink;
            set
            {
                this._SupplierLink = value;
                this.RaisePropertyChanged("SupplierLink");
            }
        }

        private string _supplierIconFilename;

        /// <summary>
        /// Specifies whether the <see cref="SupplierIconFilename"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="SupplierIconFilename"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool SupplierIconFilenameSpecified => !string.IsNullOrWhiteSpace(_supplierIconFilename);

        /// <summary>
        /// Relative file name of the icon that is shown in the supplier window.
        /// </summary>
        /// <value>The name of the supplier icon file.</value>
        [OnlyDefineInLevel(new[] { 0 })]
        [IncludeInGenericSignature(6, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [IncludeInGenericFileSignatures]
        [FileRequirements(true, null, true, "CheckSupplierIcon", true)]
        [NotEncryptedByDefault]
        public override string SupplierIconFilename
        {
            get => this._supplierIconFilename;
            set
            {
                this._supplierIconFilename = value;
                this.RaisePropertyChanged("SupplierIconSource");
                this.RaisePropertyChanged("SupplierIconFilename");
            }
        }

        [XmlIgnore] protected override BitmapSource SupplierIconSourceFromCache
        {
            get
            {
                if (!this.SupplierIconFilenameSpecified) return null;

                var fileNameWithPath = Alphaleonis.Win32.Filesystem.Path.Combine(Path.GetDirectoryName(this.LoadedFromFileInfo.Filename),
                    this.SupplierIconFilename);

                if (this.IconCache == null)
                {
                    this.IconCache =
                        new Dictionary<string, FileContentInSubdirectoriesCachePreviewFileEntry>();
                }

                lock (this.IconCache)
                {
                    if (this.IconCache.TryGetValue(fileNameWithPath, out FileContentInSubdirectoriesCachePreviewFileEntry val))
                    {
                        return val.FileContentAsBitmapSource;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Source of the icon that is shown in the supplier window.
        /// </summary>
        /// <value>The supplier icon source.</value>
        [XmlIgnore] public override BitmapSource SupplierIconSource
        {
            get
            {
                if (!this.SupplierIconFilenameSpecified) return null;

                var src = this.SupplierIconSourceFromCache;
                if (src != null)
                    return src;

                var fileNameWithPath = Alphaleonis.Win32.Filesystem.Path.Combine(Path.GetDirectoryName(this.LoadedFromFileInfo.Filename),
                    this.SupplierIconFilename);
                if (!File.Exists(fileNameWithPath))
                {
                    return null;
                }

                var cache = new FileContentInSubdirectoriesCachePreviewFileEntry(fileNameWithPath, true, null, Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);
                if (cache != null)
                {
                    if (Config.ApplicationSettings.ImplantLibraryCacheLoadedPictures)
                    {
                        lock (this.IconCache)
                        {
                            this.IconCache[fileNameWithPath] = cache;
                        }
                    }

                    return cache.FileContentAsBitmapSource;
                }
                else
                {
                    return this.SupplierIconSource;
                }
            }
        }

        [XmlIgnore] private string _LegalInformation;

        /// <summary>
        /// Specifies whether the <see cref="LegalInformationSpecified"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="LegalInformationSpecified"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool LegalInformationSpecified => !string.IsNullOrWhiteSpace(this._LegalInformation);

        /// <summary>
        /// Legal information of the drill handle.
        /// </summary>
        [OnlyDefineInLevel(new[] { 0 })]
        [IncludeInGenericSignature(4, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [Requirements(false, null, true, false)]
        public override string LegalInformation
        {
            get => this._LegalInformation;
            set
            {
                this._LegalInformation = value;
                this.RaisePropertyChanged("LegalInformation");
            }
        }

        [XmlIgnore] private string _WarrantyInformation;

        /// <summary>
        /// Specifies whether the <see cref="WarrantyInformationSpecified"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="WarrantyInformationSpecified"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool WarrantyInformationSpecified => !string.IsNullOrWhiteSpace(this._WarrantyInformation);

        /// <summary>
        /// Warranty information of the drill handle.
        /// </summary>
        [OnlyDefineInLevel(new[] { 0 })]
        [IncludeInGenericSignature(4, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        [Requirements(true, null, true, false)]
        public override string WarrantyInformation
        {
            get => this._WarrantyInformation;
            set
            {
                this._WarrantyInformation = value;
                this.RaisePropertyChanged("WarrantyInformation");
            }
        }

        /// <summary>
        /// Used dummy rotational axis
        /// </summary>
        /// <value>The occlusal axis.</value>
        [XmlIgnore] public override Vec3? AxisOcclusal
        {
            // The axes and reference point are fixed and their setters discard assigned values.
            // The dummy mesh is therefore always built in the Y/Z frame.
            get => Vec3.AxisZ;
            set
            {
            }
        }

        /// <summary>
        /// Used dummy rotational axis
        /// </summary>
        /// <value>The asymmetric axis.</value>
        [XmlIgnore]
        public override Vec3? AxisAsymmetric
        {
            get => Vec3.AxisY;
            set
            {
            }
        }

        /// <summary>
        /// Used dummy reference point
        /// </summary>
        /// <value>The reference point.</value>
        [XmlIgnore]
        public override Vec3? ReferencePoint
        {
            get => Vec3.Zero;
            set
            {
            }
        }

        /// <summary>
        /// No rotation marker is used
        /// </summary>
        /// <value>Always <c>null</c>.</value>
        [XmlIgnore]
        public override Vec3? AxisRotationMarker
        {
            get => null;
            set
            {
            }
        }

        /// <summary>
        /// Implementation of getting the currently loaded drill handle from a tooth.
        /// </summary>
        /// <param name="t">Tooth to check for the currently loaded drill handle.</param>
        /// <returns>Currently loaded drill handle or <c>null</c>.</returns>
        public override LibraryDataForDentalScene<DrillHandle> GetAlreadyLoadedConfig(Tooth t)
        {
            return t.SurgicalGuideConfiguration.DrillHandle;
        }

        /// <summary>
        /// Base loading happens first, then the configuration reference is set, then the part is
        /// positioned. PositionComponent needs Tooth, which base.LoadToTooth provides.
        /// </summary>
        public override DrillHandle LoadToTooth(Tooth t, ToothPartTypeCollection onlyLoadThese = null, Scene scene = null)
        {
            var loadedComponent = base.LoadToTooth(t, onlyLoadThese, scene);
            t.SurgicalGuideConfiguration.DrillHandle = loadedComponent;

            loadedComponent.PositionComponent();

            return loadedComponent;
        }

        /// <summary>
        /// Used when checking compatible sleeves to ensure there are no infinite loops.
        /// </summary>
        /// <param name="t"></param>
        /// <param name="onlyLoadThese"></param>
        /// <returns></returns>
        public DrillHandle LoadToToothWithoutSurgicalGuideConfiguration(Tooth t, ToothPartTypeCollection onlyLoadThese = null)
        {
            // This neither registers the handle in SurgicalGuideConfiguration nor passes a scene.
            var loadedComponent = base.LoadToTooth(t, onlyLoadThese);//no special configuration property here

            loadedComponent.PositionComponent();

            return loadedComponent;
        }

#pragma warning disable 0109
        public override void RemoveFromTooth()
#pragma warning restore 0109
        {
            // The configuration reference is cleared while Tooth is still available, before base
            // removal.
            if (this.Tooth == null)
                return;

            this.Tooth.SurgicalGuideConfiguration.DrillHandle = null;

            base.RemoveFromTooth();
        }

        public Matrix4 GetMeshTransformationToCompatibleSleeve(Sleeve sleeve, Matrix4? sleeveTransForEditor = null)
        {
            var vor = Matrix4.Identity;
            // The depth offset is a translation along Z, combined with the alignment below. For
            // example, DepthOffset 2 gives a translation of (0, 0, 2).
            if (this.DepthOffset != null)
            {
                vor *= Matrix4.Translation(Vec3.AxisZ * (double)this.DepthOffset.Value);
            }

            var valignBack = Matrix4.Identity;
            // The sleeve's ImplantMatrixLibrary matrix is read here, not the handle's. When the
            // sleeve has no part on its tooth, valignBack stays the identity and the axes fall
            // back to world Z and Y.
            var spx = sleeve.Tooth?[ToothPartType.Sleeve];
            if (spx != null)
            {
                //there is no such thing as a “baked matrix” as in prosthetics, so “implant matrix library” is used here instead.
                //The drill handle will not be rotated relative to the sleeve to which it was automatically positioned after the
                //sleeve has been manually rotated using the rotation toolbar
                valignBack = spx.GetMeshData_Matrix4("ImplantMatrixLibrary").GetValueOrDefault(Matrix4.Identity);
            }

            // An editor matrix replaces valignBack entirely, including the sleeve's MatrixToWorld.
            // Without one, the sleeve's world matrix is appended to its library matrix.
            if (sleeveTransForEditor != null)
            {
                valignBack = sleeveTransForEditor.Value;
            }
            else if (spx != null)
                valignBack *= spx.MatrixToWorld;


            //calculate axes
            var occ = spx?.AxisOcclusal.isNaN_Or_Infinity != false
                      || spx.AxisOcclusal.isZeroVector != false
                ? (spx != null
                    ? spx.MatrixToWorld
                        .MultDirMatrix(Vec3.AxisZ)
                    : valignBack.MultDirMatrix(Vec3.AxisZ)) 
                : spx.MatrixToWorld.MultDirMatrix(spx.AxisOcclusal);
            // Each axis falls back when the sleeve part is missing or its stored axis is NaN,
            // infinite or zero. The occlusal axis then becomes the world-mapped Z axis. The mesial
            // axis is first asked of the sleeve, and if the sleeve gives none, the world-mapped Y
            // axis is orthogonalized to occ and used.
            var mes = spx?.AxisMesial.isNaN_Or_Infinity != false
                      || spx.AxisMesial.isZeroVector != false
                ? (spx != null
                    ? sleeve.GetOrCalculateMesialAxis(
                            spx, 0, null, occ)
                        .GetValueOrDefault(spx.MatrixToWorld
                            .MultDirMatrix(Vec3.AxisY)
                            .GetOrthogonalized(occ))
                    : valignBack.MultDirMatrix(Vec3.AxisY))
                : spx.MatrixToWorld.MultDirMatrix(spx.AxisMesial);
            // occ is normalized before mes is orthogonalized against it. Otherwise mes would keep
            // a component along occ, and the determinant check below could fail.
            occ.Normalize();
            //orthogonalize mes in occ
            mes = mes.GetOrthogonalized(occ);
            mes.Normalize();


            // A sleeve without a tooth is treated as quadrant 1 when the buccal direction is
            // derived.
            var buccal = ToothDirHelper.CalculateAxisBuccal(mes, occ, sleeve.Tooth?.Quadrant ?? 1, out var labial);
            // Flipping only buccal would mirror the frame. Clearing labial also switches the first
            // axis below from mes to -mes, so two signs change together and the determinant stays
            // +1.
            if (labial && sleeve.SleeveWindowsSpecified)
            {
                buccal = -buccal;
                labial = false;
            }

            // Only the translation of valignBack is used here, as the image of the origin. The
            // orientation comes entirely from the mesial, buccal and occlusal axes computed above.
            var valignAndTranslate = Matrix4.TransformationToCoordinateSystem(labial ? mes : -mes, buccal, occ,
                valignBack * Vec3.Zero);

            // The alignment must be a proper rotation: its 3x3 determinant has to lie within
            // 0.0001 of 1. A mirrored frame (determinant -1) fails this check and throws
            // PlacementErrorException, as does a degenerate frame that yields NaN, for example a
            // mesial axis parallel to the occlusal axis.
            var det = valignAndTranslate.Det3;
            if (double.IsNaN(det) || double.IsInfinity(det) || Math.Abs(det - 1.0d) > 0.0001)
                throw new PlacementErrorException((ILibraryDataForDentalScene)this);

            vor *= valignAndTranslate;

            return vor;
        }

        /// <summary>
        /// Calculcates a hash that uniquely identifies the dummy object that is to be achieved
        /// </summary>
        /// <returns></returns>
        public string GetDummyObjectCreationHash()
        {
            // All three values must be non-null, or Nullable.Value throws
            // InvalidOperationException. The 4-byte floats are hashed in the order depth, inner,
            // outer, 12 bytes in total. The result is the 16-byte digest in the form "XX-XX-...",
            // 47 characters long. Equal numbers with different bit patterns, such as 0.0 and -0.0,
            // give different keys.
            using (var md5 = MD5.Create())
            {
                var tmp = BitConverter.GetBytes(this.DepthOffset.Value);
                md5.TransformBlock(tmp, 0, tmp.Length, tmp, 0);
                tmp = BitConverter.GetBytes(this.OfficialInnerDiameter.Value);
                md5.TransformBlock(tmp, 0, tmp.Length, tmp, 0);
                var finalBlock = BitConverter.GetBytes(this.OfficialOuterDiameter.Value);
                md5.TransformFinalBlock(finalBlock, 0, finalBlock.Length);
                return BitConverter.ToString(md5.Hash);
            }
        }

        /// <summary>
        /// Creates a dummy tooth part in the viewer.
        /// The drill handle is a hollow cylinder built from the official outer
        ///  and inner diameters. In case of a depth offset, a wider cylinder
        ///  of the offset height, partly cut by a box, is added below it.
        /// </summary>
        /// <param name="viewer">Viewer to use.</param>
        /// <param name="tpt">The tooth part for which to create the dummy object.</param>
        /// <returns>The created viewer object or <c>null</c> if the creation failed.</returns>
        public override ViewerObject CreateDummyObject(Viewer viewer, ToothPartType tpt)
        {
            // Only the SurgicalDrillHandle part type gets a dummy mesh; every other type returns
            // null.
            if (tpt != ToothPartType.SurgicalDrillHandle)
                return null;

            // DepthOffset only has to be present and may be zero or negative, while both diameters
            // must be positive. These checks also cover the non-null precondition of
            // GetDummyObjectCreationHash.
            if (DepthOffset == null || OfficialOuterDiameter == null || OfficialOuterDiameter.Value <= 0f || OfficialInnerDiameter == null || OfficialInnerDiameter.Value <= 0f)
            {
                // parameterneeded
                return null;
            }

            // A cache hit copies the cached mesh into a new object for the given viewer. The key
            // depends only on the depth offset and the two official diameters.
            if (Config.ApplicationSettings.SurgicalGuideCacheDummyObjects &&
                _dummyCaches.TryGetValue(GetDummyObjectCreationHash(), out ViewerObject cache))
            {
                var vo = new ViewerObject(viewer);
                vo.CopyMeshFrom(cache);
                return vo;
            }

            // The axis getters always return fixed values, so the fallbacks never apply here. This
            // gives k = Y, o = -(Y x Z) = -X and z = Z.
            var k = AxisAsymmetric ?? Vec3.AxisY;
            var o = -(AxisAsymmetric ?? Vec3.AxisY).Cross(AxisOcclusal ?? Vec3.AxisZ);
            var z = AxisOcclusal ?? Vec3.AxisZ;
            // c sits on the outer wall on the k side, halfway down the offset. For example, outer
            // diameter 5 and depth offset 2 give c = (0, 2.5, -1).
            var c = k * OfficialOuterDiameter.Value * 0.5d - z * DepthOffset.Value * 0.5d;
            // The outer cylinder is 3 high, with its radius set to half the official outer
            // diameter. It is placed at -(DepthOffset + 1.4) along z, so depth offset 2 gives
            // -3.4.
            var outer = MeshFactoryDotNet.CreateCylinder(viewer, z * (-DepthOffset.Value - 1.4f), z,
                OfficialOuterDiameter.Value * 0.5f, 3f, 29, 5);
            // The bore has length (DepthOffset + 3) * 2, for example 10 for offset 2. This is
            // always longer than the outer cylinder (3) and the addendum (DepthOffset) together.
            var inner = MeshFactoryDotNet.CreateCylinder(viewer, outer.GetCenter(), z, OfficialInnerDiameter.Value * 0.5f,
                (DepthOffset.Value + 3f) * 2f, 28, 5);
            // attach mesh to the upper end of the cylinder and not along the symmetric center
            if (DepthOffset.Value > 0)
            {
                // The addendum is built only for a positive offset; zero or negative offsets skip
                // it. Its radius is 0.3 wider than the outer cylinder and its height equals the
                // offset, centred at -DepthOffset/2 along z.
                var outeraddendum = MeshFactoryDotNet.CreateCylinder(viewer, z * -DepthOffset.Value * 0.5d, z,
                    OfficialOuterDiameter.Value * 0.5f + .3f, DepthOffset.Value, 30, 3);
                var clearer = MeshFactoryDotNet.CreateBox(viewer,
                    new OBox3(c, k * 2d, o, z * DepthOffset.Value * 0.49f));
                // The box is applied to the addendum before the addendum is merged into the outer
                // cylinder. Both helper meshes are then taken out of the viewer.
                MeshFactoryDotNet.BooleanOperationOnMesh(BooleanOperationType.BOT_ENLARGE, outeraddendum, clearer);
                MeshFactoryDotNet.BooleanOperationOnMesh(BooleanOperationType.BOT_ENLARGE, outer, outeraddendum);
                outeraddendum.IsAddedToViewer = clearer.IsAddedToViewer = false;
            }

            // The bore is subtracted after the merge, so it also runs through the addendum.
            MeshFactoryDotNet.BooleanOperationOnMesh(BooleanOperationType.BOT_MINUS, outer, inner);
            inner.IsAddedToViewer = false;

            // This is the same marker that LoadPart puts on loaded parts, so dummy and loaded
            // handle parts carry the same tag.
            outer.SetMeshData_Int("DrillHandlePart", 1);

            // The cache keeps its own copy, so later changes to the returned mesh do not alter the
            // cached one. The setting is read again here, so a change between the lookup and this
            // point affects only storing.
            if (Config.ApplicationSettings.SurgicalGuideCacheDummyObjects)
            {
                var t = new ViewerObject(viewer);
                t.CopyMeshFrom(outer);
                _dummyCaches[GetDummyObjectCreationHash()] = t;
            }
            return outer;
        }

        protected override ToothPart LoadPart(Scene s, ToothPartType tp)
        {
            var loadPart = base.LoadPart(s, tp);

            if (loadPart != null)
            {
                loadPart.SetMeshData_Int("DrillHandlePart", 1);
            }

            return loadPart;
        }

        public override List<ToothPart> LoadParts(Scene s, ToothPartTypeCollection onlyLoadThese = null)
        {
            var parts = base.LoadParts(s, onlyLoadThese);
            this.LoadReferenceIcon();
            return parts;
        }

        /// <summary>
        /// Used when loading from file or after construction... for later displaying
        /// </summary>
        /// <returns></returns>
        private Image LoadReferenceIcon()
        {
            // This throws for an entry that was never loaded or failed to load, because icon paths
            // are resolved relative to its library file.
            if (this.LoadedFromFileInfo == null || this.LoadedFromFileInfo.FailedToLoad)
                throw new ArgumentException("Tried to load image from an unloaded library.");

            // Both fields are reset first, so a thrown exception leaves no stale icon from an
            // earlier load.
            this._referenceIconFile = null;
            this._referenceIcon = null;

            if (this.ReferenceIconFilenameSpecified)
            {
                var fnam = Path.Combine(Path.GetDirectoryName(this.LoadedFromFileInfo.Filename), this.ReferenceIconFilename);

                var imgf = new FileInfo(fnam);
                if (!imgf.Exists)
                {
                    throw new FileLoadException(
                        "File \"" + imgf.FullName + "\" does not exist");
                }

                var imgFile = new LibraryFileLoadedFromDisk(imgf.FullName, true);
                if (imgFile.FailedToLoad)
                {
                    throw new FileLoadException("File \"" + imgf.FullName + "\" failed to load");
                }

                var signed = false;
                if (this.FileSignaturesSpecified)
                {
                    // The signature is matched by bare file name, not by path. SingleOrDefault
                    // throws if more than one signature has that name.
                    var signatureForThisFile = this.FileSignatures.SingleOrDefault(fs => fs.Filename == System.IO.Path.GetFileName(imgf.FullName));
                    signed = signatureForThisFile != null && signatureForThisFile.Matches(imgFile);
                }

                // The recalled-signature check runs even when the icon is signed. An unsigned icon
                // only causes a warning and is still used.
                if (this.HasRecalledSignature)
                {
                    this.ShowBlacklistedLibraryErrorAndThrow();
                }

                if (!signed)
                {
                    this.ShowUnsignedWarning();
                }

                this._referenceIconFile = imgFile;
            }

            // The image itself is decoded lazily by ReferenceIcon.
            return this.ReferenceIcon;
        }

        /// <summary>
        /// Implementation for the constructor with no parameters required
        /// for XML serialization by interface ISerializableGenericLibraryEntry.
        /// </summary>
        public DrillHandle()
        {

        }

        /// <summary>
        /// Implementation of the constructor
        /// with one parameter required
        /// for the creation of new library entries by interface ILibraryEntry.
        /// </summary>
        /// <param name="source">ELibrary file loaded from disk that contains this entry</param>
        /// <param name="configSourceUsedToGenerateThisInstance">i.e. Used to store the info whether the <see cref="PartInfoPublicKey"/> has already been checked for this instance</param>
        public DrillHandle(LibraryFileLoadedFromDisk source, IConfigWithPartInfo configSourceUsedToGenerateThisInstance)
        {
            this.LoadedFromFileInfo = source?.CloneDeep() as LibraryFileLoadedFromDisk;
            this.GenericLibraryEntrySource = configSourceUsedToGenerateThisInstance;
        }

        #region Library entry

        /// <summary>
        /// Indicates whether the <see cref="_PartInfoPublicKey"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="_PartInfoPublicKey"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public bool PartInfoPublicKeySpecified => this._PartInfoPublicKey != null;

        [XmlIgnore] private LibraryPartInfoNS.PartInfoKeyValue _PartInfoPublicKey;

        /// <summary>
        /// Part info key information that is encoded in this file (if there is any).
        /// </summary>
        /// <value>The part info key info entry.</value>
        [XmlElement("PartInfoKeyInfo")]
        [IncludeInGenericSignature(0x03, IncludeInGenericSignatureAttribute.ConditionFlags.HasNonDefaultValue)]
        public EvreNor.LibraryPartInfoNS.PartInfoKeyValue PartInfoPublicKey
        {
            get => this._PartInfoPublicKey;
            set
            {
                if (this._PartInfoPublicKey == value) return;
                this._PartInfoPublicKey = value;
                this.RaisePropertyChanged("PartInfoPublicKey");
            }
        }

        /// <summary>
        /// Indicates whether the <see cref="PartInfoKeyInfo"/> has a value.
        /// </summary>
        /// <value><c>true</c> if <see cref="PartInfoKeyInfo"/> has a value; <c>false</c> otherwise.</value>
        [XmlIgnore] public override bool PartInfoKeyInfoSpecified => this._PartInfoPublicKey != null;

        /// <summary>
        /// Part info key information that is encoded in this file (if there is any).
        /// </summary>
        /// <value>The part info key info entry.</value>
        [XmlIgnore]
        public override IPartInfoKeyValue PartInfoKeyInfo
        {
            get => this.PartInfoPublicKey;
            set => this.PartInfoPublicKey = value as EvreNor.LibraryPartInfoNS.PartInfoKeyValue;
        }

        /// <summary>
        /// Returns a list of generic library entry types this component is compatible to.
        /// </summary>
        /// <value></value>
        /// <returns>List of types of generic library entry this library entry type is compatible with.</returns>
        [XmlIgnore]
        public override List<Type> GenericLibraryEntryTypes => Kit.SupportedGenericLibraryEntryTypes;

        /// <summary>
        /// Type of this library entry.
        /// </summary>
        /// <value>The type of the library.</value>
        [XmlIgnore] public override object ImplantLibraryType => EvreNor.ImplantLibraryType.SurgicalKit;

        /// <summary>
        /// Library type of this class expressed as string in XmlSerializer.
        /// </summary>
        /// <value></value>
        [XmlIgnore]
        public override string ImplantLibraryTypeString => Enum.GetName(typeof(ImplantLibraryType), this.ImplantLibraryType);

        /// <summary>
        /// Gets an instance of this entry that is installed at the moment.
        /// </summary>
        /// <param name="checkSignature">If set to <c>true</c> the signature of the found instance is checked and the entry will be regarded as installed only if the signature is valid.</param>
        /// <param name="missingCompatibilities">Outputs the list of library types for which a compatible entry was not found as a configuration was searched. An empty list will always be returned if this function is successful in finding an equal entry.</param>
        /// <returns>Instance of this library entry that is installed at the moment or <c>null</c> if no such instance could be found.</returns>
        public override ILibraryEntryWithSignature FindInstalled(bool checkSignature, out List<Type> missingCompatibilities)
        {
            // Only kits with the same KitKeyword are searched. A handle counts as installed when
            // its configuration equals this one, including the part info key, and its signature is
            // checked only when requested.
            LibraryDataForDentalScene<DrillHandle> installedEntry = Config
                .KitLibrary
                .Entries.Where(k => k != null && k.KitKeyword == this.KitKeyword)
                .SelectMany(k => k.Handles)
                .FirstOrDefault(h => h.ConfigurationEquals(this, checkSignature /*checkSignature*/, true /*comparePartInfoKey*/));

            // The list is assigned before any return, so callers always get a non-null list. It is
            // filled only when a compatibility exception is caught.
            missingCompatibilities = new List<Type>();
            try
            {
                if (installedEntry != null)
                {
                    // When the found entry's cache is not valid, the instance supplied by the
                    // cache check is returned instead.
                    if (!installedEntry.CheckCacheIsValid(out var ilib, false))
                        return ilib;
                }
                else if (!this.WasReloadedFromFile && Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart)
                {
                    // Reloading from file happens only when fast-start caching skips change
                    // detection. WasReloadedFromFile stops the same entry from being reloaded
                    // again.
                    if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles
                        || Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders)
                    {
                        installedEntry = this.ReLoadFromFile();
                        if (installedEntry != null)
                            installedEntry.WasReloadedFromFile = true;
                    }
                }

                return installedEntry;
            }
            catch (CacheInvalidException)
            {
            }
            catch (BlacklistedLibraryException)
            {
            }
            catch (MissingLibraryTypeCompatibilityException e)
            {
                missingCompatibilities = new List<Type>(e.MissingCompatibleLibraryTypes);
            }

            // Invalid caches, blacklisted libraries and missing compatibilities all end as "not
            // installed".
            return null;
        }

        /// <summary>
        /// Reloads this library entry from its library file.
        /// </summary>
        /// <returns></returns>
        public override LibraryDataForDentalScene<DrillHandle> ReLoadFromFile()
        {
            return Config.KitLibrary.ReLoadFromFile(this) as DrillHandle;
        }

        /// <summary>
        /// Checks if all cache files (that this library instance might or might not use to register with the cache manager required in the constructor before this function is called) in all parent directories are up to date and reloads them if neccesary.
        /// </summary>
        public override void CheckCachesAndReloadIfNecesarry()
        {
            Config.KitLibrary.CheckCachesAndReloadIfNecesarry(System.IO.Path.GetDirectoryName(this.LoadedFromFileInfo.Filename), true);
        }

        /// <summary>
        /// Prefix of the cache file holding all libray instances of this type.
        /// </summary>
        /// <returns></returns>
        public override string CacheFilePrefix => "kitLibraryCache";
        #endregion

        #region IValidatable

        public ValidateResult Validate(object scene, ref HashSet<string> alreadyValidatedFiles, ref HashSet<string> alreadyValidatedKeywords)
        {
            // The result combines the reflection-based data checks with the regulatory clearance
            // check.
            return ImplantDataQualityAnalysis.ValidateByReflection(this, scene as Viewer, System.IO.Path.GetDirectoryName(this.LoadedFromFileInfo.Filename), ref alreadyValidatedFiles, ref alreadyValidatedKeywords) +
                ImplantDataQualityAnalysis.CheckRegulatoryClearance(this, true, false);
        }

        /// <summary>
        /// Creates an object clone of type <see cref="LibraryEntryWithSignature"/> that has the same public properties set as this one.
        /// </summary>
        /// <returns>The clone.</returns>
        public override object CloneDeep(DentalConfig.TypeExtensions.ReflectionCache rcache = null)
        {
            var clon = base.CloneDeep(rcache) as DrillHandle;

            // The decoded image is not carried into the clone, which rebuilds it lazily from the
            // copied file data.
            clon._referenceIcon = null;
            clon._referenceIconFile = this._referenceIconFile?.CloneDeep(rcache) as LibraryFileLoadedFromDisk;

            return clon;
        }
        #endregion

        /// <summary>
        /// Called if the data of the connection has changed and the current configuration might not fit anymore as expected
        /// </summary>
        public void UpdateComponent(ISurgicalKitComponent backingComponent, Tooth backupTooth)
        {
            // A handle already on a tooth is only repositioned. Otherwise it is loaded onto
            // backupTooth, replacing the backing handle, but only when it is signed or UseAnyWay
            // is set.
            if (this.Tooth != null)
            {
                this.PositionComponent();
            }
            else
            {
                // does not matter, if it is different in setting.
                if (this.IsSigned || this.UseAnyWay)
                {
                    (backingComponent as DrillHandle)?.RemoveFromTooth();
                    this.LoadToTooth(backupTooth);
                }
            }
        }

        public void PositionComponent()
        {
            if (this.Tooth == null)
                return;

            // For each part, the current transform is baked, the stored library matrix is undone,
            // the sleeve alignment is applied and the result is baked again. On the first call the
            // library matrix is recorded as the identity.
            foreach (var type in LibraryDataForDentalScene<DrillHandle>.ToothPartTypes)
            {
                var part = this.Tooth[type];
                if (part != null)
                {
                    part.ApplyTransformationToMesh();

                    // remove old
                    var xx = part.GetMeshData_Matrix4("ImplantMatrixLibrary");
                    if (xx != null)
                    {
                        // Setting the inverse of the stored library matrix removes the placement
                        // that an earlier call left in the mesh.
                        part.MatrixToWorld = xx.Value.Inverse();
                    }
                    else
                    {
                        part.SetMeshData_Matrix4("ImplantMatrixLibrary", Matrix4.Identity);
                    }

                    // Without a sleeve in the tooth's surgical guide configuration, the part keeps
                    // only the reset transform.
                    if (part?.Tooth?.SurgicalGuideConfiguration?.Sleeve != null)
                    {
                        part.MatrixToWorld *=
                            this.GetMeshTransformationToCompatibleSleeve(part.Tooth.SurgicalGuideConfiguration.Sleeve);
                    }

                    part.ApplyTransformationToMesh();
                }
            }
        }
    }
}
