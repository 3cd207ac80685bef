using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;
using DentalConfig.Utils;
using DentalConfig.Utils.Compression;
using DentalConfig.Utils.DxrFileFormat;
using EvreNor.LibraryPartInfoNS;
using GalaSoft.MvvmLight.Messaging;


namespace EvreNor
{
	/// <summary>
	/// Class representing an implant
	/// </summary>
	[Serializable]
	[welnodor.GenerateXmlSerializerInclude]
	public class ImplantLibraryEntry : IImplantLibraryEntry
	{
	
		public ImplantLibraryEntry() : base()
		{
			RegistrationClickCenter = Vec3.Zero;
			MinHeight = 0;
			AxisAsymmetric = Vec3.AxisY;
			MinSupportRadiusOffset = 0;
			this.RootKeywordHasBeenReplaced = false;
		}


		/// <summary>
		/// Type of the implant library entry
		/// </summary>
		[IncludeInSignature(typeof(InfoSignatureV3))]
		public ImplantLibraryType LibraryType;
		/// <summary>
		/// Returns true if the 'LibraryType' attribute in the .partInfo is specified (can be optional because the default type is ImplantLibraryType.ImplantAbutments)
		/// </summary>
		[XmlIgnore]
		public bool LibraryTypeSpecified { get { return LibraryType != ImplantLibraryType.ImplantAbutments; } }

		[XmlIgnore]
		[field: NonSerialized]
		public bool UseAnyWay { get; private set; }

		internal void MarkAsUseAnyWay()
		{
			UseAnyWay = true;
		}


		public const bool DefaultIsWithRotationLock = true;


		public const bool DefaultIsWithInterface = false;

		[XmlIgnore]
		[field: NonSerialized]
		public bool WasReloadedFromFile { get; set; }

		/// <summary>
		/// Stores the entry prior to the reload of files.
		/// </summary>
		[XmlIgnore]
		[field: NonSerialized]
		public ImplantLibraryEntry WasReloadedFromFile_EntryBeforeReload { get; set; }

		[XmlIgnore]
		[field: NonSerialized]
		public bool CacheVerified { get; set; }
		

		[XmlIgnore]
		public bool? RootKeywordHasBeenReplaced;


		[XmlIgnore]
		private string RootKeywordFromXMLFile;


		/// <summary>
		/// Setting this also marks the root keyword as replaced; the constructor starts it as
		/// false.
		/// </summary>
		[XmlIgnore]
		public string RootKeywordFromXMLFilePublic
		{
			get { return RootKeywordFromXMLFile; }
			set
			{
				RootKeywordHasBeenReplaced = true;
				RootKeywordFromXMLFile = value;
			}
		}


		public System.String DRMName;

		[IncludeInSignature(typeof(InfoSignatureV1), IncludeInSignatureAttribute.ConditionFlags.None)]
		public System.String Supplier = "";

		[IncludeInSignature(typeof(InfoSignatureV1), IncludeInSignatureAttribute.ConditionFlags.None)]
		public System.String SupplierLink = "";
		[IncludeInSignature(typeof(InfoSignatureV1), IncludeInSignatureAttribute.ConditionFlags.None)]
		public System.String LegalInformation = "";
		[IncludeInSignature(typeof(InfoSignatureV1), IncludeInSignatureAttribute.ConditionFlags.None)]
		public System.String WarrantyInformation = "";
		[IncludeInSignature(typeof(InfoSignatureV1), IncludeInSignatureAttribute.ConditionFlags.None)]
		public System.String Compatibility = "";



		[IncludeInSignature(typeof(InfoSignatureV4))]
		public string SupplierVersion;
		/// <summary>
		/// Returns true if the 'SupplierVersion' attribute in the .partInfo is specified (can be optional).
		/// </summary>
		[XmlIgnore]
		public bool SupplierVersionSpecified { get { return !string.IsNullOrEmpty(SupplierVersion); } }


		[IncludeInSignature(typeof(InfoSignatureV3))]
		[IncludeInFileSignatures()]
		[NotEncryptedByDefault()]
		public string PreviewIconFilename;

		[IncludeInSignature(typeof(InfoSignatureV4))]
		[IncludeInFileSignatures()]
		[NotEncryptedByDefault()]
		public string PreviewV4IconFilename;

		/// <summary>
		/// Returns the icon only if it was loaded and cached before; it never reads the disk. The
		/// V4 filename takes precedence over the older one.
		/// </summary>
		[XmlIgnore]
		public System.Windows.Media.Imaging.BitmapSource PreviewIconSourceFromCache
		{
			get
			{
				if (!PreviewIconFilenameSpecified && !this.PreviewV4IconFilenameSpecified)
					return null;

				var fullName = Alphaleonis.Win32.Filesystem.Path.Combine(FullDirectoryName, this.PreviewV4IconFilenameSpecified ? this.PreviewV4IconFilename : PreviewIconFilename);
				// The cache is not set after binary deserialization because the field is not
				// serialized, so it is created lazily here.
				if (IconCache == null)
					IconCache = new Dictionary<string, FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry>();

				lock (IconCache)
				{
					FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry cachedPicture;
					if (IconCache.TryGetValue(fullName, out cachedPicture))
						return cachedPicture.FileContentAsBitmapSource;
				}
				return null;
			}
		}

