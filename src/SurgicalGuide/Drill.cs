using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;
using DentalConfig.Utils;
using welnodor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using FileContentInSubdirectoriesCachePreviewFileEntry = DentalConfig.Utils.FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry;
using CacheInvalidException = DentalConfig.Utils.FileUtils.CacheInvalidException;

namespace EvreNor.SurgicalGuide
{
	/// <summary>
	/// A drill belongs to a kit
	/// </summary>
	[Serializable, GenerateXmlSerializerIncludeAttribute]
	public class Drill : LibraryDataForDentalScene<Drill>, ICloneableDeep, IValidatable, ISurgicalKitComponent
	{
		[XmlIgnore]
		private string
			_KitName;

		/// <summary>
		/// Kit name, may be null it KitKeyword is not null
		/// </summary>
		[IncludeInGenericSignature]
		[Requirements(MandatoryOnlyIfFileIsSigned = true)]
		[DisplayInformation(0)]
		public string KitName
		{
			get => _KitName;
			set
			{
				_KitName = value;
				RaisePropertyChanged(nameof(KitName));
			}
		}

		/// <summary>
		/// XmlSerializer writes a property only when its matching Specified flag is true, so empty
		/// or whitespace-only names are left out of the file. The float sizes below test only for
		/// null, so 0 is still written.
		/// </summary>
		[XmlIgnore]
		public bool KitNameSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_KitName); }
		}

		[XmlIgnore]
		private string
			_DrillDiameterName;

		/// <summary>
		/// Name
		/// </summary>
		[IncludeInGenericSignature]
		[Requirements(MandatoryOnlyIfFileIsSigned = true)]
		[DisplayInformation(1)]
		public string DrillDiameterName
		{
			get => _DrillDiameterName;
			set
			{
				_DrillDiameterName = value;
				RaisePropertyChanged(nameof(DrillDiameterName));
			}
		}

		[XmlIgnore]
		public bool DrillDiameterNameSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_DrillDiameterName); }
		}

		[XmlIgnore]
		private string
			_DrillLengthName;

		/// <summary>
		/// Name
		/// </summary>
		[IncludeInGenericSignature]
		[Requirements(MandatoryOnlyIfFileIsSigned = true)]
		[DisplayInformation(2)]
		public string DrillLengthName
		{
			get => _DrillLengthName;
			set
			{
				_DrillLengthName = value;
				RaisePropertyChanged(nameof(DrillLengthName));
			}
		}

		[XmlIgnore]
		public bool DrillLengthNameSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_DrillLengthName); }
		}


		[XmlIgnore]
		private string
			_KitKeyword;

		/// <summary>
		/// Keyword for kit, may be null it KitName is not null
		/// </summary>
		[IncludeInGenericSignature]
		[Requirements(MandatoryOnlyIfFileIsSigned = true)]
		[Keyword(0, MandatoryOnlyIfFileIsSigned = true)]
		public string KitKeyword
		{
			get => _KitKeyword;
			set
			{
				_KitKeyword = value;
				RaisePropertyChanged(nameof(KitKeyword));
			}
		}

		[XmlIgnore]
		public bool KitKeywordSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_KitKeyword); }
		}


		[XmlIgnore]
		private string
			_DrillDiameterKeyword;

		/// <summary>
		/// Keyword for drill diameter
		/// </summary>
		[IncludeInGenericSignature]
		[Requirements(MandatoryOnlyIfFileIsSigned = true)]
		[Keyword(1, MandatoryOnlyIfFileIsSigned = true)]
		public string DrillDiameterKeyword
		{
			get => _DrillDiameterKeyword;
			set
			{
				_DrillDiameterKeyword = value;
				RaisePropertyChanged(nameof(DrillDiameterKeyword));
			}
		}

		[XmlIgnore]
		public bool DrillDiameterKeywordSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_DrillDiameterKeyword); }
		}


		[XmlIgnore]
		private string
			_DrillLengthKeyword;

		/// <summary>
		/// Keyword for drill length
		/// </summary>
		[IncludeInGenericSignature]
		[Requirements(MandatoryOnlyIfFileIsSigned = true)]
		[Keyword(2, MandatoryOnlyIfFileIsSigned = true)]
		public string DrillLengthKeyword
		{
			get => _DrillLengthKeyword;
			set
			{
				_DrillLengthKeyword = value;
				RaisePropertyChanged(nameof(DrillLengthKeyword));
			}
		}

		[XmlIgnore]
		public bool DrillLengthKeywordSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_DrillLengthKeyword); }
		}


		[XmlIgnore]
		private string
			_DrillDepthIndicatorKeyword;

		/// <summary>
		/// Keyword for the depth indicator
		/// </summary>
		/// <remarks> As drill indicator keyword is not use at all so far, I don't include it into the hash signature.</remarks>
		[Obsolete]
		public string DrillDepthIndicatorKeyword
		{
			get => _DrillDepthIndicatorKeyword;
			set
			{
				_DrillDepthIndicatorKeyword = value;
				RaisePropertyChanged(nameof(DrillDepthIndicatorKeyword));
			}
		}

		[XmlIgnore]
		public bool DrillDepthIndicatorKeywordSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_DrillDepthIndicatorKeyword); }
		}


		[XmlIgnore]
		private float?
			_DrillLength;

		/// <summary>
		/// Length or depth of the drill
		/// </summary>
		[IncludeInGenericSignature]
		[Requirements(MandatoryOnlyIfFileIsSigned = true)]
		public float? DrillLength
		{
			get => _DrillLength;
			set
			{
				_DrillLength = value;
				RaisePropertyChanged(nameof(DrillLength));
			}
		}

		[XmlIgnore]
		public bool DrillLengthSpecified
		{
			get { return _DrillLength != null; }
		}

		[XmlIgnore]
		private float?
			_DrillDiameter;

		/// <summary>
		/// Diameter of the drill
		/// </summary>
		[IncludeInGenericSignature]
		[Requirements(MandatoryOnlyIfFileIsSigned = true)]
		public float? DrillDiameter
		{
			get => _DrillDiameter;
			set
			{
				_DrillDiameter = value;
				RaisePropertyChanged(nameof(DrillDiameter));
			}
		}

		[XmlIgnore]
		public bool DrillDiameterSpecified
		{
			get { return _DrillDiameter != null; }
		}

		[XmlIgnore]
		public Color? _ReferenceColor = null;

		/// <summary>
		/// Optional reference color. Currently used by combi-drills and for differing between rotating drills with different reference colors but otherwise the same design and dimension.
		/// </summary>
		[XmlIgnore]
		[IncludeInGenericSignature]
		public Color? ReferenceColor
		{
			get { return _ReferenceColor; }
			set
			{
				// Assigning the same colour raises no change notification, unlike the string
				// properties above.
				if (_ReferenceColor == value)
					return;

				_ReferenceColor = value;
				RaisePropertyChanged(nameof(ReferenceColor));
			}
		}

		[XmlIgnore]
		public bool ReferenceColorSpecified
		{
			// Null and Color.Empty both count as unspecified, so neither is written to XML.
			get { return ReferenceColor?.IsEmpty == false; }
		}

		/// <summary>
		/// Optional reference color as web-Hex string (e.g. 'IndianRed', nor '#CD5C5C' including also any alpha values)
		/// </summary>
		/// <remarks>Since there is no static way to indicate certain properties as Copy-in-all-cases we must stick to the keyword preseved word yet. 
		/// So the XmlIgnore property cannot simply derive from the plan 'ReferenceColorHtml' property. One could make this public and kick out the not-Html property ReferenceColor but we are lazy here.</remarks>
		[XmlElement(nameof(ReferenceColor))]
		[Requirements(MandatoryOnlyIfFileIsSigned = false, MandatoryOnlyInLevels = new[] { 0 }, MandatoryOneInListOnly = false)]
		public string ReferenceColorHtml
		{
			// Null maps to Color.Empty before conversion. The Color? property is XmlIgnore, so
			// this string is what appears under the element name ReferenceColor.
			get { return ColorTranslator.ToHtml((Color)(ReferenceColor ?? Color.Empty)); }
			// Parsing is left to ColorTranslator.FromHtml, which accepts both named colours and #
			// hex.
			set { ReferenceColor = ColorTranslator.FromHtml(value); }
		}

		[XmlIgnore]
		public bool ReferenceColorHtmlSpecified
		{
			get { return ReferenceColorSpecified; }
		}

		[XmlIgnore]
		public Color? _ReferenceColor2 = null;

		/// <summary>
		/// Optional 2nd reference color. Currently used by combi-drills and for differing between rotating drills with different reference colors but otherwise the same design and dimension.
		/// </summary>
		[XmlIgnore]
		[IncludeInGenericSignature(6)]
		//No attribute for editor as XML only should be able to set that to preserve comparability to previously created designs
		public Color? ReferenceColor2
		{
			get { return _ReferenceColor2; }
			set
			{
				if (_ReferenceColor2 == value)
					return;

				_ReferenceColor2 = value;
				RaisePropertyChanged(nameof(ReferenceColor2));
			}

		}

		[XmlIgnore]
		public bool ReferenceColor2Specified
		{
			get { return ReferenceColor2?.IsEmpty == false; }
		}

		/// <summary>
		/// Optional reference color 2 as web-Hex string (e.g. 'IndianRed', nor '#CD5C5C' including also any alpha values)
		/// </summary>
		/// <see cref="ReferenceColorHtml"/>
		[XmlElement(nameof(ReferenceColor2))]
		[Requirements(MandatoryOnlyIfFileIsSigned = false, MandatoryOnlyInLevels = new[] { 0 }, MandatoryOneInListOnly = false)]
		public string ReferenceColor2Html
		{
			get { return ColorTranslator.ToHtml((Color)(ReferenceColor2 ?? Color.Empty)); }
			set { ReferenceColor2 = ColorTranslator.FromHtml(value); }
		}

		[XmlIgnore]
		public bool ReferenceColor2HtmlSpecified
		{
			get { return ReferenceColor2Specified; }
		}

		[XmlIgnore]
		private string
			_DRMName;


		/// <summary>
		/// For the selection names: Optional DRM implant name that can be selected with the AutomaticDRMName configuration property. References an entry in 'Config/DentalCad/ModelCreator/DataImplantDrm.xml'. AutomaticDRMName cannot be used here.
		/// </summary>
		[Requirements(MandatoryOnlyIfFileIsSigned = false, MandatoryOneInListOnly = false)]
		[OnlyDefineInLevel(0)]
		public override string DRMName
		{
			get => _DRMName;
			set
			{
				_DRMName = value;
				RaisePropertyChanged(nameof(DRMName));
			}
		}

		[XmlIgnore]
		public bool DRMNameSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_DRMName); }
		}

		[XmlIgnore]
		private string
			_previewIconFilename;


		/// <summary>
		/// The filename of the preview icon
		/// </summary>
		[IncludeInGenericSignature(6)]
		[IncludeInGenericFileSignatures]
		[FileRequirements(true, null, true, "CheckPreviewIcon", true, MandatoryOnlyIfFileIsSigned = true, MandatoryOnlyInLevels = new[] { 0 })]
		[NotEncryptedByDefault]
		public override string PreviewIconFilename
		{
			get => _previewIconFilename;
			set
			{
				_previewIconFilename = value;
				// Both notifications are raised so bindings to the icon image reload along with
				// the filename.
				RaisePropertyChanged(nameof(PreviewIconSource));
				RaisePropertyChanged(nameof(PreviewIconFilename));
			}
		}

		[XmlIgnore]
		public bool PreviewIconFilenameSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_previewIconFilename); }
		}

		[XmlIgnore]
		protected override BitmapSource PreviewIconSourceFromCache
		{
			get
			{
				if (!PreviewIconFilenameSpecified)
					return null;

				// The icon path is relative to the folder of the file this drill was loaded from,
				// so LoadedFromFileInfo must be set before any icon is requested. The full
				// combined path is the cache key.
				var iconFilenameToLoad = Alphaleonis.Win32.Filesystem.Path.Combine(Path.GetDirectoryName(LoadedFromFileInfo.Filename), PreviewIconFilename);
				// NonSerialized fields come back null after binary deserialization because the
				// field initializer does not run then. This recreates the cache before anything
				// locks it.
				if (IconCache == null)
					IconCache = new Dictionary<string, FileContentInSubdirectoriesCachePreviewFileEntry>();

				// thread-safe lookup of cache
				lock (IconCache)
				{
					if (IconCache.TryGetValue(iconFilenameToLoad, out var cachedIcon))
						return cachedIcon.FileContentAsBitmapSource;
				}

				return null;
			}
		}

		[XmlIgnore]
		public override BitmapSource PreviewIconSource
		{
			get
			{
				if (!PreviewIconFilenameSpecified)
					return null;

				var previewIconSourceFromCache = PreviewIconSourceFromCache;
				if (previewIconSourceFromCache != null)
					return previewIconSourceFromCache;

				var iconFilenameToLoad = Alphaleonis.Win32.Filesystem.Path.Combine(Path.GetDirectoryName(LoadedFromFileInfo.Filename),
				                                      PreviewIconFilename);
				// A missing file is not cached, so this check repeats on every access.
				if (!File.Exists(iconFilenameToLoad))
					return null;

				var loadedIcon = new FileContentInSubdirectoriesCachePreviewFileEntry(iconFilenameToLoad, true,
				                                                                      null,
				                                                                      Config.ApplicationSettings
				                                                                            .ImplantLibraryIconDecodePixelWidth);
				if (loadedIcon != null)
				{
					// thread-safe assignment to cache
					if (Config.ApplicationSettings.ImplantLibraryCacheLoadedPictures)
					{
						// IconCache is not null-checked here. The cache lookup at the start of
						// this getter creates it when it is missing, so that call must stay ahead
						// of this lock.
						lock (IconCache)
							IconCache[iconFilenameToLoad] = loadedIcon;
					}

					return loadedIcon.FileContentAsBitmapSource;
				}

				return PreviewIconSource;
			}
		}

		[XmlIgnore]
		private string
			_DrillMeshFilename;

		/// <summary>
		/// Passed to NotEncryptedIfDummy on DrillMeshFilename, so changing it changes which
		/// filenames that attribute matches.
		/// </summary>
		[XmlIgnore]
		public const string DrillMeshFilenamePartToIdentifyDummies = "dummy";

		/// <summary>
		/// Filename of the drill.<br/>
		/// </summary>
		[IncludeInGenericSignature]
		[IncludeInGenericFileSignatures]
		[ViewerObjectRequirements(MandatoryOnlyIfFileIsSigned = true)]
		[ToothPartType(ToothPartType.SurgicalDrill)]
		[MandatoryPartInfoProperty(MandatoryPartInfoPropertyAttribute.PartInfoProperty.Unspecified)]
		[MandatoryPartInfoProperty(MandatoryPartInfoPropertyAttribute.PartInfoProperty.BioModel)]
		[MandatoryPartInfoProperty(MandatoryPartInfoPropertyAttribute.PartInfoProperty.BioModelPart)]
		[NotEncryptedIfDummy(DrillMeshFilenamePartToIdentifyDummies)]
		[IsPreviewMeshAttribute(EvreNor.ImplantLibraryType.SurgicalKit, true)]
		public string DrillMeshFilename
		{
			get => _DrillMeshFilename;
			set
			{
				if (value == _DrillMeshFilename)
					return;

				_DrillMeshFilename = value;
				RaisePropertyChanged(nameof(DrillMeshFilename));
			}
		}

		[XmlIgnore]
		public bool DrillMeshFilenameSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_DrillMeshFilename); }
		}


		[XmlIgnore]
		private string
			_tags;

		/// <summary>
		/// Optional comma-separated tags in the form &lt;tag>:&lt;value> used mostly by the drill design wizard.<br/>
		/// Please, please, please do not overuse this, please. As most other properties, we might define first class properties in the configuration classes for stuff that is used. <br/>
		/// It is valid to have multiple entries per tag name.
		/// </summary>
		/// <remarks>If we ever need this elasswhere also make this a 'LibraryConfigPropertyListAndIDataErrorInfoFromXmlFile'.</remarks>
		[IncludeInGenericSignature(6)]
		[Requirements(false, null, true, true, MandatoryOnlyInLevels = new[] { 0 })]
		[OnlyDefineInLevel(0)]
		public string Tags
		{
			get => _tags;
			set
			{
				_tags = value;
				RaisePropertyChanged(nameof(Tags));
			}
		}

		[XmlIgnore]
		public bool TagsSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_tags); }
		}

		[XmlIgnore]
		public IEnumerable<string> TagList
		{
			get
			{
				// Empty when Tags is not set. Entries are not trimmed: "a:1, a:2" gives "a:1" and
				// " a:2", and repeated tag names are kept.
				var s = Tags?.Split(',') ?? Enumerable.Empty<string>();
				return s;
			}
		}

		[XmlIgnore]
		private string
			_Supplier;

		/// <summary>
		/// Optional supplier
		/// </summary>
		[IncludeInGenericSignature(4)]
		[Requirements(MandatoryOnlyIfFileIsSigned = true, MandatoryOnlyInLevels = new[] { 0 })]
		[OnlyDefineInLevel(0)]
		
		public override string Supplier
		{
			get => _Supplier;
			set
			{
				_Supplier = value;
				RaisePropertyChanged(nameof(Supplier));
			}
		}

		[XmlIgnore]
		public bool SupplierSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_Supplier); }
		}


		[XmlIgnore]
		private string
			_SupplierLink;

		/// <summary>
		/// Optional link to the supplier
		/// </summary>
		[IncludeInGenericSignature(4)]
		[Requirements(MandatoryOnlyIfFileIsSigned = true, MandatoryOnlyInLevels = new[] { 0 })]
		[OnlyDefineInLevel(0)]
		public override string SupplierLink
		{
			get => _SupplierLink;
			set
			{
				_SupplierLink = value;
				RaisePropertyChanged(nameof(SupplierLink));
			}
		}

		[XmlIgnore]
		public bool SupplierLinkSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_SupplierLink); }
		}


		[XmlIgnore]
		private string
			_supplierIconFilename;

		/// <summary>
		/// The filename of the supplier's icon
		/// </summary>
		[IncludeInGenericSignature(6)]
		[IncludeInGenericFileSignatures]
		[FileRequirements(true, null, true, "CheckSupplierIcon", true, MandatoryOnlyIfFileIsSigned = true, MandatoryOnlyInLevels = new[] { 0 })]
		[NotEncryptedByDefault]
		[OnlyDefineInLevel(0)]
		public override string SupplierIconFilename
		{
			get => _supplierIconFilename;
			set
			{
				_supplierIconFilename = value;
				RaisePropertyChanged(nameof(SupplierIconSource));
				RaisePropertyChanged(nameof(SupplierIconFilename));
			}
		}

		[XmlIgnore]
		protected override BitmapSource SupplierIconSourceFromCache
		{
			get
			{
				if (!SupplierIconFilenameSpecified)
					return null;

				var iconFilenameToLoad = Alphaleonis.Win32.Filesystem.Path.Combine(Path.GetDirectoryName(LoadedFromFileInfo.Filename),
				                                      SupplierIconFilename);
				if (IconCache == null)
					IconCache = new Dictionary<string, FileContentInSubdirectoriesCachePreviewFileEntry>();

				// thread-safe lookup of cache
				lock (IconCache)
				{
					if (IconCache.TryGetValue(iconFilenameToLoad, out var cachedIcon))
						return cachedIcon.FileContentAsBitmapSource;
				}
				
				return null;
			}
		}

		[XmlIgnore]
		public override BitmapSource SupplierIconSource
		{
			get
			{
				if (!SupplierIconFilenameSpecified)
					return null;

				var previewIconSourceFromCache = SupplierIconSourceFromCache;
				if (previewIconSourceFromCache != null)
					return previewIconSourceFromCache;

				var iconFilenameToLoad = Alphaleonis.Win32.Filesystem.Path.Combine(Path.GetDirectoryName(LoadedFromFileInfo.Filename),
				                                      SupplierIconFilename);
				if (!File.Exists(iconFilenameToLoad))
					return null;

				var loadedIcon = new FileContentInSubdirectoriesCachePreviewFileEntry(iconFilenameToLoad, true,
				                                                                      null,
				                                                                      Config.ApplicationSettings
				                                                                            .ImplantLibraryIconDecodePixelWidth);
				if (loadedIcon != null)
				{
					// thread-safe assignment to cache
					if (Config.ApplicationSettings.ImplantLibraryCacheLoadedPictures)
					{
						lock (IconCache)
							IconCache[iconFilenameToLoad] = loadedIcon;
					}

					return loadedIcon.FileContentAsBitmapSource;
				}

				return SupplierIconSource;
			}
		}

		[XmlIgnore]
		public bool SupplierIconFilenameSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_supplierIconFilename); }
		}

		[XmlIgnore]
		private string
			_LegalInformation;

		/// <summary>
		/// Optional legal information
		/// </summary>
		[IncludeInGenericSignature(4)]
		[Requirements(MandatoryOnlyIfFileIsSigned = false, MandatoryOnlyInLevels = new[] { 0 })]
		[OnlyDefineInLevel(0)]
		public override string LegalInformation
		{
			get => _LegalInformation;
			set
			{
				_LegalInformation = value;
				RaisePropertyChanged(nameof(LegalInformation));
			}
		}

		[XmlIgnore]
		public bool LegalInformationSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_LegalInformation); }
		}

		[XmlIgnore]
		private string
			_WarrantyInformation;


		/// <summary>
		/// Optional warranty information
		/// </summary>
		[IncludeInGenericSignature(4)]
		[Requirements(MandatoryOnlyIfFileIsSigned = true, MandatoryOnlyInLevels = new[] { 0 })]
		[OnlyDefineInLevel(0)]
		public override string WarrantyInformation
		{
			get => _WarrantyInformation;
			set
			{
				_WarrantyInformation = value;
				RaisePropertyChanged(nameof(WarrantyInformation));
			}
		}

		[XmlIgnore]
		public bool WarrantyInformationSpecified
		{
			get { return !string.IsNullOrWhiteSpace(_WarrantyInformation); }
		}

		[XmlIgnore]
		public override Vec3? AxisOcclusal
		{
			// Axes and reference point are fixed and the setters discard assigned values, so
			// loaded data cannot reorient the drill; its axis is always Z.
			get { return Vec3.AxisZ; }
			set { return; }
		}

		[XmlIgnore]
		public override Vec3? AxisAsymmetric
		{
			get { return Vec3.AxisY; }
			set { return; }
		}

		[XmlIgnore]
		public override Vec3? ReferencePoint
		{
			get { return Vec3.Zero; }
			set { return; }
		}

		[XmlIgnore]
		public override Vec3? AxisRotationMarker
		{
			get { return null; }
			set { return; }
		}

		public override Drill LoadToTooth(Tooth t, ToothPartTypeCollection onlyLoadThese = null, Scene scene = null)
		{
			var loadedTooth = base.LoadToTooth(t, onlyLoadThese, scene);
			// The copy returned by the base load, not this instance, is what the configuration
			// refers to and what gets positioned.
			t.SurgicalGuideConfiguration.Drill = loadedTooth;

			loadedTooth.PositionComponent();
			return loadedTooth;
		}

		public override LibraryDataForDentalScene<Drill> GetAlreadyLoadedConfig(Tooth t)
		{
			return t.SurgicalGuideConfiguration.Drill;
		}

		/// <summary>
		/// Same as LoadToTooth, but the tooth's SurgicalGuideConfiguration.Drill is left untouched.
		/// </summary>
		public Drill LoadToToothWithoutSurgicalGuideConfiguration(Tooth t, ToothPartTypeCollection onlyLoadThese = null)
		{
			//We pass Tooth to the load method as otherwise depending properties (e.g. DRF MeshFilenames) would not be resolved.
			var loadedTooth = base.LoadToTooth(t, onlyLoadThese, scene: null);

			loadedTooth.PositionComponent();
			return loadedTooth;
		}


		/// <summary>
		/// This cache is shared by all drills and viewers and is keyed by
		/// GetDummyObjectCreationHash, so drills with equal length and diameter share one mesh.
		/// Entries are never removed here.
		/// </summary>
		[XmlIgnore]
		private static Dictionary<string, ViewerObject> _dummyCaches = new Dictionary<string, ViewerObject>();

		public override void RemoveFromTooth()
		{
			// Does nothing for a drill not on a tooth. Otherwise the configuration's reference is
			// cleared before the base removal.
			if (Tooth == null)
				return;

			Tooth.SurgicalGuideConfiguration.Drill = null;
			base.RemoveFromTooth();
		}

		/// <summary>
		/// Gets a mesh matrix holding all specific transformations that are applied to the mesh without firing up a load config dialog. 
		/// This includes the inverse mesh matrix that contains all the world placements of the implant and all drill-specific transformations. 
		/// There is one matrix permesh for the implant as one mesh matrx might not accomodate all offsets.
		/// </summary>
		/// <returns></returns>
		public Matrix4 GetMeshTransformationToCompatibleSleeve(Sleeve sleeve, DrillHandle usedHandle,
		                                                       Matrix4? sleeveTransForEditor = null)
		{
			// Factors are multiplied in a fixed order: depth offset, then the sleeve's library
			// matrix, then its world matrix (or the editor matrix when the sleeve is not on a
			// tooth). Matrix products do not commute, so reordering moves the drill. A DepthOffset
			// of 2 contributes a translation of 2 along Z.
			Matrix4 mat = Matrix4.Identity;

			if (usedHandle != null && usedHandle.DepthOffsetSpecified)
			{
				//Class is used in the Design, applying the depth offset is possible
				mat *= Matrix4.Translation(Vec3.AxisZ * (double)usedHandle.DepthOffset.Value);
			}

			var sleeveToothPart = sleeve.Tooth?[ToothPartType.Sleeve];
			if (sleeveToothPart != null)
			{
				//Class is loaded on a surgical guide configuration so mesh data is gettable
				//If not, use the editor matrix that was passed to this function
				var sMat = sleeveToothPart.GetMeshData_Matrix4("ImplantMatrixLibrary");
				if (sMat != null)
					mat *= sMat.Value;
				mat *= sleeveToothPart.MatrixToWorld;
			}
			else
			{
				// Without a tooth the sleeve's world placement is unknown. With no editor matrix
				// either, only the depth offset is returned.
				if (sleeveTransForEditor != null)
					mat *= sleeveTransForEditor.Value;
			}

			return mat;
		}

		/// <summary>
		/// Controls whether some types of objects are allowed to load a dummy object on the bridge, e.g. a Scene should not load them
		/// </summary>
		protected virtual bool AllowDummyCreation(Viewer viewer)
		{
			if (viewer is Scene)
				return false;

			return true;
		}

		public string GetDummyObjectCreationHash()
		{
			// MD5 serves only as a cache key here. Eight bytes go in, length first and then
			// diameter, so swapping the two values gives a different key. The 16-byte result is
			// returned as 47 characters of dash-separated hex.
			using (var md5 = MD5.Create())
			{
				//Do not consider implant orientation in the hash string as it can always be considered uniform due to common pre-transformations for implants
				var dataBytesOne = BitConverter.GetBytes(DrillLength.Value);
				md5.TransformBlock(dataBytesOne, 0, dataBytesOne.Length, dataBytesOne, 0);

				var dataBytesTwo = BitConverter.GetBytes(DrillDiameter.Value);
				md5.TransformFinalBlock(dataBytesTwo, 0, dataBytesTwo.Length);

				return BitConverter.ToString(md5.Hash);
			}
		}

		public override ViewerObject CreateDummyObject(Viewer viewer, ToothPartType tpt)
		{
			if (tpt != ToothPartType.SurgicalDrill)
				return null;

			if (!AllowDummyCreation(viewer))
				return null;

			// Guards GetDummyObjectCreationHash, which reads both values through .Value and throws
			// when either is null. Zero or negative sizes yield no dummy at all.
			if (DrillLength == null || DrillLength.Value <= 0 || DrillDiameter == null || DrillDiameter.Value <= 0)
				return null;

			ViewerObject allCyl;
			// The hash is only computed when caching is on, because of short-circuit evaluation.
			if (Config.ApplicationSettings.SurgicalGuideCacheDummyObjects
			    && _dummyCaches.TryGetValue(GetDummyObjectCreationHash(), out allCyl))
			{
				// A hit hands out a further copy bound to the requesting viewer, leaving the
				// cached mesh untouched.
				var clone = new ViewerObject(viewer);
				clone.CopyMeshFrom(allCyl);

				return clone;
			}

			// The length gets 5 added and the reference point shifts by 2.5 along Z, so the mesh
			// reaches beyond the nominal drill. For length 10 and diameter 2 this gives a cylinder
			// 15 long with radius 1, referenced at Z -2.5.
			var allCylDrill = MeshFactoryDotNet.CreateCylinder(viewer, Vec3.AxisZ * (-DrillLength.Value * 0.5f + 2.5f), Vec3.AxisZ,
			                                                     DrillDiameter.Value * 0.5f, //Adding some epsilon, but no float precission stuff due to cut-renedering
			                                                     DrillLength.Value + 5);         //Adding some epsilon, but no float precission stuff due to cut-rendering
			// Its radius is the drill radius plus 1, so subtracting it removes the whole drill
			// cross-section over its 0.5 height rather than cutting a groove.
			var innerCyl = MeshFactoryDotNet.CreateCylinder(viewer,
			                                                Vec3.AxisZ * 0.25, //Adding some epsilon, but no float precission stuff due to cut-renedering
			                                                Vec3.AxisZ,
			                                                DrillDiameter.Value * 0.5f + 1,
			                                                0.5f, 29);
			MeshFactoryDotNet.BooleanOperationOnMesh(BooleanOperationType.Difference, allCylDrill, innerCyl);
			// The cutter only served the boolean operation and is kept out of the viewer.
			innerCyl.IsAddedToViewer = false;

			if (Config.ApplicationSettings.SurgicalGuideCacheDummyObjects)
			{
				// The cache holds its own copy, so later edits of the returned mesh do not reach
				// the cached entry.
				var clone = new ViewerObject(viewer);
				clone.CopyMeshFrom(allCylDrill);
				_dummyCaches[GetDummyObjectCreationHash()] = clone;
			}

			return allCylDrill;
		}

		[NonSerialized]
		[XmlIgnore]
		internal Dictionary<string, FileContentInSubdirectoriesCachePreviewFileEntry> IconCache =
			new Dictionary<string, FileContentInSubdirectoriesCachePreviewFileEntry>();

		/// <summary>
		/// Parameterless constructor required by XmlSerializer.
		/// </summary>
		public Drill()
		{
		}

		public Drill(LibraryFileLoadedFromDisk source, IConfigWithPartInfo configSourceUsedToGenerateThisInstance)
		{
			// The source is deep-copied so later changes to it do not reach this drill. A null
			// source leaves LoadedFromFileInfo null, which the icon, cache and validation members
			// need.
			LoadedFromFileInfo =
				source?.CloneDeep() as LibraryFileLoadedFromDisk;
			this.GenericLibraryEntrySource = configSourceUsedToGenerateThisInstance;
		}

		#region temporary
		[XmlIgnore]
		private LibraryPartInfoNS.PartInfoKeyValue _PartInfoPublicKey;

		[XmlElement("PartInfoKeyInfo")]
		[IncludeInGenericSignature]
		public LibraryPartInfoNS.PartInfoKeyValue PartInfoPublicKey
		{
			get { return _PartInfoPublicKey; }
			set
			{
				if (_PartInfoPublicKey == value)
					return;

				_PartInfoPublicKey = value;
				RaisePropertyChanged(nameof(PartInfoPublicKey));
			}
		}
		[XmlIgnore]
		public bool PartInfoPublicKeySpecified
		{
			get { return _PartInfoPublicKey != null; }
		}
		#endregion
		/// <inheritdoc/> 
		[XmlIgnore]
		public override bool PartInfoKeyInfoSpecified
		{
			get => PartInfoPublicKeySpecified;
		}

		/// <inheritdoc/> 
		[XmlIgnore]
		public override IPartInfoKeyValue PartInfoKeyInfo
		{
			get => PartInfoPublicKey;
			set
			{
				// A key of any other IPartInfoKeyValue type becomes null through the as cast.
				PartInfoPublicKey = value as LibraryPartInfoNS.PartInfoKeyValue;
			}
		}

		/// <inheritdoc/> 
		[XmlIgnore]
		public override List<Type> GenericLibraryEntryTypes
			=> Kit.SupportedGenericLibraryEntryTypes;

		/// <inheritdoc/> 
		[XmlIgnore]
		public override object ImplantLibraryType
			=> EvreNor.ImplantLibraryType.SurgicalKit;

		/// <inheritdoc/> 
		[XmlIgnore]
		public override string ImplantLibraryTypeString
			=> Enum.GetName(typeof(ImplantLibraryType), ImplantLibraryType);

		/// <inheritdoc/> 
		public override ILibraryEntryWithSignature FindInstalled(bool checkSignature, out List<Type> missingCompatibilities)
		{
			// KitKeyword must match exactly, with null matching null. The first drill in that kit
			// that ConfigurationEquals this one wins.
			LibraryDataForDentalScene<Drill> installed = Config.KitLibrary.Entries
				.Where(k => k != null && k.KitKeyword == KitKeyword)
				.SelectMany(k => k.Drills)
				.FirstOrDefault(d => d != null && d.ConfigurationEquals(this, checkSignature, true));

			// An out parameter must be assigned on every path, including the catch blocks that
			// return null.
			missingCompatibilities = new List<Type>();

			try
			{
				if (installed != null)
				{
					// An installed entry that fails its cache check is replaced by the entry the
					// check reports, even if that is null.
					if (!installed.CheckCacheIsValid(out var replacementEntry))
						return replacementEntry;
				}
				else if (!WasReloadedFromFile && Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart)
				{
					if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles
					    || Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders)
					{
						// The reloaded copy is marked, so FindInstalled on it will not reload
						// again.
						installed = ReLoadFromFile();
						if (installed != null)
							installed.WasReloadedFromFile = true;
					}
				}
				return installed;
			}
			catch (CacheInvalidException)
			{
			}
			catch (BlacklistedLibraryException)
			{
			}
			catch (MissingLibraryTypeCompatibilityException ex)
			{
				missingCompatibilities = new List<Type>(ex.MissingCompatibleLibraryTypes);
			}
			// Cache and blacklist failures give null with an empty list. Only a missing
			// compatibility fills the list.
			return null;
		}

		/// <inheritdoc/> 
		public override LibraryDataForDentalScene<Drill> ReLoadFromFile() =>
			Config.KitLibrary.ReLoadFromFile(this) as Drill;

		/// <inheritdoc/> 
		public override void CheckCachesAndReloadIfNecesarry() =>
			Config.KitLibrary.CheckCachesAndReloadIfNecesarry(Path.GetDirectoryName(LoadedFromFileInfo.Filename));

		/// <inheritdoc/> 
		public override string CacheFilePrefix => "kitLibraryCache";

		#region Validation and clearances

		/// <inheritdoc/> 
		public ValidateResult Validate(object scene, ref HashSet<string> alreadyValidatedFiles, ref HashSet<string> alreadyValidatedKeywords)
			 => ImplantDataQualityAnalysis.ValidateByReflection(this, scene as Viewer, System.IO.Path.GetDirectoryName(LoadedFromFileInfo.Filename), ref alreadyValidatedFiles, ref alreadyValidatedKeywords)
					+ ImplantDataQualityAnalysis.CheckRegulatoryClearance(this, true, false);

		#endregion

		public void UpdateComponent(ISurgicalKitComponent backingComponent, Tooth backupTooth)
		{
			// A drill already on a tooth is only repositioned, never reloaded.
			if (Tooth != null)
			{
				PositionComponent();
				return;
			}

			// A detached drill is loaded onto backupTooth only when it is signed or forced with
			// UseAnyWay; otherwise nothing changes.
			if (IsSigned || this.UseAnyWay)
			{
				var sameDrill = backingComponent as Drill;

				// Removal must come before loading. RemoveFromTooth sets the configuration's Drill
				// to null, which would wipe the reference LoadToTooth just set if both act on the
				// same tooth.
				sameDrill?.RemoveFromTooth();
				LoadToTooth(backupTooth);
			}
		}


		public void PositionComponent()
		{
			if (this.Tooth == null)
				return;

			foreach (var tpt in ToothPartTypes)
			{
				var tp = this.Tooth[tpt];
				if (tp == null)
					continue;

				//Bake existing drill stuff so that we can apply it all at once
				tp.ApplyTransformationToMesh();

				var mat = tp.GetMeshData_Matrix4("ImplantMatrixLibrary");
				if (mat != null)
				{
					// The world matrix starts as the inverse of the stored library matrix, and the
					// sleeve transform is multiplied onto it below.
					tp.MatrixToWorld = mat.Value.Inverse();
				}
				else
				{
					// The first positioning records identity, so later calls find a matrix whose
					// inverse is identity.
					tp.SetMeshData_Matrix4("ImplantMatrixLibrary", Matrix4.Identity);
				}

				// Without a configured sleeve, the part keeps only the inverse library matrix.
				if (tp?.Tooth?.SurgicalGuideConfiguration?.Sleeve != null)
				{
					tp.MatrixToWorld *= GetMeshTransformationToCompatibleSleeve(tp.Tooth.SurgicalGuideConfiguration.Sleeve,
					                                                            tp.Tooth.SurgicalGuideConfiguration.DrillHandle, null);
				}

				// Bakes the new world matrix into the mesh, as the first bake did for the old one.
				tp.ApplyTransformationToMesh();
			}
		}
	}
}
