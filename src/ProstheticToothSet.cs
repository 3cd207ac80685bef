/*
 * Loads, caches and queries a library of prosthetic tooth sets, each stored as an XML file in its
 * own subfolder of the library directory and read as one of three nested subclasses: posterior,
 * upper anterior or lower anterior. The static cache fields hold every set found in the current
 * library directory. UpdateLibraryCache rebuilds them when the directory changes or a rebuild is
 * forced, and every lookup method calls it under the same lock before reading, so callers need no
 * separate load step. Each loaded set keeps its LibraryFileInfo, from which the file name, folder
 * name and preview image paths are derived. A second group of static helpers reads mesh data and
 * construction parameters from ToothPart and Tooth objects to decide scaling, machining,
 * mirroring, bridge and duplicate-denture rules, and CheckOrFixWrongToothScaling can rewrite tooth
 * matrices after asking the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Text;

using DentalConfig;
using DentalConfig.Utils;
using DentalConfig.Utils.Benchmarks;
using DentalConfig.MathUtils;
using DentalConfig.GenericLibrary;

using DentalBaseDotNet;

using System.Diagnostics;
using System.Reflection;

namespace EvreNor
{
	/// <summary>
	/// The XmlInclude attributes let the serializer built for this abstract base type read and
	/// write each of the three nested subclasses, so the XML element decides which subclass
	/// LoadFromFile creates. Equality and ordering go only by UniqueIdentifier, while EqualsByValue
	/// compares the full serialized XML.
	/// </summary>
	[System.Serializable]
	[XmlInclude(typeof(ProstheticToothSet.PosteriorSet))]
	[XmlInclude(typeof(ProstheticToothSet.AnteriorLowerSet))]
	[XmlInclude(typeof(ProstheticToothSet.AnteriorUpperSet))]
	[welnodor.GenerateXmlSerializerIncludeAttribute]
	public abstract class ProstheticToothSet : IEquatable<ProstheticToothSet>, IComparable<ProstheticToothSet>, INotifyPropertyChanged
	{
		// Instance Variables/Properties
		// -------------------------------------------------
		#region Instance Variables/Properties

		protected ProstheticToothSet() {}

		/// <summary>
		/// Built on first read. UpdateLibraryCache reads each listed type's static DefaultFilename
		/// by reflection and tries them in this order inside every set folder, so when two files
		/// share an identifier, the one earlier in this list is the one kept in the lookup
		/// dictionary.
		/// </summary>
		[XmlIgnore]
		public static System.Collections.Generic.List<Type> Types => _Types ?? (_Types = [typeof(PosteriorSet), typeof(AnteriorUpperSet), typeof(AnteriorLowerSet)]);
		[NonSerialized]
		private static System.Collections.Generic.List<Type> _Types = null;

		/// <summary>
		/// Subfolder of LibDir that holds the set folders; it is also the prefix of the per-library
		/// preview folder under the user settings directory.
		/// </summary>
		[NonSerialized]
		public static string LibraryDirectoryName = "prosthetictoothsets";


		/// <summary>
		/// Supplier, Series and Name are plain serialized strings; ProstheticToothSetNameForDisplay
		/// joins whichever of them are non-empty.
		/// </summary>
		public string Supplier
		{
			get => m_Supplier;
			set => m_Supplier = value;
		}
		private string m_Supplier;

		public string Series
		{
			get => m_Series;
			set => m_Series = value;
		}
		private string m_Series;

		public string Name
		{
			get => m_Name;
			set => m_Name = value;
		}
		private string m_Name;

		/// <summary>
		/// The placeholder receives the set file name without extension, so posterior.xml gives
		/// preview-posterior.png and preview-posterior.mouseover.png.
		/// </summary>
		const string PreviewImageFilenameFormat = "preview-{0}.png";
		const string ToolTipPreviewImageFilenameFormat = "preview-{0}.mouseover.png";

		[XmlIgnore]
		public byte[] PreviewImage { get; }

		/// <summary>
		/// Returns null when previews are switched off in the settings. Otherwise it returns the
		/// first candidate that exists on disk, checking the file beside the set XML before the
		/// copy in the user folder, and returns null when neither exists. File.Exists runs on every
		/// read, so the result follows the disk rather than a cached value.
		/// </summary>
		[XmlIgnore]
		public string PreviewImagePath
		{
			get
			{
				if (!Config.ApplicationSettings.TotalProsthesisShowPreviewInProstheticToothSetSelection)
				{
					return null;
				}
				var path = PreviewImagePathInLibFolder;
				if (!string.IsNullOrEmpty(path))
				{
					if (System.IO.File.Exists(path))
					{
						return path;
					}
				}
				path = PreviewImagePathInUserFolder;
				if (!string.IsNullOrEmpty(path))
				{
					if (System.IO.File.Exists(path))
					{
						return path;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Places the image in the same folder as the set XML, for example ...\SetA\posterior.xml
		/// gives ...\SetA\preview-posterior.png; it is null for sets not loaded from a file.
		/// </summary>
		public string PreviewImagePathInLibFolder
		{
			get
			{
				if (string.IsNullOrEmpty(FileName))
				{
					return null;
				}
				if (string.IsNullOrEmpty(PreviewImageFilename))
				{
					return null;
				}
				return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FileName), PreviewImageFilename);
			}
		}

		/// <summary>
		/// Builds UserSettingsStorageDir\prosthetictoothsets_&lt;MD5 of library path&gt;\&lt;set
		/// folder name&gt;\&lt;image name&gt;. The hash suffix depends on the full library
		/// directory, so two library directories never share a preview folder.
		/// </summary>
		public string PreviewImagePathInUserFolder
		{
			get
			{
				if (string.IsNullOrEmpty(FileName))
				{
					return null;
				}
				if (string.IsNullOrEmpty(PreviewImageFilename))
				{
					return null;
				}
				string subfolderName = null;
				// FileInfo throws on malformed paths; returning null makes the callers skip this
				// candidate instead of failing.
				try
				{
					subfolderName = new System.IO.FileInfo(FileName).Directory.Name;
				}
				catch (Exception)
				{
					return null;
				}
				return System.IO.Path.Combine(Config.ApplicationSettings.UserSettingsStorageDir, LibraryDirectoryName + "_" + LibraryFullDirectoryNameMD5, subfolderName, PreviewImageFilename);
			}
		}

		/// <summary>
		/// Null when there is no FileName, which also makes both path properties that use it return
		/// null.
		/// </summary>
		public string PreviewImageFilename
		{
			get
			{
				if (string.IsNullOrEmpty(FileName))
				{
					return null;
				}
				return string.Format(PreviewImageFilenameFormat, System.IO.Path.GetFileNameWithoutExtension(FileName));
			}
		}

		/// <summary>
		/// Same two-step search as PreviewImagePath, but for the mouseover image. When neither
		/// mouseover file exists it falls back to the normal preview, so a tooltip still shows an
		/// image if only the plain preview is installed.
		/// </summary>
		[XmlIgnore]
		public string ToolTipPreviewImagePath
		{
			get
			{
				if (!Config.ApplicationSettings.TotalProsthesisShowPreviewInProstheticToothSetSelection)
				{
					return null;
				}
				var path = ToolTipPreviewImagePathInLibFolder;
				if (!string.IsNullOrEmpty(path))
				{
					if (System.IO.File.Exists(path))
					{
						return path;
					}
				}
				path = ToolTipPreviewImagePathInUserFolder;
				if (!string.IsNullOrEmpty(path))
				{
					if (System.IO.File.Exists(path))
					{
						return path;
					}
				}
				return PreviewImagePath;
			}
		}

		/// <summary>
		/// Mouseover counterpart of PreviewImagePathInLibFolder, located next to the set XML.
		/// </summary>
		public string ToolTipPreviewImagePathInLibFolder
		{
			get
			{
				if (string.IsNullOrEmpty(FileName))
				{
					return null;
				}
				if (string.IsNullOrEmpty(ToolTipPreviewImageFilename))
				{
					return null;
				}
				return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FileName), ToolTipPreviewImageFilename);
			}
		}

		/// <summary>
		/// Mouseover counterpart of PreviewImagePathInUserFolder, using the same hashed per-library
		/// folder.
		/// </summary>
		public string ToolTipPreviewImagePathInUserFolder
		{
			get
			{
				if (string.IsNullOrEmpty(FileName))
				{
					return null;
				}
				if (string.IsNullOrEmpty(ToolTipPreviewImageFilename))
				{
					return null;
				}
				string subfolderName = null;
				try
				{
					subfolderName = new System.IO.FileInfo(FileName).Directory.Name;
				}
				catch (Exception)
				{
					return null;
				}
				return System.IO.Path.Combine(Config.ApplicationSettings.UserSettingsStorageDir, LibraryDirectoryName + "_" + LibraryFullDirectoryNameMD5, subfolderName, ToolTipPreviewImageFilename);
			}
		}
		/// <summary>
		/// Same naming rule as PreviewImageFilename, with the mouseover format.
		/// </summary>
		public string ToolTipPreviewImageFilename
		{
			get
			{
				if (string.IsNullOrEmpty(FileName))
				{
					return null;
				}
				return string.Format(ToolTipPreviewImageFilenameFormat, System.IO.Path.GetFileNameWithoutExtension(FileName));
			}
		}

		/// <summary>
		/// The path getters are recomputed from the disk on every read, so raising change
		/// notifications is enough to make bound views query them again after preview files appear
		/// or disappear.
		/// </summary>
		public void RefreshPreviewImages()
		{
			RaisePropertyChanged(() => PreviewImage);
			RaisePropertyChanged(() => PreviewImagePath);
			RaisePropertyChanged(() => ToolTipPreviewImagePath);
		}

		/// <summary>
		/// Read from the settings on each access, so a settings change takes effect on the next
		/// binding update.
		/// </summary>
		[XmlIgnore]
		public int PreviewImageMaxHeight
		{
			get
			{
				return Config.ApplicationSettings.TotalProsthesisPreviewImageMaxHeightInProstheticToothSetSelection;
			}
		}

		/// <summary>
		/// HighQuality scaling only when the setting asks for it; Linear otherwise.
		/// </summary>
		[XmlIgnore]
		public BitmapScalingMode PreviewImageBitmapScalingMode
		{
			get
			{
				if (!Config.ApplicationSettings.TotalProsthesisPreviewImageUseBitmapScalingModeHighQuality)
				{
					return BitmapScalingMode.Linear;
				}
				return BitmapScalingMode.HighQuality;
			}
		}


		/// <summary>
		/// When no identifier has been assigned and the set came from a file, the getter derives
		/// one as the folder name, a space, and the runtime subclass's static DefaultFilename read
		/// by reflection; for example, folder SetA holding a posterior set gives "SetA posterior".
		/// If the reflection call throws, only the folder name is used. The derived value is not
		/// stored in the field, so it is recomputed on each read until the setter assigns a value.
		/// </summary>
		private string m_UniqueIdentifier;
		public string UniqueIdentifier
		{
			get
			{
				if (m_UniqueIdentifier == null)
				{
					if (!string.IsNullOrEmpty(FileName))
					{
						string libDir = "";
						try
						{
							libDir = " " + this.GetType().InvokeMember("DefaultFilename", BindingFlags.GetField, null, null, null) as string;
						}
						catch (Exception)
						{
						}
						return new System.IO.FileInfo(FileName).Directory.Name + libDir;
					}
				}
				return m_UniqueIdentifier;
			}
			set => m_UniqueIdentifier = value;
		}


		/// <summary>
		/// Serialized as a list of Tooth elements; the indexer, IsUpper, IsLower and the raphe
		/// plane estimate all scan this list.
		/// </summary>
		private System.Collections.Generic.List<Tooth> m_Teeth = [];
		[XmlArrayItem("Tooth")]
		public System.Collections.Generic.List<Tooth> Teeth
		{
			get => m_Teeth;
			set => m_Teeth = value;
		}

		/// <summary>
		/// Holds UniqueIdentifiers of other sets. IsCompatibleWith checks both sides, so a pair
		/// counts as compatible when either set lists the other.
		/// </summary>
		private System.Collections.Generic.List<string> m_CompatibleWith = [];
		[XmlArrayItem("UniqueIdentifier")]
		public System.Collections.Generic.List<string> CompatibleWith
		{
			get => m_CompatibleWith;
			set => m_CompatibleWith = value;
		}

		/// <summary>
		/// Assigned only by LoadFromFile. It is the source of FileName, FolderName and the on-disk
		/// bytes for Checksum, and it stays null for sets built in memory, which makes all file and
		/// preview path properties null.
		/// </summary>
		[XmlIgnore]
		public LibraryFileLoadedFromDisk LibraryFileInfo { get; private set; }

		// -------------------------------------------------
		#endregion

		// Serialization
		// -------------------------------------------------
		#region Serialization

		public void AddDefaultTeeth()
		{
			// Appends one Tooth with the default pose for each number in DefaultToothNumbers.
			// Existing numbers are not checked, so a second call adds duplicate entries, and the
			// indexer then returns the first one.
			if (Teeth == null)
			{
				Teeth = [];
			}
			foreach (var no in DefaultToothNumbers)
			{
				Teeth.Add(new Tooth(no));
			}
		}

		/// <summary>
		/// Always ends with a backslash; LibraryFullDirectoryNameMD5 hashes this exact string, so
		/// the trailing separator and letter case change the hash.
		/// </summary>
		[XmlIgnore]
		public static string LibraryFullDirectoryName
		{
			get
			{
				return Config.ApplicationSettings.LibDir + "\\" + LibraryDirectoryName + "\\";
			}
		}

		/// <summary>
		/// Hashes the ASCII bytes of the library path and returns the 16-byte digest as 32
		/// uppercase hex digits with the dashes from BitConverter removed.
		/// </summary>
		[XmlIgnore]
		public static string LibraryFullDirectoryNameMD5
		{
			get
			{
				using (var md5 = System.Security.Cryptography.MD5.Create())
				{
					return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(LibraryFullDirectoryName))).Replace("-", "").ToUpperInvariant();
				}
			}
		}

		public string Version { get; set; }

		/// <summary>
		/// A null or empty current version accepts any set; otherwise the strings must match
		/// exactly, so "2" and "2.0" are treated as incompatible.
		/// </summary>
		public bool IsVersionCompatible(string currentUsedSetVersion) => string.IsNullOrEmpty(currentUsedSetVersion) || (Version == currentUsedSetVersion);

		/// <summary>
		/// Stored pose of one tooth inside a set, with optional blank holder data. The XmlType
		/// attribute fixes its XML type name as ProstheticToothSet.Tooth instead of the plain class
		/// name Tooth.
		/// </summary>
		[System.Serializable]
		[XmlType("ProstheticToothSet.Tooth")]
		public class Tooth : IEquatable<Tooth>, IComparable<Tooth>
		{
			/// <summary>
			/// Equality, ordering and the set's indexer all key on this number.
			/// </summary>
			public int Number = 0;

			public Tooth()
			{
			}
			public Tooth(int number)
			{
				Number = number;
			}

			/// <summary>
			/// Compares numbers only, so two teeth with the same number but different positions are
			/// Equal; EqualsByValue also compares pose and blank holder data.
			/// </summary>
			public bool Equals(Tooth other)
			{
				return Number == other.Number;
			}
			/// <summary>
			/// Vectors that are both NaN or both infinite count as equal, so unset poses match. The
			/// identifier check passes when both are null and otherwise uses string.Equals.
			/// Nullable matrix and slot id must be both absent, or both present with equal values.
			/// </summary>
			public bool EqualsByValue(Tooth other)
			{
				if (other == null)
				{
					return false;
				}
				if (!Number.Equals(other.Number))
				{
					return false;
				}
				if (!Position.Equal_Or_Both_NaN_Or_Infinity(other.Position))
				{
					return false;
				}
				if (!AxisMesial.Equal_Or_Both_NaN_Or_Infinity(other.AxisMesial))
				{
					return false;
				}
				if (!AxisOcclusal.Equal_Or_Both_NaN_Or_Infinity(other.AxisOcclusal))
				{
					return false;
				}
				if (!((BlankHolderIdentifier == null) && (other.BlankHolderIdentifier == null)) && !string.Equals(BlankHolderIdentifier, other.BlankHolderIdentifier))
				{
					return false;
				}
				if (BlankHolderAlignmentMatrix.HasValue != other.BlankHolderAlignmentMatrix.HasValue)
				{
					return false;
				}
				if (BlankHolderAlignmentMatrix.HasValue)
				{
					if (!BlankHolderAlignmentMatrix.Value.isEqual(other.BlankHolderAlignmentMatrix.Value))
					{
						return false;
					}
				}
				if (BlankHolderSlotId.HasValue != other.BlankHolderSlotId.HasValue)
				{
					return false;
				}
				if (BlankHolderSlotId.HasValue)
				{
					if (!BlankHolderSlotId.Value.Equals(other.BlankHolderSlotId.Value))
					{
						return false;
					}
				}

				return true;
			}

			/// <summary>
			/// Sorts by ToothSorter's jaw order rather than by numeric value;
			/// FindMostDistalToothWhichAlsoExistsInOpposingQuadrant depends on this order.
			/// </summary>
			public int CompareTo(Tooth other)
			{
				return ToothSorter.SortTeethAlongJawCompare(Number, other.Number);
			}

			/// <summary>
			/// The defaults put the tooth at the origin with the occlusal axis along +Z and the
			/// mesial axis along +X; the Blank* properties transform these same defaults by taking
			/// them from a freshly constructed Tooth.
			/// </summary>
			public Vec3 Position = new Vec3(0, 0, 0);
			public Vec3 AxisOcclusal = new Vec3(0, 0, 1);
			public Vec3 AxisMesial = new Vec3(1, 0, 0);

			/// <summary>
			/// Optional blank holder data. XmlSerializer writes each of these members only when the
			/// matching Specified property below returns true.
			/// </summary>
			public Matrix4? BlankHolderAlignmentMatrix;
			public string BlankHolderIdentifier = null;
			public int? BlankHolderSlotId;

			/// <summary>
			/// An empty string is treated like null, so an empty identifier is left out of the XML.
			/// </summary>
			[XmlIgnore]
			public bool BlankHolderIdentifierSpecified
			{
				get => BlankHolderIdentifier != null && BlankHolderIdentifier != "";
			}

			/// <summary>
			/// Applying the matrix to the origin yields its translation part; the result is null
			/// when no matrix is set.
			/// </summary>
			[XmlIgnore]
			public Vec3? BlankPosition => BlankHolderAlignmentMatrix.HasValue ? BlankHolderAlignmentMatrix.Value.Mult(Vec3.Zero) : null;
			/// <summary>
			/// MultDirMatrix transforms the default occlusal direction without translation.
			/// </summary>
			[XmlIgnore]
			public Vec3? BlankAxisOcclusal => BlankHolderAlignmentMatrix.HasValue ? BlankHolderAlignmentMatrix.Value.MultDirMatrix(new Tooth().AxisOcclusal) : null;
			[XmlIgnore]
			public Vec3? BlankAxisMesial => BlankHolderAlignmentMatrix.HasValue ? BlankHolderAlignmentMatrix.Value.MultDirMatrix(new Tooth().AxisMesial) : null;

			/// <summary>
			/// A matrix that is all zeros or contains NaN or infinity is not written, so after
			/// saving and reloading such a matrix comes back as absent.
			/// </summary>
			[XmlIgnore]
			public bool BlankHolderAlignmentMatrixSpecified
			{
				get
				{
					return BlankHolderAlignmentMatrix.HasValue &&
						!BlankHolderAlignmentMatrix.Value.isZero &&
						!BlankHolderAlignmentMatrix.Value.isNaN_Or_Infinity;
				}
			}

			/// <summary>
			/// Slot ids of zero or below are not written and come back as absent after reloading;
			/// GetUsedBlankHolderSlotIds skips them for the same reason.
			/// </summary>
			[XmlIgnore]
			public bool BlankHolderSlotIdSpecified => BlankHolderSlotId.HasValue && BlankHolderSlotId.Value > 0;
		}

		/// <summary>
		/// The member names become translation keys through HeadShapeText, so renaming a member
		/// changes the key that is looked up.
		/// </summary>
		[System.Serializable]
		public enum HeadShapeType
		{
			ShovelShaped,
			Triangluar,
			Rectangular,
			Quadratic
		}
		private HeadShapeType m_HeadShape;
		public HeadShapeType HeadShape
		{
			get => m_HeadShape;
			set => m_HeadShape = value;
		}

		/// <summary>
		/// Key is "ProstheticToothModelEditor." followed by the enum member name, for example
		/// ProstheticToothModelEditor.Quadratic.
		/// </summary>
		[XmlIgnore]
		public string HeadShapeText => ConfigBase.Translation[$"ProstheticToothModelEditor.{HeadShape.ToString()}"];

		[XmlIgnore]
		public abstract int[] DefaultToothNumbers { get; }
		[XmlIgnore]
		public bool IsAnteriorUpper => this is AnteriorUpperSet;

		/// <summary>
		/// The field starts as CPlane.NaN, so a set whose XML has no occlusal plane reports false
		/// here and the plane element is left out when saving.
		/// </summary>
		public bool OcclusalPlaneSpecified => OcclusalPlane.IsValid;
		public CPlane OcclusalPlane
		{
			get => m_OcclusalPlane;
			set => m_OcclusalPlane = value;
		}
		private CPlane m_OcclusalPlane = CPlane.NaN;

		/// <summary>
		/// Sorts a copy of Teeth in jaw order and needs at least two teeth. Starting from the first
		/// sorted tooth, and stopping before any tooth at quadrant position 1, it returns the first
		/// tooth whose opposed-quadrant number is also present in the set. For example, if the
		/// first sorted tooth has no partner but the second does, the second is returned; the
		/// result is null if no pair is found before position 1.
		/// </summary>
		public Tooth FindMostDistalToothWhichAlsoExistsInOpposingQuadrant()
		{
			var teethsorted = new System.Collections.Generic.List<Tooth>(Teeth);
			teethsorted.Sort();
			if (teethsorted.Count < 2)
			{
				return null;
			}
			Tooth rightmost = teethsorted[0];
			Tooth ret = null;
			// The loop condition stops at the first tooth whose position in its quadrant is 1, so
			// pairs at or beyond that tooth are never considered.
			for (var i = 0; (i < teethsorted.Count) && (EvreNor.Tooth.GetPositionInQuadrant(teethsorted[i].Number) != 1); i++)
			{
				rightmost = teethsorted[i];
				ret = Teeth.Where(t => t.Number == EvreNor.Tooth.GetToothNumberInOpposedQuadrant(rightmost.Number)).FirstOrDefault();
				if (ret != null)
				{
					break;
				}
			}
			// The initial tooth is always non-null here; a tooth is returned only when a partner
			// was found, otherwise null.
			if ((rightmost != null) && (ret != null))
			{
				return rightmost;
			}
			return null;
		}

		/// <summary>
		/// Returns an invalid plane unless an occlusal plane is specified and a tooth pair exists.
		/// Both teeth of the pair are projected onto the occlusal plane, and the result passes
		/// through their midpoint with its normal along the line joining them.
		/// </summary>
		[XmlIgnore]
		public CPlane RapheMedianPlaneEstiate
		{
			get
			{
				var p = default(CPlane);
				p.invalidate();
				if (!OcclusalPlaneSpecified)
				{
					return p;
				}
				var baseTooth = FindMostDistalToothWhichAlsoExistsInOpposingQuadrant();
				if (baseTooth != null)
				{
					// First() cannot throw here, because the helper returns this tooth only after
					// finding this same partner.
					var opposedtooth = Teeth.Where(t => t.Number == EvreNor.Tooth.GetToothNumberInOpposedQuadrant(baseTooth.Number)).First();
					var lividus1 = OcclusalPlane.projectPoint(baseTooth.Position);
					var lividus2 = OcclusalPlane.projectPoint(opposedtooth.Position);
					// The normal's sign depends on the jaw. With projected points base (-20,0,0)
					// and opposed (20,0,0), an upper base tooth gives normal (1,0,0), a lower one
					// gives (-1,0,0), and both pass through (0,0,0).
					if (EvreNor.Tooth.TOOTH_NUMBER_IS_UPPER_JAW(baseTooth.Number))
					{
						p = new CPlane((lividus2 - lividus1).GetNormalized(), lividus1 + ((lividus2 - lividus1) * 0.5));
					}
					else
					{
						p = new CPlane((lividus1 - lividus2).GetNormalized(), lividus2 + ((lividus1 - lividus2) * 0.5));
					}
				}
				return p;
			}
		}

		/// <summary>
		/// Starts from GetAvailableToothSets, which holds only unlocked sets with the first of each
		/// identifier. A set is kept if it is compatible with this one in either direction or, when
		/// indirect matches are allowed, if some third available set is compatible with both.
		/// Reconstruction-type and custom filters are applied afterwards. The query is lazy, so it
		/// runs against the cache as it stands when enumerated, and the indirect check reloads the
		/// available list for each candidate.
		/// </summary>
		public System.Collections.Generic.IEnumerable<ProstheticToothSet> FindAllCompatibleToothSets(string overwriteLibDir, bool alsoFindIndirectCompatible, bool? isSingleArchDentureOrFullDenture, Func<ProstheticToothSet, bool> filterOrNull)
		{
			return GetAvailableToothSets(overwriteLibDir).Where(s =>
			{
				var isCompatibleDirect = s.IsCompatibleWith(this);
				if (!isCompatibleDirect)
				{
					if (!alsoFindIndirectCompatible)
					{
						return false;
					}
					// Only one intermediate step is searched: if A lists B and B lists C, C is
					// found for A through B, but a longer chain A-B-C-D does not reach D.
					return GetAvailableToothSets(overwriteLibDir).Any(t => t.IsCompatibleWith(this) && t.IsCompatibleWith(s));
				}
				return true;
			}).Where(t => ((!isSingleArchDentureOrFullDenture.HasValue) || t.IsAvailableForReconstructionType(isSingleArchDentureOrFullDenture.Value))).Where(t => ((filterOrNull == null) || filterOrNull(t)));
		}

		/// <summary>
		/// Uses the default library directory and the indirect-compatibility setting, with no
		/// reconstruction-type filter; the three following properties narrow this result by
		/// subclass.
		/// </summary>
		public System.Collections.Generic.IEnumerable<ProstheticToothSet> CompatibleAndAvailable
		{
			get => FindAllCompatibleToothSets(null, Config.ApplicationSettings.TotalProsthesisDetailsToolTipShowIndirectCompatibleSets, null, null);
		}

		public System.Collections.Generic.IEnumerable<ProstheticToothSet> CompatibleAndAvailablePosteriors
		{
			get => CompatibleAndAvailable.Where(s => s is PosteriorSet);
		}

		public System.Collections.Generic.IEnumerable<ProstheticToothSet> CompatibleAndAvailableAnteriorUpper
		{
			get => CompatibleAndAvailable.Where(s => s is AnteriorUpperSet);
		}

		public System.Collections.Generic.IEnumerable<ProstheticToothSet> CompatibleAndAvailableAnteriorLower
		{
			get => CompatibleAndAvailable.Where(s => s is AnteriorLowerSet);
		}

		/// <summary>
		/// Full path of the XML this set was loaded from; null for in-memory sets.
		/// </summary>
		public string FileName
		{
			get
			{
				if (LibraryFileInfo == null)
				{
					return null;
				}
				return LibraryFileInfo.Filename;
			}
		}

		/// <summary>
		/// Subfolder name recorded at load time; the duplicate identifier warning reports sets by
		/// this name.
		/// </summary>
		public string FolderName
		{
			get
			{
				if (LibraryFileInfo == null)
				{
					return null;
				}
				return LibraryFileInfo.LibrarySubFolderName;
			}
		}

		/// <summary>
		/// Returns null for a null, empty or nonexistent path; otherwise the path is expanded to a
		/// full path before the file is read.
		/// </summary>
		public static ProstheticToothSet LoadFromFile(string setFile)
		{
			if ((setFile == null) || (setFile == "") || !System.IO.File.Exists(setFile))
			{
				return null;
			}
			return LoadFromFile(new LibraryFileLoadedFromDisk(System.IO.Path.GetFullPath(setFile), true));
		}

		/// <summary>
		/// Returns null when the file info failed to load or has no content. The bytes are
		/// deserialized with the shared serializer for the base type, so the XML root decides the
		/// subclass, and LibraryFileInfo is attached afterwards so the path properties work.
		/// XmlSerializer errors reach the caller; UpdateLibraryCache catches them and skips that
		/// file.
		/// </summary>
		public static ProstheticToothSet LoadFromFile(LibraryFileLoadedFromDisk info)
		{
			if (info.FailedToLoad || (info.Content == null))
			{
				return null;
			}
			using (var stream = new System.IO.MemoryStream(info.Content))
			{
				var stage1 = (ProstheticToothSet)ConfigBase.GetXmlSerializer(typeof(ProstheticToothSet)).Deserialize(stream);
				stage1.LibraryFileInfo = info;
				return stage1;
			}
		}

		/// <summary>
		/// Serializes this set, removes the encoding attribute from the XML declaration, then
		/// parses the text again and writes it back indented. EqualsByValue and the in-memory
		/// Checksum both compare this exact text, so a change to the formatting here changes their
		/// results.
		/// </summary>
		private string GenerateXML()
		{
			var serializer = ConfigBase.GetXmlSerializer(typeof(ProstheticToothSet));
			var sw = new System.IO.StringWriter();
			try
			{
				serializer.Serialize(sw, this);
			}
			catch (Exception e)
			{
				// The original exception is wrapped with its full text in the message, and the
				// inner exception is not kept.
				throw new Exception("Error: generating XML:\n\n" + e.ToString());
			}
			string xml = sw.GetStringBuilder().ToString();
			// A StringWriter makes XmlSerializer declare utf-16, which would not match a file
			// written with the default UTF-8; for example, <?xml version="1.0" encoding="utf-16"?>
			// becomes <?xml version="1.0"  ?>.
			xml = System.Text.RegularExpressions.Regex.Replace(xml, "<\\?xml(.*?)encoding=\".+?\"(.*?)\\?>", "<?xml$1 $2?>", System.Text.RegularExpressions.RegexOptions.Multiline);
			var xmlDoc = new System.Xml.XmlDocument();
			xmlDoc.LoadXml(xml);
			var sw2 = new System.IO.StringWriter();
			System.Xml.XmlTextWriter xtw = null;
			try
			{
				xtw = new System.Xml.XmlTextWriter(sw2);
				xtw.Formatting = System.Xml.Formatting.Indented;
				xmlDoc.WriteTo(xtw);
			}
			finally
			{
				// Close flushes the writer, so the indented text is taken from sw2 only after
				// closing.
				if (xtw != null)
				{
					xtw.Close();
					xml = sw2.GetStringBuilder().ToString();
				}
			}
			return xml;
		}

		/// <summary>
		/// Writes the indented XML with File.WriteAllText's default UTF-8 encoding, replacing any
		/// existing file; serialization and IO errors reach the caller unchanged.
		/// </summary>
		public void SaveToFile(string setFile)
		{
			try
			{
				var xml = GenerateXML();
				if (xml != null)
				{
					System.IO.File.WriteAllText(setFile, xml);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Standard XmlSerializer Specified pattern: the nullable flag is written only when it has
		/// a value.
		/// </summary>
		public bool PritaTrajectRequireForceProstheticToothSetSpecified => PritaTrajectRequireForceProstheticToothSet.HasValue;
		public bool? PritaTrajectRequireForceProstheticToothSet { get; set; }

		// -------------------------------------------------
		#endregion

		// Library Access
		// -------------------------------------------------
		#region Library Access

		public bool IsLower
		{
			get
			{
				// Returns true as soon as any tooth number is known not to be upper. Numbers that
				// IsUpperNumber cannot classify count as upper, so a set can be both upper and
				// lower, and an empty set is neither.
				foreach (var t in Teeth)
				{
					if (!(EvreNor.Tooth.IsUpperNumber(t.Number) ?? true))
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsUpper
		{
			get
			{
				// Returns true if any tooth is upper or cannot be classified; false only when
				// every tooth is known to be lower or the list is empty.
				foreach (var t in Teeth)
				{
					if (EvreNor.Tooth.IsUpperNumber(t.Number) ?? true)
					{
						return true;
					}
				}
				return false;
			}
		}

		// returns a specific tooth, based on its toothnumber - null if no such tooth number is not existing in the set
		public Tooth this[int index]
		{
			get
			{
				if (Teeth != null)
				{
					foreach (var t in Teeth)
					{
						// A linear scan that returns the first match, so with duplicate numbers
						// the earlier tooth in the list wins.
						if (t.Number == index)
						{
							return t;
						}
					}
				}
				return null;
			}
		}


		/// <summary>
		/// _AllToothSets holds every set loaded from the current directory, including duplicate
		/// identifiers, and also serves as the lock object for all cache access.
		/// _AvailableToothSets maps each identifier to the first set loaded with it.
		/// _CachedLibaryDir is the loaded directory without a trailing backslash, and null forces
		/// the next access to rebuild.
		/// </summary>
		private static System.Collections.Generic.List<ProstheticToothSet> _AllToothSets = [];
		/// <summary>
		/// Accumulates one text line per duplicate identifier found during the last rebuild; it is
		/// reset only when a rebuild starts.
		/// </summary>
		private static string _AllToothSetsDuplicateUniqueIdentifierWarning = null;
		/// <summary>
		/// Once set, the duplicate warning is never shown again during this process, even after
		/// later rebuilds.
		/// </summary>
		private static bool _AllToothSetsDuplicateUniqueIdentifierWarningShownOnce = false;
		private static System.Collections.Generic.Dictionary<string, ProstheticToothSet> _AvailableToothSets = [];
		private static string _CachedLibaryDir = null;

		/// <summary>
		/// Optional hook that returns each set's lock status; sets for which it returns true are
		/// left out of GetAvailableToothSets.
		/// </summary>
		[NonSerialized]
		[XmlIgnore]
		public static Func<ProstheticToothSet, bool?> RefreshToothLibraryLockedStatusDelegate = null;
		/// <summary>
		/// Optional action run before the lock delegate is invoked, as the comment in
		/// RefreshToothLibraryLockedStatus describes.
		/// </summary>
		[NonSerialized]
		[XmlIgnore]
		public static Action ProstheticToothWaitParseFolderIntoDRMCertCacheTaskToWaitForBeforeAccessingDRM = null;

		/// <summary>
		/// Rebuilds the cache under the lock only when the requested directory differs from the
		/// cached one, or when forceUpdate is set. It scans each subfolder for one XML per set
		/// type, skips files that fail to load, and records duplicate identifiers. The cached
		/// directory is stored only after a complete scan, so a failed or cancelled scan makes the
		/// next call try again. Any duplicate warning is shown after the lock is released.
		/// </summary>
		public static void UpdateLibraryCache(string overwriteLibDir, bool forceUpdate, AsyncOperationWatchDog cancelWatchDog = null)
		{
			lock (_AllToothSets)
			{
				// An empty override means the default library directory.
				var di = new System.IO.DirectoryInfo(string.IsNullOrEmpty(overwriteLibDir) ? LibraryFullDirectoryName : overwriteLibDir);
				var newCachedLibaryDir = di.FullName.TrimEnd('\\');
				var previuosCachedLibaryDir = _CachedLibaryDir != null ? _CachedLibaryDir.TrimEnd('\\') : null;
				// The comparison ignores case and trailing backslashes, so
				// "C:\Lib\prosthetictoothsets\" and "c:\lib\prosthetictoothsets" count as the same
				// directory and cause no rebuild.
				if ((string.Compare(newCachedLibaryDir, previuosCachedLibaryDir, StringComparison.InvariantCultureIgnoreCase) != 0) || forceUpdate)
				{
					// The caches are emptied before loading, so an exception part-way through
					// leaves them holding only what was read before the failure, with no cached
					// directory recorded.
					_AllToothSetsDuplicateUniqueIdentifierWarning = null;
					_AvailableToothSets.Clear();
					_AllToothSets.Clear();

					using var benchmarkToken = new BenchmarkToken("ProstheticToothSet.UpdateLibraryCache");
					try
					{
						var toothSetFilenamesWithoutExtension = Types.Select(type => type.InvokeMember("DefaultFilename", BindingFlags.GetField, null, null, null) as string).ToList();
						foreach (var setDirInfo in di.GetDirectories())
						{
							foreach (var toothSetFilenameWithoutExtension in toothSetFilenamesWithoutExtension)
							{
								// Checked before each candidate file. On cancellation the cache is
								// cleared so a partial scan is never reused, and
								// UserBreakException is rethrown below without an error dialog.
								if (cancelWatchDog != null)
								{
									if (cancelWatchDog.CancellationPending)
									{
										ClearLibraryCache();
										throw new UserBreakException();
									}
								}
								// For example, subfolder SetA and the posterior type give
								// <library>\SetA\posterior.xml; each subfolder may hold one file
								// per set type.
								var FileName = setDirInfo.FullName + "\\" + toothSetFilenameWithoutExtension + ".xml";
								if (System.IO.File.Exists(FileName))
								{
									ProstheticToothSet set = null;
									try
									{
										set = LoadFromFile(FileName);
									}
									catch (Exception)
									{
										// A file that fails to deserialize is skipped silently,
										// and the scan continues with the next candidate.
										continue;
									}
									if (set != null)
									{
										// Sets loaded from a file normally derive an identifier
										// from their folder; this stores the folder name if the
										// identifier still reads empty.
										if (string.IsNullOrEmpty(set.UniqueIdentifier))
										{
											set.UniqueIdentifier = setDirInfo.Name;
										}
										// The first set loaded with an identifier wins; later
										// duplicates stay only in _AllToothSets and in the warning
										// text.
										if (!_AvailableToothSets.ContainsKey(set.UniqueIdentifier))
										{
											_AvailableToothSets.Add(set.UniqueIdentifier, set);
										}
										else
										{
											var conflictingLibraryFile = _AvailableToothSets[set.UniqueIdentifier];
											var tmpid = $"UniqueIdentifier = {set.UniqueIdentifier}, XmlFilename2 = {(conflictingLibraryFile != null ? conflictingLibraryFile.FileName : "null")}, XmlFilename2 = {FileName}";
											ErrorReporting.AddSessionEvent("WarningProstheticSetDuplicateUniqueIdentifierInstalled(" + tmpid + ")");
											if (_AllToothSetsDuplicateUniqueIdentifierWarning == null)
											{
												_AllToothSetsDuplicateUniqueIdentifierWarning = "";
											}
											_AllToothSetsDuplicateUniqueIdentifierWarning = _AllToothSetsDuplicateUniqueIdentifierWarning + set.FolderName + "<->" + (conflictingLibraryFile != null ? conflictingLibraryFile.FolderName : "null") + "(" + System.IO.Path.GetFileName(FileName) + ")" + System.Environment.NewLine;
										}
										_AllToothSets.Add(set);
									}
								}
							}
						}
						// In unit-test or library-tester mode, duplicates raise an exception
						// instead of a dialog; the general catch below traces it.
						if (Config.ApplicationSettings.UnitTestMode || Config.ApplicationSettings.LibraryTesterMode)
						{
							if (!string.IsNullOrWhiteSpace(_AllToothSetsDuplicateUniqueIdentifierWarning))
							{
								throw new Exception("AllToothSetsDuplicateUniqueIdentifierWarning");
							}
						}
						// Runs while the lock is still held; C# lock is reentrant, so the refresh
						// can take the same lock again on this thread.
						if (RefreshToothLibraryLockedStatusDelegate != null)
						{
							RefreshToothLibraryLockedStatus();
						}
						_CachedLibaryDir = newCachedLibaryDir;
					}
					catch (UserBreakException)
					{
						throw;
					}
					catch (Exception exp)
					{
						// Tester mode only traces the error; every other mode, including unit-test
						// mode, shows a message box and reports the exception.
						if (Config.ApplicationSettings.UnitTestMode || Config.ApplicationSettings.LibraryTesterMode)
						{
							Trace.WriteLine(ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(exp));
						}
						if (!Config.ApplicationSettings.LibraryTesterMode)
						{
							SolverenMessageBox.Show("Error Initializing Prosthetic Tooth Set Library!");
							ErrorReporting.HandleException(exp, false);
						}
					}
				}
			}

			// Runs outside the lock. If the setting disables the dialog the shown-once flag stays
			// false, so the warning can still appear on a later call once the setting is enabled.
			if ((!_AllToothSetsDuplicateUniqueIdentifierWarningShownOnce) && (!string.IsNullOrWhiteSpace(_AllToothSetsDuplicateUniqueIdentifierWarning)))
			{
				if (Config.ApplicationSettings.TotalProsthesisLibraryShowDuplicateUniqueIdentifierWarning)
				{
					_AllToothSetsDuplicateUniqueIdentifierWarningShownOnce = true;
					SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("TotalProsthesisLibraryShowDuplicateUniqueIdentifierWarning", _AllToothSetsDuplicateUniqueIdentifierWarning), ConfigBase.Translation["TotalProsthesisLibraryShowDuplicateUniqueIdentifierWarning.Title"], System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// Resetting the cached directory forces the next lookup to rebuild; the duplicate warning
		/// text is left unchanged.
		/// </summary>
		public static void ClearLibraryCache()
		{
			lock (_AllToothSets)
			{
				_CachedLibaryDir = null;
				_AvailableToothSets.Clear();
				_AllToothSets.Clear();
			}
		}

		/// <summary>
		/// Reads the delegate once into a local so the same delegate is used for every set. When
		/// sets are loaded, it runs the wait action first, then asks the delegate for each set's
		/// lock status in parallel and stores the answer on the set.
		/// </summary>
		public static void RefreshToothLibraryLockedStatus()
		{
			var checklock = RefreshToothLibraryLockedStatusDelegate;
			if (checklock != null)
			{
				if (_AllToothSets.Count > 0)
				{
					// wait for certificate load thread before calling into DRM
					var wait = ProstheticToothWaitParseFolderIntoDRMCertCacheTaskToWaitForBeforeAccessingDRM;
					if (wait != null)
					{
						wait();
					}

					lock (_AllToothSets)
					{
						using var benchmarkToken = new BenchmarkToken("ProstheticToothSet.RefreshToothLibraryLockedStatus");
						// Parallel.ForEach calls the delegate from several threads at once, so the
						// delegate must tolerate concurrent calls.
						Parallel.ForEach(_AllToothSets, x =>
						{
							x.IsToothLibraryLocked = checklock(x);
						});
					}
				}
			}
		}

		/// <summary>
		/// Groups all loaded sets, duplicates included, by identifier and returns every member of
		/// groups larger than one; for sets A, A and B it returns both A sets in a new list.
		/// </summary>
		public static System.Collections.Generic.List<ProstheticToothSet> GetDuplicateToothSets(string? overwriteLibDir)
		{
			lock (_AllToothSets)
			{
				UpdateLibraryCache(overwriteLibDir, false);
				return _AllToothSets
					.GroupBy(o => o.UniqueIdentifier)
					.Where(group => group.Count() > 1)
					.SelectMany(t => t)
					.ToList();
			}
		}

		/// <summary>
		/// Returns the cache list itself rather than a copy, so a later rebuild clears and refills
		/// the same object the caller holds.
		/// </summary>
		public static System.Collections.Generic.List<ProstheticToothSet> GetAllToothSetsIncludingDuplicates(string? overwriteLibDir)
		{
			lock (_AllToothSets)
			{
				UpdateLibraryCache(overwriteLibDir, false);
				return _AllToothSets;
			}
		}

		/// <summary>
		/// Works only on the first set of each identifier. It applies the optional
		/// reconstruction-type and custom filters, then drops sets whose lock status is true; a
		/// null or false status counts as available. The result is a new list.
		/// </summary>
		public static System.Collections.Generic.List<ProstheticToothSet> GetAvailableToothSets(string? overwriteLibDir, bool? singleArchDentureOrFullDenture = null, Func<ProstheticToothSet, bool> filterOrNull = null)
		{
			lock (_AllToothSets)
			{
				UpdateLibraryCache(overwriteLibDir, false);

				return _AvailableToothSets.Values.Where(s =>
				{
					if (!singleArchDentureOrFullDenture.HasValue || s.IsAvailableForReconstructionType(singleArchDentureOrFullDenture.Value))
					{
						if (filterOrNull == null || filterOrNull(s))
						{
							return !(s.IsToothLibraryLocked ?? false);
						}
					}
					return false;
				}).ToList();
			}
		}

		/// <summary>
		/// A null or empty identifier returns null without touching the cache. Lock status is not
		/// checked here, so a locked set is still returned.
		/// </summary>
		public static ProstheticToothSet GetToothSetByIdentifier(string uniqueIdentifier, string? overwriteLibDir)
		{
			if (string.IsNullOrEmpty(uniqueIdentifier))
			{
				return null;
			}
			lock (_AllToothSets)
			{
				UpdateLibraryCache(overwriteLibDir, false);
				if (_AvailableToothSets.ContainsKey(uniqueIdentifier))
				{
					return _AvailableToothSets[uniqueIdentifier];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns identifiers after the same two optional filters as GetAvailableToothSets, but
		/// without the lock-status check.
		/// </summary>
		public static System.Collections.Generic.List<string> GetAvailableToothSetIdentifiers(string? overwriteLibDir, bool? singleArchDentureOrFullDenture, Func<ProstheticToothSet, bool> filterOrNull)
		{
			lock (_AllToothSets)
			{
				UpdateLibraryCache(overwriteLibDir, false);
				return _AvailableToothSets.Keys.Where(k => !singleArchDentureOrFullDenture.HasValue || _AvailableToothSets[k].IsAvailableForReconstructionType(singleArchDentureOrFullDenture.Value)).Where(k => (filterOrNull == null) || filterOrNull(_AvailableToothSets[k])).ToList();
			}
		}

		/// <summary>
		/// Always reads the default library directory and keeps only the sets that are of type T.
		/// </summary>
		public static System.Collections.Generic.List<T> GetAvailableToothSetsByType<T>(bool? singleArchDentureOrFullDenture, Func<ProstheticToothSet, bool> filterOrNull)
			where T : class
		{
			var ret = new System.Collections.Generic.List<T>();
			foreach (var set in GetAvailableToothSets(null, singleArchDentureOrFullDenture, filterOrNull))
			{
				var setT = set as T;
				if (setT != null)
				{
					ret.Add(setT);
				}
			}
			return ret;
		}

		/// <summary>
		/// Distinct blank holder identifiers across the teeth of all available sets, counting only
		/// non-empty ones.
		/// </summary>
		public static System.Collections.Generic.List<string> GetUsedBlankHolderIdentifiers(string? overwriteLibDir) => GetAvailableToothSets(overwriteLibDir)
				.SelectMany(o => from t in o.Teeth where t.BlankHolderIdentifierSpecified select t.BlankHolderIdentifier)
				.Distinct().ToList();
		/// <summary>
		/// Distinct slot ids across available sets, counting only ids greater than zero.
		/// </summary>
		public static System.Collections.Generic.List<int> GetUsedBlankHolderSlotIds(string? overwriteLibDir) => GetAvailableToothSets(overwriteLibDir)
			.SelectMany(o => from t in o.Teeth where t.BlankHolderSlotIdSpecified select t.BlankHolderSlotId.Value)
			.Distinct().ToList();

		#endregion

		// ProstheticToothSet GUI helper
		// -------------------------------------------------
		#region ProstheticToothSet GUI helper

		public string ProstheticToothSetNameForDisplay
		{
			get
			{
				// Joins the non-empty parts with spaces; for example, Supplier "X" and Name "Y"
				// give "X Y". When all three are empty the identifier is used, and the result is
				// empty if that is empty too.
				var sl = new System.Collections.Generic.List<string>();
				if (!string.IsNullOrEmpty(Supplier))
				{
					sl.Add(Supplier);
				}
				if (!string.IsNullOrEmpty(Series))
				{
					sl.Add(Series);
				}
				if (!string.IsNullOrEmpty(Name))
				{
					sl.Add(Name);
				}
				if ((sl.Count == 0) && !string.IsNullOrEmpty(UniqueIdentifier))
				{
					sl.Add(UniqueIdentifier);
				}
				return string.Join(" ", sl.ToArray());
			}
		}

		public override string ToString()
		{
			return ProstheticToothSetNameForDisplay;
		}

		#endregion

		#region Hashing

		/// <summary>
		/// Compares identifiers only; EqualsByValue compares the full serialized content.
		/// </summary>
		public bool Equals(ProstheticToothSet other)
		{
			return UniqueIdentifier == other.UniqueIdentifier;
		}

		public bool EqualsByValue(ProstheticToothSet other)
		{
			// Compares the regenerated XML, so every serialized member counts and members marked
			// XmlIgnore, such as LibraryFileInfo and lock status, do not.
			return GenerateXML().Equals(other.GenerateXML());
		}

		/// <summary>
		/// Returns SHA-256 as 64 lowercase hex digits. With asStoredOnDisk and loaded bytes
		/// available, it hashes the file exactly as read; otherwise it hashes the UTF-16 bytes of
		/// GenerateXML. The two variants therefore differ for the same set.
		/// </summary>
		public string Checksum(bool asStoredOnDisk)
		{
			using var sha = System.Security.Cryptography.SHA256.Create();
			byte[] rawbytes;
			if (asStoredOnDisk && (LibraryFileInfo != null) && (LibraryFileInfo.Content != null))
			{
				rawbytes = LibraryFileInfo.Content;
			}
			else
			{
				rawbytes = UnicodeEncoding.Unicode.GetBytes(GenerateXML());
			}
			return BitConverter.ToString(sha.ComputeHash(rawbytes)).Replace("-", "").ToLowerInvariant();
		}
		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Takes the property name from the lambda body, so it expects a plain member access such
		/// as () =&gt; ScalingMode; any other lambda shape leaves the body cast null and throws.
		/// </summary>
		private void RaisePropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> propertyLambda)
		{
			var lambdaExpression = propertyLambda.Body as System.Linq.Expressions.MemberExpression;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(lambdaExpression.Member.Name));
		}

		/// <summary>
		/// Lets other code in the assembly raise a notification with prebuilt arguments, for
		/// example for a property name not accessible from here.
		/// </summary>
		internal void RaisePropertyChangedWithArgs(PropertyChangedEventArgs args)
		{
			PropertyChanged?.Invoke(this, args);
		}

		#endregion

		#region IComparable<ProstheticToothSet> Members

		/// <summary>
		/// Uses string.CompareTo, which compares the identifiers culture-sensitively.
		/// </summary>
		public int CompareTo(ProstheticToothSet other)
		{
			return UniqueIdentifier.CompareTo(other.UniqueIdentifier);
		}

		#endregion

		/// <summary>
		/// Symmetric: true when either set lists the other's identifier. A set is compatible with
		/// itself only if it lists its own identifier.
		/// </summary>
		public bool IsCompatibleWith(ProstheticToothSet other)
		{
			if (other == null)
			{
				return false;
			}
			if (other.CompatibleWith.Contains(UniqueIdentifier))
			{
				return true;
			}
			if (CompatibleWith.Contains(other.UniqueIdentifier))
			{
				return true;
			}
			return false;
		}


		#region JawToothModelParams Converters

		/// <summary>
		/// TeethRequireMachining and the int and double properties below follow one pattern: the
		/// setter raises PropertyChanged only on an actual change, and the Specified property keeps
		/// unset values out of the XML.
		/// </summary>
		[XmlIgnore]
		public bool TeethRequireMachiningSpecified => TeethRequireMachining.HasValue;
		public bool? TeethRequireMachining
		{
			get => _TeethRequireMachining;
			set
			{
				if (value != _TeethRequireMachining)
				{
					_TeethRequireMachining = value;
					RaisePropertyChanged(() => TeethRequireMachining);
				}
			}
		}
		private bool? _TeethRequireMachining;

		[XmlIgnore]
		public bool FreeformModeSpecified => FreeformMode.HasValue;
		public int? FreeformMode
		{
			get => m_FreeformMode;
			set
			{
				if (m_FreeformMode != value)
				{
					m_FreeformMode = value;
					RaisePropertyChanged(() => FreeformMode);
				}
			}
		}
		private int? m_FreeformMode;

		[XmlIgnore]
		public bool FreeformModeSingleArchSpecified => FreeformModeSingleArch.HasValue;
		public int? FreeformModeSingleArch
		{
			get => m_FreeformModeSingleArch;
			set
			{
				if (m_FreeformModeSingleArch != value)
				{
					m_FreeformModeSingleArch = value;
					RaisePropertyChanged(() => FreeformModeSingleArch);
				}
			}
		}
		private int? m_FreeformModeSingleArch;

		[XmlIgnore]
		public bool ScalingModeSpecified => ScalingMode.HasValue;
		/// <summary>
		/// Raw integer read by GetScalingModeDefinedByToothSet; values not defined in
		/// ProstheticToothScalingMode resolve to Forbidden there.
		/// </summary>
		public int? ScalingMode
		{
			get => m_ScalingMode;
			set
			{
				if (m_ScalingMode != value)
				{
					m_ScalingMode = value;
					RaisePropertyChanged(() => ScalingMode);
				}
			}
		}
		private int? m_ScalingMode;

		/// <summary>
		/// Resolved from ScalingMode and the settings on every read, so it reflects settings
		/// changes without a notification.
		/// </summary>
		[XmlIgnore]
		public ProstheticToothScalingMode ScalingModeForBindings
		{
			get => GetScalingModeDefinedByToothSet();
		}

		[XmlIgnore]
		public bool ProstheticToothScalingMinMaxInitialScaleFactorSpecified => ProstheticToothScalingMinMaxInitialScaleFactor.HasValue;
		public MinMaxDoubleNullable? ProstheticToothScalingMinMaxInitialScaleFactor
		{
			get => m_ProstheticToothScalingMinMaxInitialScaleFactor;
			set
			{
				// Nullable ToString returns an empty string when there is no value, so setting
				// null over null raises no event.
				if (m_ProstheticToothScalingMinMaxInitialScaleFactor.ToString() != value.ToString())
				{
					m_ProstheticToothScalingMinMaxInitialScaleFactor = value;
					RaisePropertyChanged(() => ProstheticToothScalingMinMaxInitialScaleFactor);
				}
			}
		}
		private MinMaxDoubleNullable? m_ProstheticToothScalingMinMaxInitialScaleFactor;

		[XmlIgnore]
		public bool ProstheticToothBottomSmoothingSpecified => ProstheticToothBottomSmoothing.HasValue;
		public MinMaxDoubleNullable? ProstheticToothBottomSmoothing
		{
			get => m_ProstheticToothBottomSmoothing;
			set
			{
				// use string comparisons, because the Clone() methods are buggy on nullable structs
				if (m_ProstheticToothBottomSmoothing.ToString() != value.ToString())
				{
					m_ProstheticToothBottomSmoothing = value;
					RaisePropertyChanged(() => ProstheticToothBottomSmoothing);
				}
			}
		}
		private MinMaxDoubleNullable? m_ProstheticToothBottomSmoothing;

		/// <summary>
		/// Stored as a plain int in AvailabilityRestriction; IsAvailableForReconstructionType
		/// compares against these values.
		/// </summary>
		[System.Serializable]
		public enum AvailabilityRestrictionType
		{
			SingleAndBothArches = 0,
			OnlySingleArch = 1,
			OnlyBothArches = 2
		};
		[XmlIgnore]
		public bool AvailabilityRestrictionSpecified => AvailabilityRestriction.HasValue;
		public int? AvailabilityRestriction
		{
			get => m_AvailabilityRestriction;
			set
			{
				if (m_AvailabilityRestriction != value)
				{
					m_AvailabilityRestriction = value;
					RaisePropertyChanged(() => AvailabilityRestriction);
				}
			}
		}
		private int? m_AvailabilityRestriction;

		/// <summary>
		/// Negative and NaN values are treated as unset, so they are not written and come back as
		/// absent after reloading.
		/// </summary>
		[XmlIgnore]
		public bool ToothPocketOffsetMinimumSpecified => m_ToothPocketOffsetMinimum.HasValue && (!double.IsNaN(m_ToothPocketOffsetMinimum.Value)) && (m_ToothPocketOffsetMinimum.Value >= 0);
		public double? ToothPocketOffsetMinimum
		{
			get => m_ToothPocketOffsetMinimum;
			set
			{
				if (m_ToothPocketOffsetMinimum != value)
				{
					m_ToothPocketOffsetMinimum = value;
					RaisePropertyChanged(() => ToothPocketOffsetMinimum);
				}
			}
		}
		private double? m_ToothPocketOffsetMinimum;

		/// <summary>
		/// Runtime state only, never serialized; null means no lock check has run yet, and
		/// GetAvailableToothSets treats null as unlocked.
		/// </summary>
		[NonSerialized]
		[XmlIgnore]
		private bool? _IsToothLibraryLocked;
		[XmlIgnore]
		public bool? IsToothLibraryLocked
		{
			get => _IsToothLibraryLocked;
			internal set => _IsToothLibraryLocked = value;
		}

		/// <summary>
		/// A true argument matches OnlySingleArch and false matches OnlyBothArches. A null or 0
		/// restriction matches both, while an undefined value such as 3 matches neither, which
		/// hides the set from every filtered query.
		/// </summary>
		public bool IsAvailableForReconstructionType(bool singleArchDentureOrFullDenture)
		{
			var r = AvailabilityRestriction ?? 0;
			if (r == 0)
			{
				return true; // this means: availale for both
			}
			if (singleArchDentureOrFullDenture && (r == (int)AvailabilityRestrictionType.OnlySingleArch))
			{
				return true;
			}
			else if ((!singleArchDentureOrFullDenture) && (r == (int)AvailabilityRestrictionType.OnlyBothArches))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion

		#region Model Data Helper

		/// <summary>
		/// Both fallbacks are Forbidden, so the scaling-mode resolvers below never return Default
		/// through these constants.
		/// </summary>
		public static readonly ProstheticToothScalingMode ProstheticToothScalingModeIfUnknown = ProstheticToothScalingMode.Forbidden;
		public static readonly ProstheticToothScalingMode ProstheticToothScalingModeIfDefaultIsDefault = ProstheticToothScalingMode.Forbidden;
		public static readonly Matrix4 ProstheticToothMirrorStandardMatrix = ToothLibrary.ToothMirrorStandardMatrix;

		/// <summary>
		/// Returns null for a missing or empty part and for parts that are not prosthetic teeth,
		/// and true for duplicate-denture parts. Otherwise it builds a nullable decision: basal
		/// adaptation, scaling, freeform or occlusion edits, and the stored machining flag can set
		/// it. If it is still undecided, a bottom margin with more than three points means true. An
		/// Enforce or Forbidden nesting mode overrides everything; for example, a freeform-edited
		/// tooth with Forbidden nesting returns false.
		/// </summary>
		public static bool? ProstheticToothNeedsToBeMilledOrPrinted(ToothPart tp)
		{
			if (tp == null || tp.TriangleCount == 0)
			{
				return default(bool?);
			}
			if (tp.PartType != ToothPartType.ProstheticTooth)
			{
				System.Diagnostics.Trace.Assert(tp.PartType == ToothPartType.ProstheticTooth);
				return default(bool?);
			}

			var isDuplicateDenture = IsDuplicateDentureProstheticToothPart(tp);
			if (isDuplicateDenture.GetValueOrDefault(false))
			{
				return true;
			}

			var tooth = tp.Tooth;
			bool? bRequireMachining = null;
			var nestingModeMeshData = tp.GetMeshData_Int("SubObject_ProstheticToothEnforceNestingMode");
			// The value stored in the mesh data takes precedence over the tooth's construction
			// parameter, and 0 is used when the part has no tooth.
			var enforceNestingMode = (ProstheticToothEnforceNestingMode)(nestingModeMeshData ?? ((tooth != null) ? tooth.GetConstructionParamAsInteger(ConstructionParam.ProstheticToothEnforceNesting, 0) : 0));
			if (Config.ApplicationSettings.TotalProsthesisNestingDiscardTeethWithoutBasalAdaptation || (enforceNestingMode == ProstheticToothEnforceNestingMode.DependingOnBasalAdaptation))
			{
				//hasbasaladaptation
				var hasbasaladaption = tp.GetMeshData_Int("SubObject_ProstheticToothHasBasalAdaptions");
				// This branch can set an explicit false, which skips the bottom margin fallback
				// below but still lets the stored machining flag turn it true.
				bRequireMachining = (hasbasaladaption ?? 0) != 0;
			}
			if (IsProstheticToothScaled(tp))
			{
				bRequireMachining = true;
			}
			if ((tp.GetMeshData_Int("PartWasChangedInFreeformAtLeastOnce") ?? 0) > 0)
			{
				bRequireMachining = true;
			}
			else if ((tp.GetMeshData_Int("PartWasChangedInAdaptOcclusion") ?? 0) > 0)
			{
				bRequireMachining = true;
			}
			if (!(bRequireMachining ?? false))
			{
				if (((tp.GetMeshData_Int("SubObject_ProstheticToothRequireMachining") ?? 0) != 0))
				{
					bRequireMachining = true;
				}
			}
			if (!bRequireMachining.HasValue)
			{
				if (((tp.GetMeshData_PointArraySize("SubObject_ProstheticToothBottomMargin") ?? 0) > 3))
				{
					bRequireMachining = true;
				}
				else
				{
					bRequireMachining = false;
				}
			}

			// Applied last, so the nesting mode overrides every earlier reason.
			if (enforceNestingMode == ProstheticToothEnforceNestingMode.Enforce)
			{
				bRequireMachining = true;
			}
			else if (enforceNestingMode == ProstheticToothEnforceNestingMode.Forbidden)
			{
				bRequireMachining = false;
			}
			return bRequireMachining;
		}


		/// <summary>
		/// Returns true when the part must keep its library shape. An empty part gives false. A
		/// negative freeform mode, with the single-arch value used for single-arch cases when
		/// present, gives true. A negative resolved scaling mode gives true, while an already
		/// scaled tooth under a non-negative mode gives false. Production-blank processes, Prefer
		/// or Enforce blank alignment, and planned or existing bridge connectors give false;
		/// otherwise the result is true.
		/// </summary>
		public static bool? RequireEnforceShapeToProstheticToothLibraryModel(ToothPart tp)
		{
			if (tp == null || tp.TriangleCount == 0)
			{
				return false;
			}
			var freeformMode = tp.GetMeshData_Int("ProstheticToothSetFreeformMode") ?? 0;
			if (tp.Jaw != null)
			{
				var isSingleArchDenture = tp.Jaw.IsSingleArchDentureCase;
				if (isSingleArchDenture)
				{
					if (tp.GetMeshData_Int("ProstheticToothSetFreeformModeSingleArch") != null)
					{
						freeformMode = tp.GetMeshData_Int("ProstheticToothSetFreeformModeSingleArch") ?? 0;
					}
				}
			}
			if (freeformMode < 0)
			{
				return true;
			}
			var scalingMode = (int)GetScalingModeForProstheticTooth(tp);
			if (scalingMode >= 0)
			{
				if (IsProstheticToothScaled(tp))
				{
					return false;
				}
			}
			else if (scalingMode < 0)
			{
				return true;
			}
			var tooth = tp.Tooth;
			if (tooth != null)
			{
				var nProstheticProductionProcess = tooth.GetConstructionParamAsEnum<ProstheticProductionProcess>(ConstructionParam.ProstheticProductionProcess, ProstheticProductionProcess.Default);
				if (nProstheticProductionProcess == ProstheticProductionProcess.WithProductionBlank)
				{
					return false;
				}

				var nDenturePresetProductionBlankAlignmentMode = tooth.GetConstructionParamAsEnum<DenturePresetProductionBlankAlignmentMode>(ConstructionParam.DenturePresetProductionBlankAlignmentMode, DenturePresetProductionBlankAlignmentMode.Default);
				if ((nDenturePresetProductionBlankAlignmentMode == DenturePresetProductionBlankAlignmentMode.Prefer) || (nDenturePresetProductionBlankAlignmentMode == DenturePresetProductionBlankAlignmentMode.Enforce))
				{
					return false;
				}
				if (Config.ApplicationSettings.TotalProsthesisBridgeConnectorsAllowed)
				{
					if (Config.ApplicationSettings.TotalProsthesisBridgeConnectorPlannedAlwaysDisablesRequireEnforceShapeToProstheticToothLibraryModel)
					{
						if (tooth.ConnectToDistalNeighbor || tooth.ConnectToMesialNeighbor)
						{
							return false;
						}
						//for pontic, the mesial/distal connector has not been planed yet, so we have to check the actual intersection of the prosthetic tooth and the connector
						if (tooth[ToothPartType.Connector] != null)
						{
							if (tooth[ToothPartType.Connector].TriangleCount > 0)
							{
								return false;
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Combines the model's initial matrix with its current world matrix. A mirrored library
		/// model with no mirroring pending has the standard mirror applied first, so its expected
		/// reflection is not read as distortion. Only a matrix that is measurably non-orthogonal or
		/// has |det| away from 1 goes on to the corner test.
		/// </summary>
		public static bool IsProstheticToothScaled(ToothPart tp)
		{
			if (tp == null || tp.TriangleCount == 0)
			{
				return false;
			}
			var matrixToWorldInitial = tp.GetMeshData_Matrix4("ToothModelInitialMatrix") ?? Matrix4.Identity;
			var m = matrixToWorldInitial * tp.MatrixToWorld;
			if ((m.Det3 < 0) && (IsProstheticToothAMirroredLibraryModel(tp) ?? false) && (tp.GetMeshData_Int("ToothModelFullToothLibaryMirroringIsPending") ?? -1) <= 0)
			{
				var root = ProstheticToothMirrorStandardMatrix;
				m = root * matrixToWorldInitial * tp.MatrixToWorld;
			}

			// For a uniform scale of 1.02, det is about 1.061, which fails the 0.0001 tolerance; a
			// box corner 5 units from the origin then moves 0.1 units, which counts as scaled when
			// the distance threshold in the settings is below 0.1.
			if (m.EstimateNonOrthogonality3(true) > 0.001 || !DentalConfig.MathUtils.MathExtensions.IsAlmostZero(Math.Abs(m.Det3) - 1, 0.0001))
			{
				var mprojected = m.GetNearestOrthogonalMatrix3(true);

				var initialobox = tp.GetMeshData_OBox3("ToothModelInitialOBox3").GetValueOrDefault();
				// Without a stored initial box, the part's current oriented box along its occlusal
				// axis is used; a stored box is first moved into world space.
				if (initialobox.IsEmpty)
				{
					initialobox = tp.GetBoundingBoxO_XY(tp.AxisOcclusal);
				}
				else
				{
					initialobox = initialobox.GetTransformed(tp.MatrixToWorld);
				}
				var cornersm = initialobox.GetTransformed(m).Corners;
				var cornersmprojected = initialobox.GetTransformed(mprojected).Corners;
				var abweichung = Config.ApplicationSettings.TotalProsthesisProstheticToothScalingDetectionThresholdDistance;
				// Corners come from the same box under both matrices, so any difference comes from
				// the non-orthogonal part of m.
				for (int i = 0; i < 8; i++)
				{
					if (cornersm[i].distanceTo(cornersmprojected[i]) > abweichung)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Only crypto-only or confidential parts are restricted. Scaling is refused when the flag
		/// word lacks bit 0x20, lacks any bit of 11, or the bridge value is not positive, provided
		/// at least one of the low five bits (mask 31) is set; a flag word with none of those bits
		/// set passes this test. Crypto-loaded or confidential parts also need a non-blank model
		/// file name.
		/// </summary>
		public static bool IsProstheticToothScalingAllowedByMeshFileFormat(ToothPart tp)
		{
			if (tp == null || tp.TriangleCount == 0)
			{
				return false;
			}
			if (tp.SaveMeshToFileAllowCryptoOnly || tp.IsConfidential)
			{
				var ilibflag = tp.GetMeshData_Int("IsConfidentialActivatedFlags") ?? 0;
				if (((ilibflag & 0x20) == 0) || ((ilibflag & 11) != 11) || ((tp.GetMeshData_Int("IsConfidentialProstheticToothAllowBridge") ?? 0) <= 0))
				{
					if ((ilibflag & 31) != 0)
					{
						return false;
					}
				}
				if ((tp.GetMeshData_Int("IsConfidentialActivatedByCryptoLoad") ?? 0) != 0 || tp.IsConfidential)
				{
					if (string.IsNullOrWhiteSpace(tp.GetMeshData_String("ToothModelFileName")))
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Adds the library's own veto on top of the file-format check: a negative stored scaling
		/// mode forbids all scaling.
		/// </summary>
		public static bool IsProstheticToothScalingCompletelyForbiddenByMeshFileFormatOrProstheticToothLibraryFlag(ToothPart tp)
		{
			if (!IsProstheticToothScalingAllowedByMeshFileFormat(tp))
			{
				return true;
			}
			if ((tp.GetMeshData_Int("ProstheticToothSetScalingMode") ?? 0) < 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A null or empty sequence returns false; a single forbidden part is enough for true.
		/// </summary>
		public static bool IsAnyProstheticToothScalingCompletelyForbiddenByMeshFileFormatOrProstheticToothLibraryFlag(System.Collections.Generic.IEnumerable<ToothPart> tps)
		{
			if (tps == null)
			{
				return false;
			}
			if (tps.Any(tp => IsProstheticToothScalingCompletelyForbiddenByMeshFileFormatOrProstheticToothLibraryFlag(tp)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Duplicate-denture parts are always allowed, even when bridge connectors are switched off
		/// globally. Other parts are refused by the global setting, by a negative freeform mode, by
		/// a negative scaling mode when the setting links the two, or by a confidential format that
		/// forbids scaling.
		/// </summary>
		public static bool IsProstheticToothAllowedForBridgeConnectors(ToothPart tp)
		{
			if (tp == null || tp.TriangleCount == 0)
			{
				return false;
			}

			if (IsDuplicateDentureProstheticToothPart(tp).GetValueOrDefault(false))
			{
				return true;
			}

			if (!Config.ApplicationSettings.TotalProsthesisBridgeConnectorsAllowed)
			{
				return false;
			}

			var setFreeformMode = tp.GetMeshData_Int("ProstheticToothSetFreeformMode") ?? 0;
			if (tp.Jaw != null)
			{
				var isSingleArchDenture = tp.Jaw != null && tp.Jaw.IsSingleArchDentureCase;
				if (isSingleArchDenture)
				{
					if (tp.GetMeshData_Int("ProstheticToothSetFreeformModeSingleArch") != null)
					{
						setFreeformMode = tp.GetMeshData_Int("ProstheticToothSetFreeformModeSingleArch") ?? 0;
					}
				}
			}
			if (setFreeformMode < 0)
			{
				return false;
			}

			if (Config.ApplicationSettings.TotalProsthesisBridgeConnectorForbiddenWhenConstructionParamProstheticToothScalingModeIsForbidden && ((int)GetScalingModeForProstheticTooth(tp) < 0))
			{
				return false;
			}

			if (tp.SaveMeshToFileAllowCryptoOnly || tp.IsConfidential)
			{
				if (!IsProstheticToothScalingAllowedByMeshFileFormat(tp))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the tooth's construction-parameter scaling mode only when direct consideration
		/// is enabled, the parameter is set and not NaN, and the per-mode setting allows that mode;
		/// for example, Optional with its setting off gives Default. Every other case gives
		/// Default, which callers treat as no opinion.
		/// </summary>
		public static ProstheticToothScalingMode GetScalingModeForProstheticToothFromConstructionParam(EvreNor.Tooth t)
		{
			if (Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeDirectlyConsiderConstructionParam && t != null)
			{
				var nSet = t.GetConstructionParamIfSet(ConstructionParam.ProstheticToothScalingMode, false);
				if (nSet.HasValue && !double.IsNaN(nSet.Value))
				{
					var ConstructionParam_ProstheticToothScalingMode = t.GetConstructionParamAsEnum<ProstheticToothScalingMode>(ConstructionParam.ProstheticToothScalingMode, ProstheticToothScalingMode.Default);
					if (ConstructionParam_ProstheticToothScalingMode != ProstheticToothScalingMode.Default)
					{
						if ((ConstructionParam_ProstheticToothScalingMode == ProstheticToothScalingMode.Forbidden) && Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeDirectlyConsiderConstructionParamForbidden)
						{
							return ConstructionParam_ProstheticToothScalingMode;
						}
						if ((ConstructionParam_ProstheticToothScalingMode == ProstheticToothScalingMode.Optional) && Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeDirectlyConsiderConstructionParamOptional)
						{
							return ConstructionParam_ProstheticToothScalingMode;
						}
						if ((ConstructionParam_ProstheticToothScalingMode == ProstheticToothScalingMode.Always) && Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeDirectlyConsiderConstructionParamAlways)
						{
							return ConstructionParam_ProstheticToothScalingMode;
						}
					}
				}
			}
			return ProstheticToothScalingMode.Default;
		}

		/// <summary>
		/// Resolution order: a fallback comes from the settings, using the duplicate-denture
		/// setting when applicable and Forbidden when the setting is not a defined mode. A defined
		/// mesh value is used as is, and an undefined one falls back. A non-Default
		/// construction-parameter mode replaces the fallback and wins outright when the mesh value
		/// is neither Default nor Forbidden. For example, mesh Optional with parameter Always gives
		/// Always, while mesh Forbidden with parameter Always stays Forbidden.
		/// </summary>
		public static ProstheticToothScalingMode GetScalingModeForProstheticTooth(ToothPart tp)
		{
			var ProstheticToothScalingModeIfUndefinedInLibrary = ProstheticToothScalingMode.Forbidden;
			if (IsDuplicateDentureProstheticToothPart(tp).GetValueOrDefault(false))
			{
				if (Enum.IsDefined(typeof(ProstheticToothScalingMode), Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeIfUndefinedInLibraryDuplicateDenture))
				{
					ProstheticToothScalingModeIfUndefinedInLibrary = (ProstheticToothScalingMode)Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeIfUndefinedInLibraryDuplicateDenture;
				}
			}
			else
			{
				if (Enum.IsDefined(typeof(ProstheticToothScalingMode), Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeIfUndefinedInLibrary))
				{
					ProstheticToothScalingModeIfUndefinedInLibrary = (ProstheticToothScalingMode)Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeIfUndefinedInLibrary;
				}
			}
			if (tp == null)
			{
				return ProstheticToothScalingModeIfUndefinedInLibrary;
			}
			ProstheticToothScalingMode? ret = null;
			var nMeshData = tp.GetMeshData_Int("ProstheticToothSetScalingMode");
			if (nMeshData != null)
			{
				if (Enum.IsDefined(typeof(ProstheticToothScalingMode), nMeshData.Value))
				{
					ret = (ProstheticToothScalingMode)nMeshData.Value;
				}
				else
				{
					ret = IsDuplicateDentureProstheticToothPart(tp).GetValueOrDefault(false) ? ProstheticToothScalingModeIfUndefinedInLibrary : ProstheticToothScalingModeIfUnknown;
				}
			}
			// since this aspect only concern prosthetic tooth, we can directly read the construction params from tooth
			if (Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeDirectlyConsiderConstructionParam)
			{
				var ConstructionParamModePTL = GetScalingModeForProstheticToothFromConstructionParam(tp.Tooth);
				if (ConstructionParamModePTL != ProstheticToothScalingMode.Default)
				{
					ProstheticToothScalingModeIfUndefinedInLibrary = ConstructionParamModePTL;
					if ((ret.HasValue) && (ret.Value != ProstheticToothScalingMode.Default) && (ret.Value != ProstheticToothScalingMode.Forbidden))
					{
						if (IsDuplicateDentureProstheticToothPart(tp).GetValueOrDefault(false) && (ConstructionParamModePTL <= ProstheticToothScalingMode.Default) && (Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeIfUndefinedInLibraryDuplicateDenture > 0))
						{
							return (ProstheticToothScalingMode)Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeIfUndefinedInLibraryDuplicateDenture;
						}
						return ConstructionParamModePTL;
					}
				}
			}
			var mode = ret.HasValue ? ret.Value : ProstheticToothScalingModeIfUndefinedInLibrary;
			// Default is never returned from this branch for normal parts; the settings default
			// resolves it, and that resolver maps Default to Forbidden.
			if (mode == ProstheticToothScalingMode.Default)
			{
				if (IsDuplicateDentureProstheticToothPart(tp).GetValueOrDefault(false))
				{
					return (ProstheticToothScalingMode)Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeIfUndefinedInLibraryDuplicateDenture;
				}
				else
				{
					mode = GetDefaultScalingModeForProstheticToothFromSettings();
				}
			}
			return mode;
		}

		/// <summary>
		/// Same resolution as the ToothPart overload, but it reads the set's own ScalingMode and
		/// ignores construction parameters and duplicate dentures.
		/// </summary>
		public ProstheticToothScalingMode GetScalingModeDefinedByToothSet()
		{
			var ProstheticToothScalingModeIfUndefinedInLibrary = ProstheticToothScalingMode.Forbidden;
			if (Enum.IsDefined(typeof(ProstheticToothScalingMode), Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeIfUndefinedInLibrary))
			{
				ProstheticToothScalingModeIfUndefinedInLibrary = (ProstheticToothScalingMode)Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeIfUndefinedInLibrary;
			}
			ProstheticToothScalingMode? ret = null;
			var nMeshData = ScalingMode;
			if (nMeshData != null)
			{
				if (Enum.IsDefined(typeof(ProstheticToothScalingMode), nMeshData.Value))
				{
					ret = (ProstheticToothScalingMode)nMeshData.Value;
				}
				else
				{
					ret = ProstheticToothScalingModeIfUnknown;
				}
			}
			var mode = ret.HasValue ? ret.Value : ProstheticToothScalingModeIfUndefinedInLibrary;
			if (mode == ProstheticToothScalingMode.Default)
			{
				mode = GetDefaultScalingModeForProstheticToothFromSettings();
			}
			return mode;
		}

		/// <summary>
		/// An undefined setting value and Default both resolve to Forbidden, so this never returns
		/// Default.
		/// </summary>
		public static ProstheticToothScalingMode GetDefaultScalingModeForProstheticToothFromSettings()
		{
			ProstheticToothScalingMode mode;
			if (Enum.IsDefined(typeof(ProstheticToothScalingMode), Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeDefault))
			{
				mode = (ProstheticToothScalingMode)Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeDefault;
			}
			else
			{
				mode = ProstheticToothScalingModeIfUnknown;
			}
			if (mode == ProstheticToothScalingMode.Default)
			{
				mode = ProstheticToothScalingModeIfDefaultIsDefault;
			}
			return mode;
		}

		/// <summary>
		/// Always means scaled unless the file format forbids it. Optional is decided by the tooth:
		/// the construction parameter Always allows scaling and Forbidden refuses it, any
		/// production blank alignment on that jaw side refuses it, and a tooth connected to a
		/// neighbour through an allowed bridge is scaled. Every other case gives false.
		/// </summary>
		public static bool IsProstheticToothScaledByDefault(ToothPart tp)
		{
			if (tp == null)
			{
				System.Diagnostics.Trace.Fail("Could not determine if prosthetic tooth is allowed be scaled initially");
				return false;
			}
			var mode = GetScalingModeForProstheticTooth(tp);
			if ((mode == ProstheticToothScalingMode.Always))
			{
				return IsProstheticToothScalingAllowedByMeshFileFormat(tp);
			}
			else if ((mode == ProstheticToothScalingMode.Optional) && (tp.Tooth != null))
			{
				// The parameter is read only when it is explicitly set; its enum default depends
				// on whether the part is a duplicate-denture tooth.
				var ConstructionParamMode = tp.Tooth.GetConstructionParamIfSet(ConstructionParam.ProstheticToothScalingMode, false) != null ? tp.Tooth.GetConstructionParamAsEnum<ProstheticToothScalingMode>(ConstructionParam.ProstheticToothScalingMode, IsDuplicateDentureProstheticToothPart(tp).GetValueOrDefault(false) ? (ProstheticToothScalingMode)Config.ApplicationSettings.TotalProsthesisProstheticToothScalingModeIfUndefinedInLibraryDuplicateDenture : ProstheticToothScalingModeIfUnknown) : default(ProstheticToothScalingMode?);
				if ((ConstructionParamMode.HasValue) && (ConstructionParamMode.Value == ProstheticToothScalingMode.Always))
				{
					return IsProstheticToothScalingAllowedByMeshFileFormat(tp);
				}
				else if ((ConstructionParamMode.HasValue) && (ConstructionParamMode.Value == ProstheticToothScalingMode.Forbidden))
				{
					return false;
				}

				if (ProstheticToothPreset.ProductionBlankAlignment.GetProstheticProductionBlankAlignment(tp.Jaw, tp.IsUpper ?? false) != null)
				{
					return false;
				}

				if (IsProstheticToothAllowedForBridgeConnectors(tp))
				{
					if (tp.Tooth.ConnectToMesialNeighbor || tp.Tooth.ConnectToDistalNeighbor)
					{
						// the options to have a bridge requires to have at least one side connected, so in this case we overwrite the optional with always
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Both Always and Optional allow scaling subject only to the file-format check; every
		/// other mode refuses it.
		/// </summary>
		public static bool IsProstheticToothScalingAllowed(ToothPart tp)
		{
			if (tp == null)
			{
				System.Diagnostics.Trace.Fail("Could not determine if prosthetic tooth is allowed be scaled initially");
				return false;
			}
			var mode = GetScalingModeForProstheticTooth(tp);
			if ((mode == ProstheticToothScalingMode.Always))
			{
				return IsProstheticToothScalingAllowedByMeshFileFormat(tp);
			}
			else if (mode == ProstheticToothScalingMode.Optional)
			{
				return IsProstheticToothScalingAllowedByMeshFileFormat(tp);
			}
			return false;
		}

		/// <summary>
		/// Collects teeth whose prosthetic part has a valid initial matrix, is scaled, and comes
		/// from a format that forbids scaling. If any are found, the user is asked; Cancel returns
		/// null. On OK, each part's world matrix is made orthonormal, the part is checked again,
		/// the library model part is corrected the same way, and parts still scaled are named in a
		/// second dialog. An empty list means nothing was detected or detection is disabled.
		/// </summary>
		public static System.Collections.Generic.List<EvreNor.Tooth> CheckOrFixWrongToothScaling(System.Collections.Generic.List<EvreNor.Tooth> teeth)
		{
			var ret = new System.Collections.Generic.List<EvreNor.Tooth>();
			if (teeth == null || teeth.Count == 0)
			{
				return ret;
			}

			if (Config.ApplicationSettings.TotalProsthesisProstheticToothScalingDetectionDisabled)
			{
				return ret;
			}

			foreach (var t in teeth)
			{
				var tp = t[ToothPartType.ProstheticTooth];
				if (tp != null && tp.TriangleCount > 0)
				{
					var matrixToWorldInitial = tp.GetMeshData_Matrix4("ToothModelInitialMatrix") ?? Matrix4.Zero;
					// A zero, singular, NaN or infinite initial matrix gives no reference to
					// measure scaling against, so such parts are skipped.
					if (!matrixToWorldInitial.isNaN_Or_Infinity && !matrixToWorldInitial.isZero && matrixToWorldInitial.Det3 != 0)
					{
						// only run scaling detection when the "ToothModelInitialMatrix" is valid
						if (IsProstheticToothScaled(tp))
						{
							if (!IsProstheticToothScalingAllowedByMeshFileFormat(tp))
							{
								ErrorReporting.AddSessionEvent("ProstheticToothErrorCheckWrongToothScaling(" + tp.Name + ")");
								ret.Add(t);
							}
						}
					}
				}
			}
			if (ret.Count == 0)
			{
				return ret;
			}

			if (SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ProstheticToothWronglyScaledToothModelsDetectedWarning", ToothList.ToothNumbersForDisplay(ret, true)) + System.Environment.NewLine + ConfigBase.Translation["ProstheticToothWronglyScaledToothModelsDetectedFixQuestion"], ConfigBase.Translation["ProstheticToothWronglyScaledToothModelsDetectedWarningTitle"], System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning) == System.Windows.MessageBoxResult.Cancel)
			{
				return null;
			}

			var fixedWrongScalings = new System.Collections.Generic.List<EvreNor.Tooth>();
			foreach (var t in ret)
			{
				var tp = t[ToothPartType.ProstheticTooth];
				if (tp != null && tp.TriangleCount > 0)
				{
					// Called before reading the matrices and again after changing them, so mesh
					// and matrix are updated together.
					tp.ApplyTransformationToMeshUsingJawMatrix();
					var m = (tp.GetMeshData_Matrix4("ToothModelInitialMatrix") ?? Matrix4.Zero) * tp.MatrixToWorld;
					if (!m.isNaN_Or_Infinity && !m.isZero)
					{
						if (m.Det3 < 0)
						{
							if (IsProstheticToothAMirroredLibraryModel(tp) ?? false)
							{
								if ((tp.GetMeshData_Int("ToothModelFullToothLibaryMirroringIsPending") ?? -1) <= 0)
								{
									// Same mirror handling as IsProstheticToothScaled, so the
									// correction keeps the expected reflection instead of removing
									// it.
									m = ProstheticToothMirrorStandardMatrix * m; // standard mirror matrix
								}
							}
						}

						// force orthonormality of matrix
						ErrorReporting.AddSessionEvent("ProstheticToothErrorFixWrongToothScalingFixup(" + tp.Name + ")");
						var mpr = m.GetNearestOrthogonalMatrix3(true);
						// Multiplying the world matrix by delta turns the combined matrix m into
						// m·m⁻¹·mpr = mpr; for a uniform scale of 1.02 the nearest orthogonal
						// matrix is the identity, so delta shrinks the part by 1/1.02.
						var delta = m.Inverse() * mpr;
						tp.MatrixToWorld *= delta; // apply fix of the tooth models matrix, so the next check will be ok

						// apply matrix to geometry
						tp.ApplyTransformationToMeshUsingJawMatrix();

						// A part that is still scaled is reported as failed, and its library model
						// part is left unchanged.
						if (IsProstheticToothScaled(tp) && !IsProstheticToothScalingAllowedByMeshFileFormat(tp))
						{
							ErrorReporting.AddSessionEvent("ProstheticToothErrorFixWrongToothScalingFixupFAILED(" + tp.Name + ")");
							fixedWrongScalings.Add(t);
						}
						else
						{
							// apply corrections to library model part also
							var tplib = t[ToothPartType.ProstheticToothLibraryModel];
							if (tplib != null && tplib.TriangleCount > 0)
							{
								tplib.ApplyTransformationToMeshUsingJawMatrix();
								m = (tplib.GetMeshData_Matrix4("ToothModelInitialMatrix") ?? Matrix4.Zero) * tplib.MatrixToWorld;
								if (!m.isNaN_Or_Infinity && !m.isZero)
								{
									mpr = m.GetNearestOrthogonalMatrix3(true);
									// Adjusted only when the library model's matrix differs from
									// its orthogonal projection beyond single precision, which
									// avoids needless mesh rewrites.
									if (!mpr.isAlmostEqual_SinglePrecision(m))
									{
										delta = m.Inverse() * mpr;
										tplib.MatrixToWorld *= delta; // apply fix of the tooth models matrix, so the next check will be ok

										// apply matrix to geometry
										tplib.ApplyTransformationToMeshUsingJawMatrix();
									}
								}
							}
						}
					}
				}
			}

			if (fixedWrongScalings.Count > 0)
			{
				SolverenMessageBox.Show(ConfigBase.Translation.StringFormat("ProstheticToothWronglyScaledToothModelsDetectedWarning", System.Environment.NewLine + ToothList.ToothNumbersForDisplay(fixedWrongScalings, true)), ConfigBase.Translation["ProstheticToothWronglyScaledToothModelsDetectedWarningTitle"], System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
			}
			return ret; // in this situation we try o fix the wrong scaling, but we still return the original list of failed teeth
		}

		/// <summary>
		/// The answer from the file name wins. Otherwise, for teeth in quadrants 2 and 4, a
		/// non-negative library flag decides, with 0 meaning mirrored; in all other cases the
		/// result is null.
		/// </summary>
		public static bool? IsProstheticToothAMirroredLibraryModel(ToothPart tp)
		{
			if (tp == null)
			{
				return default(bool?);
			}
			var meshfilename = tp.GetMeshData_String("ToothModelFileName");
			var mirrorpartial = IsProstheticToothAMirroredLibraryModel(tp.Tooth.ToothNumber, meshfilename);
			if (mirrorpartial != null)
			{
				return mirrorpartial;
			}
			if ((tp.Tooth.Quadrant == 2) || (tp.Tooth.Quadrant == 4))
			{
				var nLibFlag = tp.GetMeshData_Int("ToothModelFullToothLibaryWillNotNeedingMirroring") ?? -1;
				if (nLibFlag >= 0)
				{
					return nLibFlag == 0;
				}
			}
			return default(bool?);
		}

		public static bool? IsProstheticToothAMirroredLibraryModel(int ToothNumber, string fileName)
		{
			if (string.IsNullOrWhiteSpace(fileName))
			{
				return default(bool?);
			}
			// The tens digit is taken as the quadrant, so tooth 26 gives quadrant 2.
			var quadrant = (ToothNumber / 10) % 10;
			if ((quadrant == 2) || (quadrant == 4))
			{
				try
				{
					var filenameonly = System.IO.Path.GetFileNameWithoutExtension(fileName);
					Int32 nFilenameto;
					// For tooth 26, a file named 26 is an exact model and returns false, a file
					// named 6 is the mirrored model and returns true, and any other name returns
					// null. Teeth outside quadrants 2 and 4 return false whenever a file name is
					// given.
					if (Int32.TryParse(filenameonly, out nFilenameto) && nFilenameto > 0)
					{
						if (nFilenameto == ToothNumber) // exact match
						{
							return false;
						}
						else if (nFilenameto == (ToothNumber % 10)) // mirrored match
						{
							return true;
						}
					}
					return default(bool?);
				}
				catch (Exception exp)
				{
					ErrorReporting.HandleException(exp, false);
					return default(bool?);
				}
			}
			return false;
		}

		/// <summary>
		/// True when a base-with-teeth part has triangles, a monoblock carries the flag, a
		/// production blank alignment object exists, or the pocket mode trims teeth without
		/// pockets. It is also true when a prosthetic tooth without base, monoblock or tooth parts
		/// uses a production blank or Enforce alignment. It returns null when no related parts
		/// exist and the pocket mode is Default, and false otherwise.
		/// </summary>
		public static bool? IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(EvreNor.Tooth t)
		{
			var tpabate = t[ToothPartType.AdaptedProstheticBase];
			var tpab = t[ToothPartType.ProstheticProductionBlankAlignmentObject];
			if (t[ToothPartType.ProstheticBaseWithTeeth] != null)
			{
				if (t[ToothPartType.ProstheticBaseWithTeeth].TriangleCount > 0)
				{
					return true;
				}
			}
			var tpmono = t[ToothPartType.ProstheticMonoblock];
			if (tpmono != null && tpmono.TriangleCount > 0)
			{
				var nextramono = tpmono.GetMeshData_Int("IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode") ?? 0;
				if (nextramono > 0)
				{
					return true;
				}
			}

			var tooth_pockets_mode_cp = t.GetConstructionParamAsEnum<ProstheticBaseToothPocketMode>(ConstructionParam.ProstheticBaseToothPocketMode, ProstheticBaseToothPocketMode.Default);
			if (tpabate != null)
			{
				// The pocket mode stored on the adapted base part overrides the construction
				// parameter.
				tooth_pockets_mode_cp = (ProstheticBaseToothPocketMode)(tpabate.GetMeshData_Int("ProstheticBaseAdaptToothPocketMode") ?? (int)tooth_pockets_mode_cp);
			}
			if (tpab != null || tooth_pockets_mode_cp == ProstheticBaseToothPocketMode.ToothPocketsTrimTeethOnBottomButDontCreatePockets)
			{
				return true;
			}
			if (tpabate == null && tpmono == null && t[ToothPartType.ProstheticTooth] == null && t.ReconstructionType == ReconstructionType.ProstheticTooth && t[ToothPartType.ProstheticBase] == null)
			{
				var ProductionProcess = t.GetConstructionParamAsEnum<ProstheticProductionProcess>(ConstructionParam.ProstheticProductionProcess, ProstheticProductionProcess.Standard);
				if (ProductionProcess == ProstheticProductionProcess.WithProductionBlank)
				{
					return true;
				}

				var blankAlignmentMode = t.GetConstructionParamAsEnum<DenturePresetProductionBlankAlignmentMode>(ConstructionParam.DenturePresetProductionBlankAlignmentMode, DenturePresetProductionBlankAlignmentMode.Default);
				if (blankAlignmentMode == DenturePresetProductionBlankAlignmentMode.Enforce)
				{
					return true;
				}
			}
			if (tpab == null && tpabate == null && tpmono == null && tooth_pockets_mode_cp == ProstheticBaseToothPocketMode.Default)
			{
				return null;
			}
			return false;
		}
		/// <summary>
		/// Decides from the part type for base-with-teeth and monoblock parts; any other part is
		/// true if any of its teeth is in that mode, with an unknown tooth answer counting as
		/// false.
		/// </summary>
		public static bool? IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(ToothPart partToCheck)
		{
			if (partToCheck.PartType == ToothPartType.ProstheticBaseWithTeeth)
			{
				return true;
			}

			if (partToCheck.PartType == ToothPartType.ProstheticMonoblock)
			{
				var nextra = partToCheck.GetMeshData_Int("IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode") ?? 0;
				if (nextra > 0)
				{
					return true;
				}
				return false;
			}
			else
			{
				return partToCheck.Teeth.Any(t => IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(t) ?? false);
			}
		}

		/// <summary>
		/// Builds a compact description such as X Y( sdir="SetA" sid="SetA posterior") from the
		/// mesh data. The display name and parentheses are dropped when the name equals the file
		/// name, the slot id appears only together with a holder, and "dd" marks duplicate-denture
		/// parts.
		/// </summary>
		public static string ProstheticToothLibraryAdvancedDisplayInformationString(ToothPart p)
		{
			if (p == null)
			{
				return null;
			}

			var tooth_set_uniqueIdentifier = p.GetMeshData_String("ProstheticToothSetUniqueIdentifier");
			var tooth_BlankHolderIdentifier = p.GetMeshData_String("ProstheticToothBlankHolderIdentifier");
			var tooth_BlankHolderSlotId = p.GetMeshData_String("ProstheticToothBlankHolderSlotId");
			var tooth_setfilename = p.GetMeshData_String("ProstheticToothSetFileName");
			var tooth_setfilename_displayname = p.GetMeshData_String("ProstheticToothSetNameForDisplay");

			var s = "";
			if (!string.IsNullOrWhiteSpace(tooth_setfilename_displayname))
			{
				if (string.Equals(tooth_setfilename_displayname, tooth_setfilename))
				{
					tooth_setfilename_displayname = null;
				}
				else
				{
					s = s + tooth_setfilename_displayname + "(";
				}
			}
			if (!string.IsNullOrWhiteSpace(tooth_setfilename))
			{
				Config.ApplicationSettings.LibDir_MakePathRelativeTo(ref tooth_setfilename, p.Jaw);
				// Only the name of the folder that holds the set file is shown, for example SetA
				// for ...\SetA\posterior.xml.
				s = s + " sdir=\"" + System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(tooth_setfilename)) + "\"";
			}
			if (!string.IsNullOrWhiteSpace(tooth_set_uniqueIdentifier))
			{
				s = s + " sid=\"" + tooth_set_uniqueIdentifier + "\"";
			}
			if (!string.IsNullOrWhiteSpace(tooth_BlankHolderIdentifier))
			{
				s = s + " h=\"" + tooth_BlankHolderIdentifier + "\"";
				if (!string.IsNullOrWhiteSpace(tooth_BlankHolderSlotId))
				{
					s = s + " hsid=\"" + tooth_BlankHolderSlotId + "\"";
				}
			}

			if (IsDuplicateDentureProstheticToothPart(p).GetValueOrDefault(false))
			{
				if (s.Length > 0)
				{
					s += " ";
				}
				s += "dd";
			}

			if (!string.IsNullOrWhiteSpace(tooth_setfilename_displayname))
			{
				s = s + ")";
			}

			return s;
		}

		#endregion

		#region Favorite/Category Helper

		/// <summary>
		/// Every set falls into the single translated "all entries" category.
		/// </summary>
		public ICollection<string> CategoriesForGrouping => new System.Collections.Generic.List<string>() { ConfigBase.Translation["LibraryFavoritesControl.AllEntries"] };

		/// <summary>
		/// Lists each set identifier that prosthetic tooth parts refer to but the library cannot
		/// resolve, each listed once. GetToothSetByIdentifier ignores lock status, so locked sets
		/// are not reported as missing.
		/// </summary>
		public static System.Collections.Generic.List<string> GetMissingToothSetsInScene(Jaw jaw, string? overrideLibDir = null)
		{
			var missingSets = new System.Collections.Generic.List<string>([]);
			if (jaw == null)
			{
				return missingSets;
			}
			foreach (var t in jaw.Teeth)
			{
				var tp = t[ToothPartType.ProstheticTooth];
				if (tp != null)
				{
					var name = tp.GetMeshData_String("ProstheticToothSetUniqueIdentifier");
					if ((!string.IsNullOrEmpty(name)) && (!missingSets.Contains(name)) && (ProstheticToothSet.GetToothSetByIdentifier(name, overrideLibDir) == null))
					{
						missingSets.Add(name);
					}
				}
			}
			return missingSets;
		}

		public static bool? IsDuplicateDentureProstheticToothPart(ToothPart tp)
		{
			if (tp == null)
			{
				return default(bool?);
			}
			// A null part gives null; otherwise the result is true only for a positive stored
			// flag.
			return (tp.GetMeshData_Int("ProstheticTooth_CreatedByDuplicateDentureScan") ?? 0) > 0;
		}

		#endregion
		#region Duplicate Denture

		/// <summary>
		/// A missing tooth is judged by its removed reconstruction type. Only prosthetic
		/// reconstruction types give an answer, and every other type gives null. A global forbid
		/// gives false and an explicit duplicate-denture type gives true; otherwise the
		/// construction parameter decides, with Default deferring to the global mode or to the rule
		/// that an existing denture scan part enables it.
		/// </summary>
		public static bool? UseDuplicateDentureToothWorkflow(EvreNor.Tooth t)
		{
			if (t == null)
			{
				return default(bool?);
			}
			var rt = t.ReconstructionType;
			if (rt == ReconstructionType.MissingTooth && t.RemovedReconstructionType.HasValue)
			{
				rt = t.RemovedReconstructionType.Value;
			}
			switch (rt)
			{
				case ReconstructionType.ProstheticTooth:
				case ReconstructionType.ProstheticToothDuplicateDenture:
					{
						if (Config.ApplicationSettings.DuplicateDentureModeForbidden)
						{
							return false;
						}
						if (rt == ReconstructionType.ProstheticToothDuplicateDenture)
						{
							return true;
						}
						var nmode = t.GetConstructionParamAsEnum<DuplicateDentureMode>(ConstructionParam.DuplicateDentureMode, DuplicateDentureMode.Default);
						if (nmode == DuplicateDentureMode.Disabled)
						{
							return false;
						}
						if (nmode == DuplicateDentureMode.Enabled)
						{
							return true;
						}
						if (nmode == DuplicateDentureMode.Default)
						{
							var duplicateDentureMode = Config.ApplicationSettings.DuplicateDentureMode ||
								(Config.ApplicationSettings.DuplicateDentureModeEnableIfDentureScanFileExists && t[ToothPartType.DentureScan] != null);
							if (duplicateDentureMode)
							{
								return true;
							}
						}
						return false;
					}
				default:
					return default(bool?);
			}
		}

		/// <summary>
		/// An empty or null list gives false, a list where no tooth gives an answer gives null, and
		/// otherwise any true wins; for example, true and false together give true.
		/// </summary>
		public static bool? UseDuplicateDentureToothWorkflow(System.Collections.Generic.List<EvreNor.Tooth> teeth)
		{
			if (teeth == null || teeth.Count == 0)
			{
				return false;
			}

			var existTrue = false;
			var existFalse = false;
			foreach (var t in teeth)
			{
				var isd = UseDuplicateDentureToothWorkflow(t);
				if (isd != null)
				{
					if (isd.Value)
					{
						existTrue = true;
					}
					else
					{
						existFalse = true;
					}
				}
			}
			if (!existTrue && !existFalse)
			{
				return default(bool?);
			}

			return existTrue;

		}

		#endregion

		/// <summary>
		/// Covers positions 4 to 7 in all four quadrants, 16 default teeth in all. The stored
		/// distances default to NaN, and the setup planes are optional.
		/// </summary>
		[Serializable]
		public class PosteriorSet : ProstheticToothSet
		{
			public PosteriorSet() { }

			[NonSerialized]
			public static string DefaultFilename = "posterior";

			[XmlIgnore]
			public override int[] DefaultToothNumbers { get => [14, 15, 16, 17, 24, 25, 26, 27, 34, 35, 36, 37, 44, 45, 46, 47]; }

			/// <summary>
			/// Stored value, unlike Distance3437, which is computed from the tooth positions and
			/// never serialized.
			/// </summary>
			public double Distance3436
			{
				get => m_Distance3436;
				set => m_Distance3436 = value;
			}
			private double m_Distance3436 = double.NaN;

			public double Distance4446
			{
				get => m_Distance4446;
				set => m_Distance4446 = value;
			}
			private double m_Distance4446 = double.NaN;

			public bool FinalSetupPlaneLeftSpecified => FinalSetupPlaneLeft.IsValid;
			public CPlane FinalSetupPlaneLeft
			{
				get => m_FinalSetupPlaneLeft;
				set => m_FinalSetupPlaneLeft = value;
			}
			private CPlane m_FinalSetupPlaneLeft = CPlane.NaN;

			public bool FinalSetupPlaneRightSpecified => FinalSetupPlaneRight.IsValid;
			public CPlane FinalSetupPlaneRight
			{
				get => m_FinalSetupPlaneRight;
				set => m_FinalSetupPlaneRight = value;
			}
			private CPlane m_FinalSetupPlaneRight = CPlane.NaN;

			/// <summary>
			/// Projects the positions of teeth 34 and 37 onto the left setup plane and then onto
			/// the occlusal plane before measuring; the result is NaN when either tooth or either
			/// plane is missing.
			/// </summary>
			[XmlIgnore]
			public double Distance3437
			{
				get
				{
					var tooth34 = this[34];
					var tooth37 = this[37];
					if ((tooth34 != null) && (tooth37 != null) && OcclusalPlane.IsValid && FinalSetupPlaneLeft.IsValid)
					{
						var pos34 = OcclusalPlane.projectPoint(FinalSetupPlaneLeft.projectPoint(tooth34.Position));
						var pos37 = OcclusalPlane.projectPoint(FinalSetupPlaneLeft.projectPoint(tooth37.Position));
						return pos34.distanceTo(pos37);
					}
					return double.NaN;
				}
			}

			/// <summary>
			/// Right-side counterpart using teeth 44 and 47 and the right setup plane.
			/// </summary>
			[XmlIgnore]
			public double Distance4447
			{
				get
				{
					var tooth44 = this[44];
					var tooth47 = this[47];
					if ((tooth44 != null) && (tooth47 != null) && OcclusalPlane.IsValid && FinalSetupPlaneRight.IsValid)
					{
						var pos44 = OcclusalPlane.projectPoint(FinalSetupPlaneRight.projectPoint(tooth44.Position));
						var pos47 = OcclusalPlane.projectPoint(FinalSetupPlaneRight.projectPoint(tooth47.Position));
						return pos44.distanceTo(pos47);
					}
					return double.NaN;
				}
			}
		}

		/// <summary>
		/// Holds the six upper anterior teeth; its only extra value is the stored Distance1323,
		/// which defaults to NaN.
		/// </summary>
		[Serializable]
		public class AnteriorUpperSet : ProstheticToothSet
		{
			public AnteriorUpperSet() { }

			[NonSerialized]
			public static string DefaultFilename = "anteriorupper";

			[XmlIgnore]
			public override int[] DefaultToothNumbers { get => [11, 12, 13, 21, 22, 23]; }

			public double Distance1323
			{
				get => m_Distance1323;
				set => m_Distance1323 = value;
			}
			private double m_Distance1323 = double.NaN;

		}

		/// <summary>
		/// Holds the six lower anterior teeth and adds no measurements. Its DefaultFilename is
		/// static, so XmlSerializer ignores it regardless of the attribute on it.
		/// </summary>
		[Serializable]
		public class AnteriorLowerSet : ProstheticToothSet
		{
			public AnteriorLowerSet() { }

			[XmlIgnore]
			public static string DefaultFilename = "anteriorlower";

			[XmlIgnore]
			public override int[] DefaultToothNumbers { get => [31, 32, 33, 41, 42, 43]; }
		}
	}
}