		[XmlIgnore]
		public System.Windows.Media.Imaging.BitmapSource PreviewIconSource
		{
			get
			{
				if (!PreviewIconFilenameSpecified && !this.PreviewV4IconFilenameSpecified)
					return null;

				var cachedEntry = this.PreviewIconSourceFromCache;
				if (cachedEntry != null)
					return cachedEntry;

				var fullName = Alphaleonis.Win32.Filesystem.Path.Combine(FullDirectoryName, this.PreviewV4IconFilenameSpecified ? this.PreviewV4IconFilename : PreviewIconFilename);
				if (!File.Exists(fullName))
					return null;
				var result = new FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry(fullName, true, decodePixelWidth: Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);

				if (result != null)
				{
					// When caching is off the bitmap is decoded from disk on every access.
					if (Config.ApplicationSettings.ImplantLibraryCacheLoadedPictures)
					{
						lock (IconCache)
						{
							IconCache[fullName] = result;
						}
					}
					return result.FileContentAsBitmapSource;
				}
				return null;
			}
		}

		[IncludeInSignature(typeof(InfoSignatureV3))]
		[IncludeInFileSignatures()]
		[NotEncryptedByDefault()]
		public string SupplierIconFilename;


		[IncludeInSignature(typeof(InfoSignatureV4))]
		[IncludeInFileSignatures()]
		[NotEncryptedByDefault()]
		public string SupplierV4IconFilename;

		[XmlIgnore]
        public System.Windows.Media.Imaging.BitmapSource SupplierIconSourceFromCache
		{
			get
			{
				if (!SupplierIconFilenameSpecified && !SupplierV4IconFilenameSpecified)
					return null;

				var fullName = Alphaleonis.Win32.Filesystem.Path.Combine(FullDirectoryName, this.SupplierV4IconFilenameSpecified ? this.SupplierV4IconFilename : SupplierIconFilename);
				if (IconCache == null)
					IconCache = new Dictionary<string, FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry>();

				lock (IconCache)
				{
					FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry cachedPicture;
					if (IconCache.TryGetValue(fullName, out cachedPicture))
						return cachedPicture.FileContentAsBitmapSource;
				}
				return null;
			}
		}

		[XmlIgnore]
		public System.Windows.Media.Imaging.BitmapSource SupplierIconSource
		{
			get
			{
				if (!SupplierIconFilenameSpecified && !SupplierV4IconFilenameSpecified)
					return null;

				var cachedEntry = this.SupplierIconSourceFromCache;
				if (cachedEntry != null)
					return cachedEntry;

				var fullName = Alphaleonis.Win32.Filesystem.Path.Combine(FullDirectoryName, this.SupplierV4IconFilenameSpecified ? this.SupplierV4IconFilename : SupplierIconFilename);
				if (!File.Exists(fullName))
					return null;
				var result = new FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry(fullName, true, decodePixelWidth: Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);

				if (result != null)
				{
					if (Config.ApplicationSettings.ImplantLibraryCacheLoadedPictures)
					{
						lock (this.IconCache)
						{
							IconCache[fullName] = result;
						}
					}
					return result.FileContentAsBitmapSource;
				}
				// This branch is not reached in practice, as a constructor result is never null.
				return this.SupplierIconSource;
			}
		}

		/// <summary>
		/// Returns true if the 'PreviewIconFilename' attribute in the .partInfo is specified (can be optional).
		/// </summary>
		[XmlIgnore]
		public bool PreviewIconFilenameSpecified { get { return !string.IsNullOrEmpty(PreviewIconFilename); } }


		/// <summary>
		/// Returns true if the 'PreviewIconFilename' attribute in the .partInfo is specified (can be optional).
		/// </summary>
		[XmlIgnore]
		public bool PreviewV4IconFilenameSpecified { get { return !string.IsNullOrEmpty(PreviewV4IconFilename); } }


		/// <summary>
		/// Returns true if the 'SupplierIconFilename' attribute in the .partInfo is specified (can be optional).
		/// </summary>
		[XmlIgnore]
		public bool SupplierIconFilenameSpecified { get { return !string.IsNullOrEmpty(SupplierIconFilename); } }


		/// <summary>
		/// Returns true if the 'SupplierIconFilename' attribute in the .partInfo is specified (can be optional).
		/// </summary>
		[XmlIgnore]
		public bool SupplierV4IconFilenameSpecified { get { return !string.IsNullOrEmpty(this.SupplierV4IconFilename); } }





		[field: IncludeInSignature(typeof(InfoSignatureV2))]
		public EvreNorSoftwareVersionConstraint SoftwareVersionConstraint;

		/// <summary>
		/// Returns true if the 'SoftwareVersionConstraint' attribute in the .partInfo is specified (can be optional).
		/// </summary>
		[XmlIgnore]
		public bool SoftwareVersionConstraintSpecified { get { return SoftwareVersionConstraint != null; } }


		/// <summary>
		/// Internal full directory name at load time.
		/// </summary>
		[XmlIgnore]
		public String FullDirectoryName;

		// The library file the entry was loaded from: config.xml in FullDirectoryName; null while no directory is known.
		[XmlIgnore]
		public string SourceFilename => string.IsNullOrEmpty(FullDirectoryName) ? null : Path.Combine(FullDirectoryName, "config.xml");



		/// <summary>
		/// Paths outside the implant library directory may lie on slow or network drives, so only
		/// their parent directory is checked, with a timeout; paths inside are checked directly.
		/// Any exception yields false.
		/// </summary>
		public bool FullDirectoryNameExistsCheckWithTimeoutIfRequiredNeverThrow()
		{
			try
			{
				var value = FullDirectoryName;
				if (string.IsNullOrWhiteSpace(value))
					return false;

				if (!value.StartsWith(Config.ApplicationSettings.ImplantLibDir))
				{
					if (!FileUtil.DirectoryExistsWithTimeout(Path.GetDirectoryName(value)))
						return false;
					return true;
				}
				return Directory.Exists(value);
			}
			catch (Exception)
			{
				return false;
			}
		}


		[XmlIgnore]
		public List<ImplantTypeConfig> TypeEntries 
		{
			get { return TypeConfig; }
		}

		[IncludeInSignature(typeof(InfoSignatureV4))]
		public string SignatureDate;

		/// <summary>
		/// Returns true if the 'SignatureDate' attribute in the .partInfo is specified (can be optional).
		/// </summary>
		[XmlIgnore]
		public bool SignatureDateSpecified { get { return !string.IsNullOrEmpty(SignatureDate); } }



		/// <summary>
		/// Round-trip "O" format in UTC, e.g. 2000-01-01T12:00:00.0000000Z, so the stored text
		/// parses back exactly.
		/// </summary>
		public string SignatureDateNow()
		{
			var signatureDate = DateTime.UtcNow.ToString("O");
			return signatureDate;
		}

		public List<ImplantTypeConfig> TypeConfig = new List<ImplantTypeConfig>();
		public string InfoSignature = "";
		public string InfoSignatureV2 = "";
		public string InfoSignatureV3 = "";
		public string InfoSignatureV4 = "";
		public string InfoSignatureV5 = "";
		public string InfoSignatureV6 = "";
		public string InfoSignatureV7 = "";


		/// <summary>
		/// Returns true if the 'InfoSignatureV2' attribute in the .partInfo is specified (can be optional).
		/// </summary>
		[XmlIgnore]
		public bool InfoSignatureV2Specified { get { return !string.IsNullOrEmpty(InfoSignatureV2); } }


		/// <summary>
		/// Returns true if the 'InfoSignatureV3' attribute in the .partInfo is specified (can be optional).
		/// </summary>
		[XmlIgnore]
		public bool InfoSignatureV3Specified { get { return !string.IsNullOrEmpty(InfoSignatureV3); } }


		/// <summary>
		/// Returns true if the 'InfoSignatureV4' attribute in the .partInfo is specified (can be optional).
		/// </summary>
		[XmlIgnore]
		public bool InfoSignatureV4Specified { get { return !string.IsNullOrEmpty(InfoSignatureV4); } }


		/// <summary>
		/// Returns true if the 'InfoSignatureV5' attribute in the .partInfo is specified (can be optional).
		/// </summary>
		[XmlIgnore]
		public bool InfoSignatureV5Specified { get { return !string.IsNullOrEmpty(InfoSignatureV5); } }


		/// <summary>
		/// Returns true if the 'InfoSignatureV6' attribute in the .partInfo is specified (can be optional).
		/// </summary>
		[XmlIgnore]
		public bool InfoSignatureV6Specified { get { return !string.IsNullOrEmpty(InfoSignatureV6); } }

		[XmlIgnore]
		public bool InfoSignatureV7Specified { get { return !string.IsNullOrEmpty(InfoSignatureV7); } }



		[NonSerialized]
		[XmlIgnore]
		internal Dictionary<string, FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry> IconCache = new Dictionary<string, FileUtils.FileContentInSubdirectoriesCachePreviewFileEntry>();




		[IncludeInSignature(typeof(InfoSignatureV1), IncludeInSignatureAttribute.ConditionFlags.None)]
		public Vec3 AxisOcclusal = Vec3.AxisZ;

		[IncludeInSignature(typeof(InfoSignatureV1), IncludeInSignatureAttribute.ConditionFlags.Default)]
		public List<FileSignature> FileSignatures = new List<FileSignature>();



		
		/// <summary>
		/// Compares filenames exactly, case included; the first match wins and null means none.
		/// </summary>
		public string GetFileSignature(string filename)
		{
			foreach (var sig in this.FileSignatures)
			{
				if (sig.Filename == filename)
					return sig.Signature;
			}
			return null;
		}


		public ImplantTypeConfig GetByKeyword(string keyword)
		{
			foreach (var cfg in TypeConfig)
			{
				if(cfg.Keyword == keyword) 
					return cfg;
			}
			return null;
		}


		[XmlIgnore]
		public override bool HasChilds 
		{
			get { return TypeConfig != null && TypeConfig.Any(); } 
		}

		[XmlIgnore]
		public override List<IImplantLibraryEntry> Childs
		{ 
			get { return TypeConfig.Select((tc) => { return (IImplantLibraryEntry) tc; }).ToList(); } 
		}



		/// <summary>
		/// Only ImplantTypeConfig children are accepted; the parent link is set before adding so
		/// the child is never in the list without it.
		/// </summary>
		public override void Add(IImplantLibraryEntry e)
		{
			if (!(e is ImplantTypeConfig))
				throw new ArgumentException("can only add ImplantTypeConfig to ImplantLibraryEntry");

			e.Parent = this;
			TypeConfig.Add(e as ImplantTypeConfig);
		}


		[OnDeserialized]
		protected void OnDeserialized(StreamingContext context)
		{
			Initialize();
		}

		public void Initialize()
		{
			// Parent links are restored before the connection IDs are checked, since the check
			// walks the tree.
			UpdateParentStructure();
			CheckConnectionIDs();

			// Valid AngulatedScrewChannelType values are -1 to 4 inclusive; a null value is
			// allowed. Anything else makes deserialization fail.
			if (this.IsOrContainsEntryWithCondition((ImplantConfig entry) => { return entry.SelectedAngulatedScrewChannelType != null && (entry.SelectedAngulatedScrewChannelType > 4 || entry.SelectedAngulatedScrewChannelType < -1); }))
				throw new FormatException("Value for AngulatedScrewChannelType is outside valid range");
		}

		/// <summary>
		/// Returns the required InfoSignature version (should be imported from an InfoSignature file).
		/// </summary>
		[XmlIgnore]
		public InfoSignatureBase RequiredInfoSignature
		{
			get { return InfoSignatureBase.RequiredInfoSignatureVersion(this); }
		}

		/// <summary>
		/// Returns the InfoSignature of the given version number.
		/// </summary>
		public InfoSignatureBase InfoSignatureByVersion(uint version)
		{
			return InfoSignatureBase.GetSignatureByVersion(version, this);
		}

		/// <summary>
		/// Returns the InfoSignature of the given type
		/// </summary>
		public InfoSignatureBase InfoSignatureByType(Type infoSignatureType)
		{
			// The type needs a constructor taking an ImplantLibraryEntry, otherwise Activator
			// throws.
			return (InfoSignatureBase)Activator.CreateInstance(infoSignatureType, this);
		}

		public IEnumerable<InfoSignatureBase> InfoSignatures
		{
			get
			{
				// Creates new signature objects on each enumeration, newest version first.
				return InfoSignatureBase.AllSignatureVersionsOrderedDescending.Select(t => this.InfoSignatureByType(t));
			}
		}

		[XmlIgnore]
		public List<string> FilenamesToIncludeInFileSignatures
		{
			get
			{
				return IncludeInFileSignaturesAttribute.FilenamesToIncludeInFileSignaturesRecursive(this);
			}
		}


		/// <summary>
		/// The stream must be seekable; it is read once for the attribute check and then rewound to
		/// the start for deserialization.
		/// </summary>
		public static ImplantLibraryEntry DeserializeObjectFromXml(Stream xmlInputStream)
		{
			var xmlSerializer = Config.GetXmlSerializer(typeof(ImplantLibraryEntry));
			IsDesignConstraint.CheckXmlForInvalidAttributeValue(xmlInputStream);
			xmlInputStream.Seek(0, SeekOrigin.Begin);
			return (ImplantLibraryEntry)xmlSerializer.Deserialize(xmlInputStream);
		}


		public static ImplantLibraryEntry DeserializeObjectFromXml(string xmlInputStringInUTF8)
		{
			var bytes = Encoding.UTF8.GetBytes(xmlInputStringInUTF8);
			using (var ms = new MemoryStream(bytes))
			{
				return ImplantLibraryEntry.DeserializeObjectFromXml(ms);
			}
		}



		/// <summary>
		/// Serializes into memory first, then runs the result through an XSL transform that adds
		/// attributes before writing to the target stream. A null stream is ignored without any
		/// output.
		/// </summary>
		public void SerializeObjectToXml(Stream xmlOutputStream)
		{
			if (xmlOutputStream == null)
				return;

			var settings = new XmlWriterSettings() { Indent = true };

			using (var ms = new MemoryStream())
			{
				using (var writer = XmlWriter.Create(ms, settings))
				{
					Config.GetXmlSerializer(typeof (ImplantLibraryEntry)).Serialize(writer, this);
					ms.Flush();
					// Rewinds so the reader below starts at the beginning of the serialized XML.
					ms.Seek(0, SeekOrigin.Begin);
				}
				using (var reader = XmlReader.Create(ms))
				{
					using (var writer = XmlWriter.Create(xmlOutputStream, settings))
					{
						var xslt = IsDesignConstraint.GetXslTransformForAddingAttributeToXml();
						xslt.Transform(reader, null, writer);
						return;
					}
				}
			}
		}


		public string SerializeObjectToXml()
		{
			using (var ms = new MemoryStream())
			{
				this.SerializeObjectToXml(ms);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}



	
	
		/// <summary>
		/// Returns a list that contains all Leafs as well as all Nodes without childs.
		/// </summary>
		[XmlIgnore]
		public List<IImplantLibraryEntry> PossibleSelections
		{
			get
			{
				List<IImplantLibraryEntry> result = new List<IImplantLibraryEntry>();
				if(!HasChilds)
					result.Add(this);	

				foreach (var entry in Childs)
				{
					if (!entry.HasChilds)
						result.Add(entry);

					foreach (var childEntry in entry.Childs)
						result.Add(childEntry);
				}
				return result;
			}
		}





		/// <summary>
		/// Checks every existing info signature first, then rejects recalled ones, and only then
		/// re-signs the part description files; any failure in the first two stages returns the
		/// messages at once without touching any file. The returned list holds errors and warnings
		/// only, so an empty list means every eligible file was signed or already fine.
		/// </summary>
		public List<String> SignPartInfoFiles(bool clearAllowedInfoSignaturesBeforeSigning, String fullDirectoryName = null, List<PartInfoKeyValue> nonDefaultPrivateKeysForPartInfoSigning = null, bool verifyAllInfoSignatures = true)
		{
			List<String> result = new List<String>();
			var dir = string.IsNullOrEmpty(fullDirectoryName) ? FullDirectoryName : fullDirectoryName;
			if (string.IsNullOrEmpty(dir))
			{
				result.Add("Invalid Directory");
				return result;
			}

			DirectoryInfo libraryEntryDir = new DirectoryInfo(dir);
			if (!libraryEntryDir.Exists)
			{
				result.Add("Invalid Directory: " + dir);
				return result;
			}


			// Test correctness of existing InfoSignatures
			var requiredInfoSig = this.RequiredInfoSignature;
			foreach (var infoSig in InfoSignatures)
			{
				// The required version is always verified, even when its signature is empty; other
				// versions are verified only when they hold a signature and
				// verifyAllInfoSignatures is set. Both operands of the non-short-circuit & are
				// plain booleans, so the result matches &&.
				if ((infoSig.Version == requiredInfoSig.Version) || (!string.IsNullOrEmpty(infoSig.Signature) & verifyAllInfoSignatures))
				{
					if (infoSig is InfoSignatureV1)
					{
						// Old, special case: Check ImplantConfig.InfoSignature separately instead of InfoSignatureV1.VerifySignature
						if (ImplantHelper.UseConfiguration(this) != InfoSignature)
						{
							var compatibilityRequiredOrOptional = infoSig == requiredInfoSig ? "required" : "optional";
							result.Add("ImplantConfig is not correctly signed, " + compatibilityRequiredOrOptional + " InfoSignature" + infoSig.Version + " is invalid.");
						}
					}
					else if (!infoSig.VerifySignature())
					{
						var compatibilityRequiredOrOptional = infoSig == requiredInfoSig ? "required" : "optional";
						result.Add("ImplantConfig is not correctly signed, " + compatibilityRequiredOrOptional + " InfoSignature" + infoSig.Version + " is invalid.");
					}
				}
			}

			if (result.Any())
				return result;

			if (!RecalledLibrarySignatureManager.InitializedOnce)
				RecalledLibrarySignatureManager.InitIfRequired(LibrarySignatureType.Implant);
			// Every non-empty signature of every version is compared against the recalled list,
			// not only the required one, so one recalled signature blocks signing of the whole
			// entry.
			if (InfoSignatureBase.AllSignatureVersionsOrderedDescending
				.Select((sigVersionType) => { return this.InfoSignatureByType(sigVersionType).Signature; })
				.Where((signature) => { return !string.IsNullOrEmpty(signature); })
				.Any((signature) => { return RecalledLibrarySignatureManager.IsRecalledLibrarySignature(signature, LibrarySignatureType.Implant); }))
			{
				result.Add("ImplantConfig contains a recalled signature.");
				return result;
			}

			// This query is lazy and reads the signature fields again each time it is enumerated;
			// it is used further down after nothing has changed them.
			var nonEmptyInfoSignatures = InfoSignatures.Where((sig) => { return !string.IsNullOrEmpty(sig.Signature); }).Select(t => t.Signature);

			// Test for individual part files correctness. If everything is fine, sign the files
			var tmpConfig = new ImplantConfig();
			foreach (var infoFilename in this.FilenamesToIncludeInFileSignatures)
			{
				var meshFileFullName = Path.Combine(libraryEntryDir.FullName, infoFilename);

				var partInfoFullName = meshFileFullName + LibraryPartInfo.FileExtension;
				var partInfoName = infoFilename + LibraryPartInfo.FileExtension;
				if (File.Exists(partInfoFullName))
				{
					if (!File.Exists(meshFileFullName))
					{
						// partInfo exists but no corresponding mesh file (orientation files won't write .partInfo without a mesh). We have no names to figure out a public key, so skip the file
						result.Add(partInfoName + ": WARNING: will not be signed because mesh does not exist! File will be skipped.");
						continue;
					}

					// Read key from selection for which the signature is stored in the file that we want to sign, ensure that all found selections use the same public key
					var selectionsUsingThisFile = this.FindSelectionsUsingThisFileSignaturesFilename(infoFilename, true);

					// use set instead of list to avoid doubles
					Dictionary<string, IImplantLibraryEntry> keysUsedByEntriesFound = new Dictionary<string, IImplantLibraryEntry>();
					foreach (var implantConfigUsingFile in selectionsUsingThisFile)
					{
						tmpConfig.SetSelectedRecursive(implantConfigUsingFile);

						IPartInfoKeyValue selectedPublicKey = tmpConfig.SelectedPartInfoPublicKey;

						// A selection without its own part info public key counts as using the
						// default key, so a mix of default and custom keys also ends up with more
						// than one key.
						var publicKeyXml = selectedPublicKey != null ? selectedPublicKey.RSA.ToXmlString(false) : LibraryPartInfo.DefaultPartInfoPublicKey;
						if (!keysUsedByEntriesFound.ContainsKey(publicKeyXml))
							keysUsedByEntriesFound.Add(publicKeyXml, implantConfigUsingFile);

					}
					if (keysUsedByEntriesFound.Count > 1)
					{
						result.Add(partInfoName + ": ERROR: cannot be signed because more than once public key was specified! File will be skipped.");
						continue;
					}
					else if (keysUsedByEntriesFound.Count == 0)
					{
						result.Add(partInfoName + ": ERROR: cannot be signed because public key was defined empty! File will be skipped.");
						continue;
					}

					var selectedPartInfoPublicKey = keysUsedByEntriesFound.First().Key;
					// The temporary config is reset to a selection that uses the chosen key,
					// because the loop above left it on whichever selection came last.
					tmpConfig.SetSelectedRecursive(keysUsedByEntriesFound.First().Value);
					// Load old partInfo file
					LibraryPartInfo oldLoadedPartInfo = null;
					try
					{
						// Load failures of any kind are swallowed here and reported below as a
						// null result, so a bad file is skipped instead of stopping the whole run.
						oldLoadedPartInfo = LibraryPartInfo.LoadFromFile(partInfoFullName, tmpConfig, true);
					}
					catch (Exception)
					{

					}

					if (oldLoadedPartInfo == null)
					{
						// rsa signature verification failed since loaded partInfo is null (or actually it maybe also failed because of an xml syntax error)
						result.Add(partInfoName + ": ERROR: Failed to sign because it could not be loaded (maybe an xml syntax error?). File will be skipped.");
					}
					else if (oldLoadedPartInfo.IsRecalled)
					{
						result.Add(partInfoName + ": ERROR: .partInfo has been recalled, resigning is forbidden. File will be skipped.");
					}
					else
					{
						// Check if signatures differ from default, if so sign them with the default private key
						if (!oldLoadedPartInfo.HadValidSignatureOnLoad
							// has SignatureV1, but wrong selections and therefore invalid
						    || (oldLoadedPartInfo.AllowedInfoSignatures.Count != 1 // more or less signatures are not allowed
							// allowedInfoSignatures get overwritten and are thus replaced with the new signatures
							|| (clearAllowedInfoSignaturesBeforeSigning && oldLoadedPartInfo.AllowedInfoSignatures.Count != 1) 
							// already existing .partInfos are extended (copied) and thus allowed signatures on existing parts partInfo have been replaced
							|| nonEmptyInfoSignatures.Except(oldLoadedPartInfo.AllowedInfoSignatures).Count() != 0))
						{
							var isDefaultKey = selectedPartInfoPublicKey == LibraryPartInfo.DefaultPartInfoPublicKey;
							// Only a private key whose public XML equals the selected public key
							// may sign; with no matching key the file is skipped rather than
							// signed with the default key.
							if (!isDefaultKey && (nonDefaultPrivateKeysForPartInfoSigning == null || !nonDefaultPrivateKeysForPartInfoSigning.Any((pk) => { return pk.RSA.ToXmlString(false) == selectedPartInfoPublicKey; })))
							{
								result.Add(partInfoName + ": ERROR: is unsigned and can't be signed due to unknown private key! File will be skipped.");
								continue;
							}
							var keyPair = isDefaultKey ? new PartInfoKeyValue(LibraryPartInfo.DefaultPartInfoPrivateKey, true).RSA : nonDefaultPrivateKeysForPartInfoSigning.Where((pk) => { return pk.RSA.ToXmlString(false) == selectedPartInfoPublicKey; }).First().RSA;

							// Clearing lets the save write only the current signatures; when
							// keeping them, any recalled entry left over blocks re-signing this
							// file.
							if (clearAllowedInfoSignaturesBeforeSigning)
								oldLoadedPartInfo.AllowedInfoSignatures = null;
							else
							{
								// If some recalled signatures remained because ImplantConfig signature verification was skipped above (e.g. entries obtained from ImplantsConnect. ImplantManager output).
								var recalledSignatures = oldLoadedPartInfo.AllowedInfoSignatures.Where(sig => RecalledLibrarySignatureManager.IsRecalledLibrarySignature(sig, LibrarySignatureType.Implant) || RecalledLibrarySignatureManager.IsRecalledLibrarySignature(sig, LibrarySignatureType.GenericLibrary));
								if (recalledSignatures.Any())
								{
									result.Add(partInfoName + ": ERROR: AllowedInfoSignatures contains a recalled InfoSignature " + recalledSignatures.First() + "! File will be skipped.");
									continue;
								}
							}

							try
							{
								// Only ArgumentException is turned into a message; any other
								// exception from saving leaves this method and the remaining files
								// are not processed.
								oldLoadedPartInfo.SaveToFileSigned(partInfoFullName, keyPair, tmpConfig, true, verifyAllInfoSignatures);
							}
							catch (ArgumentException e)
							{
								result.Add(partInfoName + ": ERROR: Failed to sign because of an ArgumentException. File will not be signed. Details:\n\n" + e.ToString());
							}
						}
					}
				}
			}

			return result;
		}




		

		/// <summary>
		/// For each selectable entry, returns the fields and properties marked for file signatures
		/// whose value, or inherited selected value when empty, equals the given filename ignoring
		/// case. Unlike FindSelectionsUsingThisFileSignaturesFilename it caches the member lists
		/// per type.
		/// </summary>
		public Dictionary<IImplantLibraryEntry, List<MemberInfo>> FindSelectionsAndMembersUsingThisFileSignaturesFilename(string fileSignaturesFilename, bool alsoIncludeFilesOnlyAvailableAtLibraryRoot)
		{
			Dictionary<IImplantLibraryEntry, List<MemberInfo>> foundEntries = new Dictionary<IImplantLibraryEntry, List<MemberInfo>>();
			var tmpConfig = new ImplantConfig();


			var entriesToSearch = this.PossibleSelections;
			// PossibleSelections builds a new list on each call, so adding the root here does not
			// change the entry.
			if (alsoIncludeFilesOnlyAvailableAtLibraryRoot)
				entriesToSearch.Add(this);

			foreach (var entry in entriesToSearch)
			{
				var entryType = entry.GetType();
				if (!MemberInfoReflectionCache.ContainsKey(entryType))
				{
					var lf = new List<MemberInfo>();
					lf.AddRange(_ReflectionCache.GetFields(entryType, BindingFlags.Instance | BindingFlags.Public).Where((f => f.GetCustomAttributes(typeof(IncludeInFileSignaturesAttribute), true).Any())));
					lf.AddRange(_ReflectionCache.GetProperties(entryType, BindingFlags.Instance | BindingFlags.Public).Where((p => p.GetCustomAttributes(typeof(IncludeInFileSignaturesAttribute), true).Any())));
					MemberInfoReflectionCache[entryType] = lf;
				}
				foreach (var memberInfo in MemberInfoReflectionCache[entryType])
				{
					object memberInfoValue = null;
					if (memberInfo is FieldInfo)
					{
						var fieldInfo = memberInfo as FieldInfo;
						if (fieldInfo != null)
							memberInfoValue = fieldInfo.GetValue(entry);
					}
					else if (memberInfo is PropertyInfo)
					{
						var propInfo = memberInfo as PropertyInfo;
						if (propInfo != null)
							memberInfoValue = propInfo.GetValue(entry, null);
					}

					if (memberInfoValue is string || memberInfoValue == null)
					{
						string value = memberInfoValue as string;
						if (string.IsNullOrEmpty(value))
						{
							// An empty member means the value is inherited; it is read from the
							// ImplantConfig property named "Selected" plus the member name,
							// matched ignoring case, after selecting this entry. A marked member
							// with no such property throws.
							var matchingPropertyInfo = _ReflectionCache.GetProperties(tmpConfig.GetType(), BindingFlags.Instance | BindingFlags.Public).Where((p => p.Name.ToLowerInvariant() == ("Selected" + memberInfo.Name).ToLowerInvariant())).FirstOrDefault();

							if (matchingPropertyInfo != null)
							{
								tmpConfig.SetSelectedRecursive(entry);
								var selectedValue = (string)matchingPropertyInfo.GetValue(tmpConfig);
								if(!string.IsNullOrEmpty(selectedValue) && selectedValue.ToLowerInvariant() == fileSignaturesFilename.ToLowerInvariant())
								{
									if (!foundEntries.ContainsKey(entry))
										foundEntries.Add(entry, new List<MemberInfo>());
									foundEntries[entry].Add(memberInfo);
								}
							}
							else
								throw new Exception("Internal Error: failed to evaluate IImplantLibraryEntry.Selected" + memberInfo.Name);
						}
						else if (value.ToLowerInvariant() == fileSignaturesFilename.ToLowerInvariant())
						{
							if (!foundEntries.ContainsKey(entry))
								foundEntries.Add(entry, new List<MemberInfo>());
							foundEntries[entry].Add(memberInfo);
						}
					}
					else if(memberInfoValue != null)
						throw new NotImplementedException();
				}
			}
			return foundEntries;
		}


		/// <summary>
		/// Returns every selectable entry whose file-signature member equals the filename ignoring
		/// case; an entry appears once per matching member, so duplicates are possible. Reflection
		/// is done anew for each entry.
		/// </summary>
		public List<IImplantLibraryEntry> FindSelectionsUsingThisFileSignaturesFilename(string fileSignaturesFilename, bool alsoIncludeFilesOnlyAvailableAtLibraryRoot)
		{
			var foundEntries = new List<IImplantLibraryEntry>();
			var tmpConfig = new ImplantConfig();

			var entriesToSearch = this.PossibleSelections;
			if (alsoIncludeFilesOnlyAvailableAtLibraryRoot)
				entriesToSearch.Add(this);

			foreach (var entry in entriesToSearch)
			{
				var entryType = entry.GetType();

				var memberInfos = new List<MemberInfo>();
				memberInfos.AddRange(entryType.GetFields().Where((f => f.GetCustomAttributes(typeof(IncludeInFileSignaturesAttribute), true).Any())));
				memberInfos.AddRange(entryType.GetProperties().Where((p => p.GetCustomAttributes(typeof(IncludeInFileSignaturesAttribute), true).Any())));
				foreach (var memberInfo in memberInfos)
				{
					object memberInfoValue = null;
					if (memberInfo is FieldInfo)
					{
						var fieldInfo = memberInfo as FieldInfo;
						if (fieldInfo != null)
							memberInfoValue = fieldInfo.GetValue(entry);
					}
					else if (memberInfo is PropertyInfo)
					{
						var propInfo = memberInfo as PropertyInfo;
						if (propInfo != null)
							memberInfoValue = propInfo.GetValue(entry, null);
					}

					if (memberInfoValue is string || memberInfoValue == null)
					{
						string value = memberInfoValue as string;
						if (string.IsNullOrEmpty(value))
						{
							var matchingPropertyInfo = tmpConfig.GetType().GetProperties().Where((p => p.Name.ToLowerInvariant() == ("Selected" + memberInfo.Name).ToLowerInvariant())).FirstOrDefault();

							if (matchingPropertyInfo != null)
							{
								tmpConfig.SetSelectedRecursive(entry);
								var selectedValue = (string)matchingPropertyInfo.GetValue(tmpConfig);
								if (!string.IsNullOrEmpty(selectedValue) && selectedValue.ToLowerInvariant() == fileSignaturesFilename.ToLowerInvariant())
								{
									foundEntries.Add(entry);
								}
							}
							else
								throw new Exception("Internal Error: failed to evaluate IImplantLibraryEntry.Selected" + memberInfo.Name);
						}
						else if (value.ToLowerInvariant() == fileSignaturesFilename.ToLowerInvariant())
						{
							foundEntries.Add(entry);
						}
					}
					else if (memberInfoValue != null)
						throw new NotImplementedException();
				}
			}
			return foundEntries;
		}




		[NonSerialized]
		static ConcurrentDictionary<Type, List<MemberInfo>> MemberInfoReflectionCache = new ConcurrentDictionary<Type, List<MemberInfo>>();
		[NonSerialized]
		protected static ReflectionCache _ReflectionCache = new ReflectionCache();
	

	public bool IsMatchByFullTextKeyword(string kw, ImplantLibraryMatchByFullTextKeywordType matchType)
	{
		// An empty or null keyword matches everything.
		if (string.IsNullOrEmpty(kw))
			return true;
		return IsMatchByFullTextKeywordInternal(kw.ToLowerInvariant(), this, matchType);
	}

	public LibraryPartInfo GetLibraryPartInfoForFileName(string fname, bool fnameIsFullPath, bool checkSignature, byte[] preloadedContent = null)
	{
		return GetLibraryPartInfoForFileNameInternal(fname, fnameIsFullPath, this, checkSignature, preloadedContent);
	}

	/// <summary>
	/// The part info of a file named relative to the entry's directory, with its signature checked.
	/// </summary>
	public LibraryPartInfo GetLibraryPartInfoForFileName(string fname)
	{
		return GetLibraryPartInfoForFileName(fname, false, true);
	}
	}
}
