using System;
using System.Collections.Generic;

using System.Text.RegularExpressions;

using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Ioc;

using System.ComponentModel;

using System.Diagnostics;
using EvreNor.LibraryServices;

using EvreNor.ImplantLibraryUtility;
using EvreNor.SurgicalGuide;

namespace EvreNor
{
	/// <summary>
	/// This class holds all of information for a single tooth, including:
	/// 1) the tooth Parts, created from the object files
	/// 2) the axes
	/// 3) Restorations: Implants, Abutments, Antagonist
	/// </summary>
	[Serializable()]
	public partial class Tooth
	{
		#region  Constructipon Code and Variables

		[NonSerialized]
		private IImplantLibraryAxisInSceneService _implantLibraryAxisService;

		public ImplantConfig ImplantConfig;

		public ImplantConfig ImplantConfigBeforeSelectAbutmentSupportForExistingImplantWasRunOnce;

		private ImplantConfigSetup _ImplantConfigSetup;

		private ImplantConfigs _ImplantConfigs;

		private SurgicalGuideConfiguration _SurgicalGuideConfiguration;

		/// <summary>
		/// restricts the implant library to libraries with names which are complaiant to the regex given here.
		/// classes Revision3D.ProjectFile and Revision3D.ExportToMachine() implements some elementary understanding
		/// of restricting to predefined substructure vs. to own rules. For example "Endo" will be correctly
		/// recognized as endocrown. However, you may also use something like "MyFoo \\d+" to restrict both implant
		/// and sub structure.
		/// 
		/// If this is this is null, no restricting will be made.
		/// </summary>
		public string ImplantLibraryRestrictionRegex = null;  // apply a Regex to implant library name

		/// <summary>
		/// restricts the abutment library to libraries with names which are complaiant to the regex given here.
		/// </summary>
		public string ImplantLibraryRestrictionRegexAbutment = null;  // apply a Regex to implant library name

		private AbutmentDesign _abutmentDesign;

		public bool AbutmentDesignWasCustomized = false;

		/// <summary>
		/// restricts the prosthetic tooth set library to libraries with names which are complaiant to the regex given here.
		/// </summary>
		public string ProstheticToothSetLibraryRestrictionRegEx = null;  // apply a Regex to prosthetic tooth set library name

		/// <summary>
		/// User selection in CAD for a blank keyword. By default GetToothColorByKeyword prefers it
		/// over ToothColor.
		/// </summary>
		public string ToothColorSelection = null;  // color for tooth

		public string OcclusalPlaneRegistrationDeviceID = null;  // id for occlusal plane registration device

		public string GothicArchTracerID = null;  // id for gothic arch tracer

		private Dictionary<string, string> _ToothColorByKeyword = null;  // color for tooth

		private Dictionary<string, string> _ToothColorByKeywordSelection = null;  // color for tooth

		public string ToothColorRenderEffectName = null;  // MaterialName for Rendering

		public ReconstructionType? RemovedReconstructionType = null;

		public ReconstructionType? PritaTrajectReconstructionType = null;

		public string PritaTrajectReconstructionTypeString = null;

		public ImplantType? PritaTrajectImplantType = null;

		public string PritaTrajectImplantTypeString = null;

		public bool? PritaTrajectMesialConnectorFlag = null;

		public PritaTrajectReaderVersionDescriptor? PritaTrajectReaderVersionDescriptor = null;

		public string MultidieDescription = null;

		Dictionary<ConstructionParam, double> m_ConstructionParamsDefaults = null;

		Dictionary<ConstructionParam, double> m_ConstructionParamMinimaDefaults = null;

		Dictionary<ConstructionParam, double> m_ConstructionParamMaximaDefaults = null;

		/// <summary>
		/// <para>
		/// This member is non-null if a construction parameter was set
		/// using the <see cref="PrinterPreset"/> and has set the
		/// <see cref="ApplicationSettings.ConstructionParameterSelectedPrinterPreset"/> so that
		/// the PrinterPreset found should be applied as well to any construction
		/// parameter control. It stores the parameter profiles active before
		/// a different printer preset was selected.
		/// </para>
		/// <para>
		/// After this backup all construction parameters have been reset to default
		/// values (<see cref="Config.DefaultParameters"/>) and the general starting/
		/// reference point which is always 10um smaller than the standard values
		/// of these defaults (see <see cref="ConstructionParamSetting.ApplySettingsDefaults"/>).
		/// </para>
		/// <para>
		/// Note that althoug a print preset defines values for
		/// non-construction parameter settings only construction parameters
		/// are backuped and reset or restored by it.
		/// </para>
		/// <para>
		/// Note that even if <see cref="ApplicationSettings.ConstructionParameterSelectedPrinterPreset"/>
		/// is <c>null</c> parameters may have been changed afterwards and applications
		/// and users are not aware that they do not match to the referenced printer profile in
		/// <see cref="ApplicationSettings.ConstructionParameterSelectedPrinterPreset"/> anymore.
		/// </para>
		/// </summary>
		Dictionary<ConstructionParam, PrinterPresetXML.ConstructionParamSetting> m_ConstructionParamBackupBeforePrinterPresetSelection = null;

		/// <summary>
		/// 0 stands for a tooth without a number, which the constructor accepts.
		/// </summary>
		int m_ToothNumber = 0;

		Vec3? m_EstimatedAxisMesial = null;

		Vec3? m_EstimatedCenter = null;

		Jaw m_Jaw = null;

		bool m_Selected = false;

		ReconstructionType m_RecoType = ReconstructionType.Undefined;

		bool? _ImplantTypeForManualScrewChannelDefinition;

		#region backup for json helper, only use these members in json helper and in nowhere else

		/// <summary>
		/// this member is only used by the json exporter to determine if the RestrictToothGingivaCutDefinedByCustomParametersToAreaCloseToMargins
		/// setting would have been activated if the json code would not have disabled the RestrictToothGingivaCutDefinedByCustomParametersToAreaCloseToMargins
		/// setting for the JSON writer case. This is used to run an additional automated optimization step in order to find the 
		/// largest margin thickness, that equals or is smaller than the initial vale and that allows occlusal surface sealing.
		/// 
		/// This idea behind is that with RestrictToothGingivaCutDefinedByCustomParametersToAreaCloseToMargins the tool can use a smaller
		/// margin thickness that is safe, while the same margin thickness could cause occlusal holes when used without this
		/// optimization switch.
		/// </summary>
		public bool PreconditionedGingiva = false;

		#endregion backup for json helper, only use these members in json helper and in nowhere else

		/// <summary>
		/// holds the request to raise events. As long as <see cref="_RaiseOnChangedEventLockCounter"/>
		/// is positive, the events are stored in this field, but not raised.
		/// The event are raised as soon as <see cref="_RaiseOnChangedEventLockCounter"/>
		/// is decreased to the value zero.
		///
		/// note this is merely to allow that often-enabled and often-disabled of tooth restoration hints
		/// or a CAD widget call the tooth feature change notifications and handling and handling a lot of axis visualization updates only once where updates
		/// to visuals would otherwise not be helpful.
		///
		/// </summary>
		[NonSerialized]
		int _RaiseOnChangedEventLockCounter = 0;

		[NonSerialized]
		private List<ChangedEventArgs> _RaiseOnChangedEventQueue = null;

		#region Axis visualization

		AxisVisualizationType m_AxisVisualizationType = AxisVisualizationType.Disabled;

		/// <summary>
		/// this delegate is used to draw a aritificial hook of a custom marker shape into the AXIS
		/// visualization, usually such as a bar attachment
		///
		/// Part of non serialized member.
		///
		/// </summary>
		[NonSerialized]
		public Func<Tooth, bool> AxisVisualizationInsertionCustomMarkerDelegate = null;

		[NonSerialized]
		AxisInfo _bridgeInsertionInfo = null;

		/// <summary>
		/// negated variable might mean false == ShowLegendIn3D set and true == HideLegendIn3D is set and both false means not set
		///
		/// Part of non serialized member.
		///
		/// </summary>
		[NonSerialized]
		private bool? _AxisVisualizationShowLegendIn3D = null;

		/// <summary>
		/// Event that is triggered when you change or when you need to change the displayed tooth axes
		/// </summary>
		[NonSerialized]
		public OnToothAxesChangedEventHandler OnToothAxesChanged = null;

		[NonSerialized]
		int _TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent = 0;

		[NonSerialized]
		bool _updateAxisVisualizationDeferredPending = false;

		[NonSerialized]
		System.Windows.Threading.DispatcherPriority _updateAxisVisualizationDeferredPendingWithPriority;

		[NonSerialized]
		bool _updateAxisVisualizationDeferredPendingAsyncAwait = false;

		#endregion Axis visualization

		[NonSerialized]
		int NeighborLockCount = 0;

		[NonSerialized]
		NeighborCacheHolder NeighborCache = null;

		[NonSerialized]
		ObjectPartInfo _SelectedToothPartInfo = null;

		[NonSerialized]
		public List<WeakReference> m_DebugHelper_PartsRemovedLately = null;

		public CoordinateSystem ImplantPositionCoordinateSystem;

		public string DebugInformationDeveloperTag = null;

		#endregion  Constructipon Code and Variables

		//*****************************************************************************************************************
		// some services
		//*****************************************************************************************************************

		internal IImplantLibraryAxisInSceneService ImplantLibraryAxisService
		{
			// Resolved through DependencyLocator on first use. The field is not serialized, so a
			// deserialized tooth resolves it again. The setter allows a different service to be
			// supplied.
			get => _implantLibraryAxisService ?? (_implantLibraryAxisService = DependencyLocator.GetDependency<IImplantLibraryAxisInSceneService>());
			set => _implantLibraryAxisService = value;
		}

		#region properties

		[field: NonSerialized] public virtual event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string info)
		{
			// Copying the handler to a local means an unsubscribe between the null check and the
			// call cannot cause a null dereference.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(info));
			}
		}

		public override string ToString()
		{
			return "Tooth[" + ToothNumber + ", nParts=" + Parts.Count + "]";
		}

		public System.Nullable<bool> IsArticulated
		{
			get
			{
				return this.Jaw.HasArticulatorDataAlignmentAssumed;
			}
		}

		/// <summary>
		/// Accepts the numbers 11..48 whose units digit is 1..8, which limits them to quadrants 1
		/// to 4. For example 19, 20, 30 and 51 are invalid.
		/// </summary>
		public static bool VALID_TOOTH_NUMBER(int TN)
		{
			return ((TN > 10) && (TN < 50) && ((TN % 10) > 0) && ((TN % 10) < 9));
		}

		public static bool INVALID_TOOTH_NUMBER(int TN)
		{
			return !VALID_TOOTH_NUMBER(TN);
		}

		/// <summary>
		/// Write-once: only an assignment made while the field is null takes effect, and later ones
		/// are ignored. ImplantConfigs is built from that setup and is write-once as well. It is
		/// therefore not rebuilt if the setup is assigned again after a null.
		/// </summary>
		public ImplantConfigSetup ImplantConfigSetup
		{
			get => _ImplantConfigSetup;
			set
			{
				if (_ImplantConfigSetup == null)
				{
					_ImplantConfigSetup = value;
					this.ImplantConfigs = new ImplantConfigs(_ImplantConfigSetup);
				}
			}
		}

		public ImplantConfigs ImplantConfigs
		{
			get => _ImplantConfigs;

			private set
			{
				if (_ImplantConfigs == null)
				{
					_ImplantConfigs = value;
				}
			}
		}

		/// <summary>
		/// The getter creates an empty configuration on demand and never returns null. The setter
		/// links the sleeve, drill and drill handle back to this tooth. Assigning null makes the
		/// next read create a new configuration.
		/// </summary>
		public SurgicalGuideConfiguration SurgicalGuideConfiguration
		{
			get
			{
				if (_SurgicalGuideConfiguration == null)
				{
					_SurgicalGuideConfiguration = new SurgicalGuideConfiguration();
				}

				return _SurgicalGuideConfiguration;
			}
			set
			{
				_SurgicalGuideConfiguration = value;
				if (_SurgicalGuideConfiguration != null)
				{
					if (_SurgicalGuideConfiguration.Sleeve != null)
						_SurgicalGuideConfiguration.Sleeve.Tooth = this;
					if (_SurgicalGuideConfiguration.Drill != null)
						_SurgicalGuideConfiguration.Drill.Tooth = this;
					if (_SurgicalGuideConfiguration.DrillHandle != null)
						_SurgicalGuideConfiguration.DrillHandle.Tooth = this;
				}
			}
		}

		/// <summary>
		/// Maps a tooth number onto a running index along one arch, so that neighbours differ by
		/// one. The upper jaw runs from 101 (18) to 108 (11), then from 109 (21) to 116 (28). The
		/// lower jaw runs from 201 (38) to 208 (31), then from 209 (41) to 216 (48). Invalid
		/// numbers give 0.
		/// </summary>
		public static int TOOTH_NUMBER_TO_EXTENDED(int TN)
		{
			if (INVALID_TOOTH_NUMBER(TN))
				return 0;

			// Quadrants 1 and 3 count down toward the midline, so 18 → 100 + (8 - 8) + 1 = 101.
			// Quadrants 2 and 4 count up, so 21 → 100 + 1 + 8 = 109.
			int ofs = ((TN < 30) ? 100 : 200);
			if ((TN / 10) % 2 == 1)
				return ofs + (8 - (TN % 10)) + 1;
			else
				return ofs + (TN % 10) + 8;
		}

		public AbutmentDesign AbutmentDesign
		{
			set
			{
				_abutmentDesign = value;
			}
			get
			{
				return _abutmentDesign;
			}
		}

		//
		// color
		//

		public Dictionary<string, string> ToothColorsByKeywords
		{
			// Returns a copy taken under the lock, never null, so callers may change it without
			// affecting the tooth. The colour maps share the lock on m_ConstructionParams with the
			// setter and getter below.
			get
			{
				lock (m_ConstructionParams)
				{
					if (_ToothColorByKeyword == null)
						return new Dictionary<string, string>();
					else
						return new Dictionary<string, string>(_ToothColorByKeyword);
				}
			}
		}

		public Dictionary<string, string> ToothColorsByKeywordsSelection
		{
			get
			{
				lock (m_ConstructionParams)
				{
					if (_ToothColorByKeywordSelection == null)
						return new Dictionary<string, string>();
					else
						return new Dictionary<string, string>(_ToothColorByKeywordSelection);
				}
			}
		}

		/// <summary>
		/// Returns the colour keyword for a part type, or null when none applies. The rules are
		/// tried in order. First comes the newer "ProstheticBaseWithTeeth" keyword, if a colour is
		/// set for it. Next is "ProstheticTooth" for partial framework and prosthetic tooth
		/// reconstructions. Last is a fixed mapping that does not check whether a colour exists.
		/// </summary>
		public string ToothColorPartTypeToKeyword(ToothPartType partType)
		{
			string keywordProstheticToothWithGingiva = "ProstheticBaseWithTeeth";
			string keywordProstheticToothWithGingivaOld = "ProstheticMonoblock";
			string dummy1 = null;

			// True only for a monoblock part when neither the user selection nor the stored
			// colours hold a non-blank value under the old "ProstheticMonoblock" keyword.
			bool monoblockNotDefinedOrNotFound =
				(partType == ToothPartType.ProstheticMonoblock)
				&& (!ToothColorsByKeywordsSelection.TryGetValue(keywordProstheticToothWithGingivaOld, out dummy1)
					|| string.IsNullOrWhiteSpace(dummy1))
					&& (!ToothColorsByKeywords.TryGetValue(keywordProstheticToothWithGingivaOld, out dummy1)
						|| string.IsNullOrWhiteSpace(dummy1))
						;


			// A monoblock part enters here only in two cases. Either it has no colour under the
			// old keyword, or merging to a separate base-with-teeth file is disabled and the tooth
			// has no ProstheticBaseWithTeeth part.
			if ((partType == ToothPartType.ProstheticMonoblock) && (monoblockNotDefinedOrNotFound
				|| !Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockFileNameSeparateForProstheticBaseWithTeeth
					&& this[ToothPartType.ProstheticBaseWithTeeth] == null)
				|| partType == ToothPartType.ProstheticBaseWithTeeth
				|| partType == ToothPartType.ProstheticBase
				|| partType == ToothPartType.AdaptedProstheticBase
				|| partType == ToothPartType.ProstheticTooth
				)
			{
				string dummy2 = null;
				// The new keyword is returned only if its colour is non-blank in the selection or
				// in the stored map. Otherwise the later rules decide.
				if (ProstheticToothSet.IsProstheticBaseWithTeethProtheticMonoblockConfigurationMode(this)
					.GetValueOrDefault(false) || (partType == ToothPartType.ProstheticBaseWithTeeth))
				{
					if ((ToothColorsByKeywordsSelection.TryGetValue(keywordProstheticToothWithGingiva, out dummy2)
						&& !string.IsNullOrWhiteSpace(dummy2)) || (
						ToothColorsByKeywords.TryGetValue(keywordProstheticToothWithGingiva, out dummy2) &&
						!string.IsNullOrWhiteSpace(dummy2)
						))
					{
						return keywordProstheticToothWithGingiva;
					}
				}
			}

			if (this.ReconstructionType == ReconstructionType.PartialFramework || this.ReconstructionType == ReconstructionType.ProstheticTooth)
			{
				if (ToothPartTypeCollection.MergedBridgesOrWaxupsOrPonticsOrTeethExcludingSubstructuresAndOtherAppliances.Contains(partType))
				{
					string dummy3 = null;
					// Only the stored colours are checked here, not the user selection in CAD.
					if (ToothColorsByKeywords != null && ToothColorsByKeywords.TryGetValue("ProstheticTooth", out dummy3)
					&& !string.IsNullOrWhiteSpace(dummy3))
					{
						return "ProstheticTooth";
					}
				}
			}

			{
				switch (partType)
				{
					case ToothPartType.ProstheticBase:
					case ToothPartType.AdaptedProstheticBase:
					case ToothPartType.ProstheticBaseBottom:
					case ToothPartType.VirtualGingivaDesignBase:
					case ToothPartType.VirtualGingivaDesignBaseForOrthoPlan:
					case ToothPartType.VirtualGingivaDesignBaseReduced:
					case ToothPartType.VirtualGingivaDesignBottom:
						return "ProstheticGingiva";

					default:
						// Monoblock and base-with-teeth parts that reach this point fall back to
						// the old keyword, even if no colour is stored under it.
						if (partType == ToothPartType.ProstheticMonoblock || partType == ToothPartType.ProstheticBaseWithTeeth)
						{
							return keywordProstheticToothWithGingivaOld;
						}
						else
						if (partType == ToothPartType.ProstheticTooth || partType == ToothPartType.ProstheticToothLibraryModel
						|| (this.ReconstructionType == ReconstructionType.ProstheticTooth || GetPartByType(ToothPartType.ProstheticTooth) != null)
						&& ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(partType))
						{
							return "ProstheticTooth";
						}
						else
						if (partType == ToothPartType.Abutment
						|| partType == ToothPartType.AbutmentTop
						|| partType == ToothPartType.AbutmentEditInterface
						|| (partType == ToothPartType.AbutmentBottom &&
							this.ImplantTypeHasAbutment)
						)
						{
							return "Abutment";
						}
						break;
				}
			}

			return null;
		}

		/// <summary>
		/// A blank keyword writes the tooth-wide colour field. Otherwise the keyword map is created
		/// on first use and the entry is replaced. User selection in CAD and stored colours are
		/// kept apart, so a selection overrides on reading without losing the stored value.
		/// </summary>
		public void SetToothColorByKeyword(string keyword, string color, bool isUserSelectionInCAD)
		{
			lock (m_ConstructionParams)
			{
				if (string.IsNullOrWhiteSpace(keyword))
				{
					if (isUserSelectionInCAD)
					{
						this.ToothColorSelection = color;
					}
					else
					{
						this.ToothColor = color;
					}
					return;
				}

				if (isUserSelectionInCAD)
				{
					if (_ToothColorByKeywordSelection == null)
						_ToothColorByKeywordSelection = new Dictionary<string, string>();
					_ToothColorByKeywordSelection[keyword] = color;
				}
				else
				{
					if (_ToothColorByKeyword == null)
						_ToothColorByKeyword = new Dictionary<string, string>();
					_ToothColorByKeyword[keyword] = color;
				}
			}
		}

		/// <summary>
		/// Sets the stored colour, not a user selection in CAD.
		/// </summary>
		public void SetToothColorByKeyword(string keyword, string color)
		{
			SetToothColorByKeyword(keyword, color, false);
		}

		/// <summary>
		/// With lookAtUserSelectionInCAD null, the user selection wins and the stored colour is the
		/// fallback. True reads only the selection, and false reads only the stored colour. Blank
		/// entries count as absent, and null is returned when nothing is found.
		/// </summary>
		public string GetToothColorByKeyword(string keyword, bool? lookAtUserSelectionInCAD = null)
		{
			lock (m_ConstructionParams)
			{
				// A blank keyword reads the tooth-wide ToothColorSelection and ToothColor fields
				// instead of the keyword maps.
				if (string.IsNullOrWhiteSpace(keyword))
				{
					if (
						(lookAtUserSelectionInCAD != false)
						&& (!string.IsNullOrWhiteSpace(this.ToothColorSelection))
						)
						return this.ToothColorSelection;

					if (
						(lookAtUserSelectionInCAD != true)
						&& (!string.IsNullOrWhiteSpace(this.ToothColor))
						)
						return this.ToothColor;
				}
				else
				{
					if (
						(lookAtUserSelectionInCAD != false)
						&& (_ToothColorByKeywordSelection != null) && (_ToothColorByKeywordSelection.ContainsKey(keyword))
						&& (!string.IsNullOrWhiteSpace(_ToothColorByKeywordSelection[keyword]))
						)
						return _ToothColorByKeywordSelection[keyword];
					if (
						(lookAtUserSelectionInCAD != true)
						&& (_ToothColorByKeyword != null) && (_ToothColorByKeyword.ContainsKey(keyword))
						&& (!string.IsNullOrWhiteSpace(_ToothColorByKeyword[keyword]))
					)
						return _ToothColorByKeyword[keyword];
				}
			}
			return null;
		}
		//
		// color done
		//
		public ImplantType? RemovedImplantType { get; set; }

		/// <summary>
		/// Holds a path name and an already loaded description of an existing (intra-oral scanned) implant that will be used.
		/// 
		/// Holds a null value if no existing implant should be used as a base for construction.
		/// </summary>
		public KeyValuePair<string, solverenScanManager.Model.ImplantReference>? PritaTrajectImplantReferenceFile { set; get; } = null;

		/// <summary>
		/// Holds a path name and an already loaded description of an implant position (intra-oral scanned implant referece) for 
		/// implants that do not need to use a myda file for the implant.
		/// 
		/// Holds a null value if no existing implant should be used as a base for construction.
		/// </summary>
		public KeyValuePair<string, ProjectFileXML.ImplantPosition>? PritaTrajectImplantPositionFile { set; get; } = null;

		public KeyValuePair<string, Vec3[]>? PritaTrajectMarginFile { set; get; } = null;

		public KeyValuePair<string, Vec3[]>? PritaTrajectInsertionDirectionFile { set; get; } = null;

		/// <summary>
		/// Inverse of TOOTH_NUMBER_TO_EXTENDED. Only 101..116 and 201..216 map back. Everything
		/// else, including 0, 100, 117 and 200, gives 0, and NEXT and PREV rely on that to stop at
		/// the ends of an arch.
		/// </summary>
		public static int TOOTH_NUMBER_FROM_EXTENDED(int TNE)
		{
			if ((TNE <= 100) || (TNE > 216) || ((TNE > 116) && (TNE <= 200)))
				return 0;

			// x is 10 for the upper arch and 30 for the lower. Indices 1..8 give quadrant 1 or 3
			// counting down (101 → 18, 208 → 31). Indices 9..16 give quadrant 2 or 4 (109 → 10 + 2
			// + 9 = 21, 216 → 30 + 2 + 16 = 48).
			int x = ((TNE / 100) - 1) * 20 + 10;
			int y = TNE % 100;
			if (y <= 8)
				y = x + (8 - y) + 1;
			else
				y = x + 2 + y;
			return y;
		}

		/// <summary>
		/// Steps one position along the arch and crosses the midline: 18 → 17, 11 → 21, 31 → 41. At
		/// the end of an arch it returns 0 (28 → 117 → 0), and it never moves into the other jaw.
		/// An invalid input also gives 0, because index 0 + 1 is rejected.
		/// </summary>
		public static int TOOTH_NUMBER_NEXT(int TN)
		{
			return TOOTH_NUMBER_FROM_EXTENDED(TOOTH_NUMBER_TO_EXTENDED(TN) + 1);
		}

		/// <summary>
		/// Mirror of TOOTH_NUMBER_NEXT: 21 → 11 and 41 → 31. Both 18 and 38 give 0, because indices
		/// 100 and 200 are rejected.
		/// </summary>
		public static int TOOTH_NUMBER_PREV(int TN)
		{
			return TOOTH_NUMBER_FROM_EXTENDED(TOOTH_NUMBER_TO_EXTENDED(TN) - 1);
		}

		/// <summary>
		/// Neighbours must be adjacent along one arch. So 11 and 21 count as neighbours, while 28
		/// and 38, or 18 and 48, never do.
		/// </summary>
		public static bool TOOTH_NUMBERS_ARE_NEIGHBORS(int TN1, int TN2)
		{
			if (INVALID_TOOTH_NUMBER(TN1) || INVALID_TOOTH_NUMBER(TN2))
				return false;
			return ((TOOTH_NUMBER_PREV(TN1) == TN2) || (TOOTH_NUMBER_NEXT(TN1) == TN2));
		}

		/// <summary>
		/// Quadrants 1 and 2 are the upper jaw. Invalid numbers give false here, unlike the left
		/// and right tests below, which give null.
		/// </summary>
		public static bool TOOTH_NUMBER_IS_UPPER_JAW(int TN)
		{
			if (INVALID_TOOTH_NUMBER(TN))
				return false;

			int Q = TN / 10;
			if ((Q == 1) || (Q == 2))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Quadrants 2 and 3 are on the patient's left. Invalid numbers give null, not false.
		/// </summary>
		public static bool? TOOTH_NUMBER_IS_LEFT_FROM_PATIENT_VIEW(int TN)
		{
			if (INVALID_TOOTH_NUMBER(TN))
				return null;

			int Q = TN / 10;
			if ((Q == 2) || (Q == 3))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Quadrants 1 and 4 are on the patient's right. Invalid numbers give null.
		/// </summary>
		public static bool? TOOTH_NUMBER_IS_RIGHT_FROM_PATIENT_VIEW(int TN)
		{
			if (INVALID_TOOTH_NUMBER(TN))
				return null;

			int Q = TN / 10;
			if ((Q == 1) || (Q == 4))
				return true;
			else
				return false;
		}

		/// <summary>
		/// May return null if ImplantType is not <see cref="ImplantType.WithoutAbutment"/> or <see cref="ImplantType.CustomAbutment"/> as this property
		/// would not make sense in this case.
		/// </summary>
		public bool? ImplantConstructionOcclusallyScrewed
		{
			// WithoutAbutment counts as occlusally screwed only when no CrownBottom part exists.
			// CustomAbutment is always false, and every other implant type gives null.
			get
			{
				return this.ImplantType == ImplantType.WithoutAbutment
					? (this[ToothPartType.CrownBottom] == null) 
					: (this.ImplantType == ImplantType.CustomAbutment
					? false : default(bool?));
			}
		}

		/// <summary>
		/// Getter only, cannot be set. Returns true if an additional screw channel part shall be saved for production,
		/// depending on the construction parameter <see cref="ImplantCloseHoleMode"/> and the application setting
		/// <see cref="ApplicationSettings.SaveToFileForProductionAlsoSeparateScrewChannel"/>.
		/// </summary>
		public bool ImplantSaveAdditionalScrewChannelPart
		{
			get
			{
				// Follows the same 0-or-NaN rule as ImplantCloseHoleMode. An unset parameter
				// follows the application settings, and a set one follows the mode stored on the
				// tooth.
				var mode = GetConstructionParam(ConstructionParam.ImplantCloseHoleMode, false);

				if (double.IsNaN(mode) || mode == 0)
				{
					if (Config.ApplicationSettings.SaveToFileForProductionAlsoSeparateScrewChannel
								&& (!Config.ApplicationSettings.SaveToFileForProductionAlsoSeparateScrewChannelButOnlyIfClosed
									|| Config.ApplicationSettings.ImplantCloseHoles))
					{
						return true;
					}
				}
				else
				{
					// objection: if parameter was set to HolesDifferent then it is not allowed to return false,
					// even if application setting was later added.
					if (Config.ApplicationSettings.SaveToFileForProductionAlsoSeparateScrewChannel
						&& (!Config.ApplicationSettings.SaveToFileForProductionAlsoSeparateScrewChannelButOnlyIfClosed))
					{
						return true;
					}
					// Only the three modes that carry an additional screw channel mesh return true
					// here. The ImplantCloseHoles application setting is not consulted on this
					// branch.
					switch (this.ImplantCloseHoleMode)
					{
						case ImplantCloseHoleMode.ForceCloseHolesMode1WithAdditionalScrewChannelMesh:
						case ImplantCloseHoleMode.ForceCloseHolesMode2WithAdditionalScrewChannelMesh:
						case ImplantCloseHoleMode.ForceCloseHolesMode3WithAdditionalScrewChannelMesh:
							return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// must translate <see cref="ConstructionParam.ImplantCloseHoleMode"/> and <see cref="ApplicationSettings.ImplantCloseHoles"/> + <see cref="ApplicationSettings.ImplantCloseHolesAlgorithmType"/>
		/// and also <see cref="ApplicationSettings.ImplantCloseHolesAlgorithmType"/>
		/// </summary>
		public ImplantCloseHoleMode ImplantCloseHoleMode
		{
			// A parameter value of 0 or NaN means the mode is not set on this tooth, and the
			// application settings decide. Any other value is rounded to the nearest integer and
			// cast. A stored 0 can therefore never select an enum member directly.
			get
			{
				var mode = GetConstructionParam(ConstructionParam.ImplantCloseHoleMode, false);
				if (double.IsNaN(mode) || mode == 0)
				{
					if (Config.ApplicationSettings.ImplantCloseHoles)
					{
						var closeHoleMode = Config.ApplicationSettings.ImplantCloseHolesAlgorithmType;

						if (Config.ApplicationSettings.SaveToFileForProductionAlsoSeparateScrewChannel)
						{
							// This arithmetic assumes two things about the enum. Every
							// WithAdditionalScrewChannelMesh member lies 10 above its
							// WithoutAdditionalScrewChannelMesh counterpart, and mode 3 lies 1
							// above mode 2 in both ranges. Reordering the enum breaks this
							// mapping.
							closeHoleMode = closeHoleMode + 10;
						}

						if (Config.ApplicationSettings.ImplantCloseHoleAlgorithmTypeSwitchTypeTwoToThree)
						{
							if (closeHoleMode == (int)ImplantCloseHoleMode.ForceCloseHolesMode2WithoutAdditionalScrewChannelMesh
							   || closeHoleMode == (int)ImplantCloseHoleMode.ForceCloseHolesMode2WithAdditionalScrewChannelMesh
								)
							{
								// Runs after the +10 step, so both the plain and the screw-channel
								// variant of mode 2 are moved to mode 3.
								closeHoleMode++;
							}
						}

						return (ImplantCloseHoleMode)closeHoleMode;
					}
					else
					{
						// With ImplantCloseHoles off in the application settings, this is always
						// the result.
						return ImplantCloseHoleMode.DisabledIgnoringApplicationSettings;
					}
				}
				else
				{
					// Math.Round rounds halves to even by default, so 2.5 becomes 2. A value that
					// is not a member of the enum is cast without error.
					return (ImplantCloseHoleMode)(int)Math.Round(mode);
				}
			}
		}

		#region parameters Materials/ RenderEffect
		/// <summary>
		/// material for milling or bite guide production
		/// </summary>
		public string Material = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string MaterialName = "";

		/// <summary>
		/// material for overpressing
		/// </summary>
		public string MaterialOverpress = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string MaterialNameOverpress = "";

		/// <summary>
		/// material for abutment
		/// </summary>
		public string MaterialAbutment = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string MaterialNameAbutment = "";

		/// <summary>
		/// material for crown or bridge
		/// </summary>
		public string MaterialThimbleCrown = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string MaterialNameThimbleCrown = "";

		/// <summary>
		/// material for crown or bridge
		/// </summary>
		public string MaterialThimbleSubstructure = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string MaterialNameThimbleSubstructure = "";

		/// <summary>
		/// material for crown or bridge
		/// </summary>
		public string MaterialBar = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string MaterialNameBar = "";

		/// <summary>
		/// material for post and core
		/// </summary>
		public string PostAndCoreMaterial = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string PostAndCoreMaterialName = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string RenderEffectMaterialName = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string RenderEffectMaterialNameAbutment = "";

		/// <summary>
		/// material name for production
		/// </summary>
		public string MaterialModel = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string MaterialNameModel = "";

		public string MaterialModelGingiva = "";

		public string MaterialNameModelGingiva = "";

		/// <summary>
		/// material or bite guide production
		/// </summary>
		public string MaterialSurgicalGuide = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string MaterialNameSurgicalGuide = "";

		/// <summary>
		/// material for implant stud production
		/// </summary>
		public string MaterialFixationGuide = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string MaterialNameFixationGuide = "";

		/// <summary>
		/// material for prosthetic tooth
		/// </summary>
		public string MaterialProstheticTooth = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string MaterialNameProstheticTooth = "";

		/// <summary>
		/// material for prosthetic gingiva
		/// </summary>
		public string MaterialProstheticGingiva = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string MaterialNameProstheticGingiva = "";

		/// <summary>
		/// material for prosthetic monoblock
		/// </summary>
		public string MaterialProstheticMonoblock = "";

		/// <summary>
		/// MaterialName for Rendering
		/// </summary>
		public string MaterialNameProstheticMonoblock = "";

		public string MaterialProstheticBaseWithTeeth = "";

		public string MaterialNameProstheticBaseWithTeeth = "";


		public string MaterialPartialFramework = "";

		public string MaterialNamePartialFramework = "";

		/// <summary>
		/// Colour returned for a blank keyword when no user selection applies.
		/// </summary>
		public string ToothColor = "";  // color for tooth
		#endregion parameters Materials/ RenderEffects, automatically upated

		public string FilenamePrefix = "";

		public string FilenamePrefixAbutment = "";

		/// <summary>
		/// Also serves as the lock object for the tooth colour maps.
		/// </summary>
		Dictionary<ConstructionParam, double> m_ConstructionParams = new Dictionary<ConstructionParam, double>();
		Dictionary<ConstructionParam, double> m_ConstructionParamMinima = new Dictionary<ConstructionParam, double>();
		Dictionary<ConstructionParam, double> m_ConstructionParamMaxima = new Dictionary<ConstructionParam, double>();
		Dictionary<ConstructionParam, double> m_ConstructionParamStepSize = new Dictionary<ConstructionParam, double>();

		List<ToothPart> m_Parts = new List<ToothPart>();

		ImplantType m_ImplantType = ImplantType.None;

		ConstructionParamCollection m_UsedConstructionParams = new ConstructionParamCollection();

		/// <summary>
		/// Axes start as NaN until they are assigned.
		/// </summary>
		Vec3 m_AxisInsertion = Vec3.NaN;
		Vec3 m_AxisTelescope = Vec3.NaN;
		Vec3 m_AxisEndoCrownPost = Vec3.NaN;
		Vec3 m_AxisHybridCrownBottom = Vec3.NaN;
		Vec3 m_AxisAbutmentTop = Vec3.NaN;

		[NonSerialized]
		IDictionary<ConstructionParam, int> _debug_constructionParamsInAnyBackupCount = new Dictionary<ConstructionParam, int>();

		#endregion properties

		#region properties

		bool m_connectToMesial = true;

		#endregion properties

		// no longer needed for you, but needed for me for being
		// able to debug things
		#region Debug/ Developer Debug Stuff, Debugging, Debug

		public readonly string DebugInformationConstructedByCallStack = Environment.StackTrace;

		#endregion Debug/ Developer Debug Stuff, Debugging, Debug

		#region Construction

		public Tooth()
		{
		}

		/// <summary>
		/// Zero is accepted, as well as any number ValidToothNumber accepts. Any other value throws
		/// ToothException.
		/// </summary>
		public Tooth(int toothNumber)
		{
			if (ValidToothNumber(toothNumber) || toothNumber == 0)
			{
				m_ToothNumber = toothNumber;
			}
			else
			{
				throw new ToothException(this, "Invalid tooth number used");
			}
		}

		#endregion Construction

		#region logic helpers

		/// <summary>
		/// Any non-null description counts as multidie, even an empty string.
		/// </summary>
		public bool IsMultidie => this.MultidieDescription != null;

		/// <summary>
		/// note this function does not have an equivalent in the LockedParameters method as we do
		/// not want this information to be changed after construction of a dental project anyway for rule-checker reasons.
		/// </summary>
		/// <param name="treatImplantsAsGingivaScans">if ImplantType is not None, and if this value is true, 
		/// then it is assumed the preparation is a gingiva model scan.</param>
		/// <returns>returns null if no idea, false if its a jaw surface scan, true if its a gingival surface scan.</returns>
		public bool? IsPreparationTypeGingiva(bool treatImplantsAsGingivaScans)
		{
			if (this.IsMultidie)
				return false;

			var implantType = this.ImplantType;
			var implantMaskOnly = false;

			// Both default(ImplantType) and None count as no implant here.
			if (implantType != default(ImplantType) && implantType != ImplantType.None)
			{
				implantMaskOnly = true;

				if (implantType == ImplantType.PostAndCore)
					return false;

				if (!treatImplantsAsGingivaScans)
					return false;
			}

			var reconstructionType = this.ReconstructionType;

			if (ReconstructionTypeCollection.Pontics.Contains(reconstructionType))
				return true;

			switch (reconstructionType)
			{
				case ReconstructionType.BarSegment:
				case ReconstructionType.WaxupPontic:
				case ReconstructionType.ProstheticTooth:
				case ReconstructionType.BiteSplintGap:
				case ReconstructionType.WaxupSecondary:
				case ReconstructionType.Attachment:
				case ReconstructionType.PreManufacturedDenture:
				case ReconstructionType.MockupTooth:
					// NOTE: NEVER EVER RETURN FALSE IN THIS CASE OR AUTO-SCANNING DITHER WILL NOT WORK ANYMORE!
					return true;
			}

			// For an implant tooth this is reached only when treatImplantsAsGingivaScans is true,
			// so a substructure scan still gives false. It must stay ahead of the implant check
			// below.
			if (implantType == ImplantType.SubstructureScan)
				return false;

			if (treatImplantsAsGingivaScans && implantMaskOnly)
			{
				return true;
			}

			// Every reconstruction type not listed in this switch gives false.
			switch (reconstructionType)
			{
				// we are not sure there
				case ReconstructionType.GenericConstructionObject:
				case ReconstructionType.MissingTooth:// this doesnt needs any preparation
				case ReconstructionType.LibraryTooth:
				case ReconstructionType.Antagonist:
				case ReconstructionType.ImplantGuide:
				case ReconstructionType.PartialFramework:
				case ReconstructionType.BiteSplintTooth:
				case ReconstructionType.ImplantPlanningTooth:
					return null;

				default:
					return false;
			}
		}
		#endregion logic helpers

		#region other methods to return something useful

		/// <summary>
		/// Swaps to the other side of the same jaw: 1 ↔ 2 and 3 ↔ 4. Any quadrant outside 1..4
		/// gives 0.
		/// </summary>
		public static int GetOpposedQuadrant(int quadrant)
		{
			if (quadrant > 0 && quadrant < 5)
			{
				if (quadrant % 2 != 0)
					return quadrant + 1;

				return quadrant - 1;
			}
			else
			{
				return 0;
			}
		}

		public int OpposedQuadrant => GetOpposedQuadrant(this.Quadrant);

		/// <summary>
		/// With a quadrant outside 1..4 the opposed quadrant is 0. The result is then just the
		/// position in the quadrant, which is not a valid tooth number.
		/// </summary>
		public int ToothNumberInOpposedQuadrant => this.OpposedQuadrant * 10 + this.PositionInQuadrant;

		/// <summary>
		/// may return null
		/// </summary>
		public Tooth ToothInOpposedQuadrant => this.Jaw[this.ToothNumberInOpposedQuadrant];

		public static int GetToothNumberInOpposedQuadrant(int toothNumber)
		{
			// Invalid numbers return 0 before any quadrant arithmetic, so callers can test the
			// result with VALID_TOOTH_NUMBER.
			if (Tooth.INVALID_TOOTH_NUMBER(toothNumber))
				return 0;

			return GetOpposedQuadrant(GetQuadrant(toothNumber)) * 10
				+ GetPositionInQuadrant(toothNumber);
		}

		#endregion other methods to return something useful

		#region Minima and Maxima and Default Values for ConstructionParameters

		/// <summary>
		/// With overwriteExisting, the three default maps are replaced, so defaults of parameters
		/// no longer defined are dropped. Without it, only missing keys are added and the first
		/// stored value wins. Step sizes are not stored.
		/// </summary>
		public void StoreAllCurrentlyDefinedConstructionParamsInHiddenStorage(bool overwriteExisting)
		{
			if (this.m_ConstructionParamsDefaults == null || overwriteExisting)
			{
				m_ConstructionParamsDefaults = new Dictionary<ConstructionParam, double>();
			}

			foreach (var k in this.m_ConstructionParams.Keys)
			{
				if (overwriteExisting || !m_ConstructionParamsDefaults.ContainsKey(k))
				{
					m_ConstructionParamsDefaults[k] = m_ConstructionParams[k];
				}
			}

			if (this.m_ConstructionParamMinimaDefaults == null || overwriteExisting)
			{
				m_ConstructionParamMinimaDefaults = new Dictionary<ConstructionParam, double>();
			}
			foreach (var k in this.m_ConstructionParamMinima.Keys)
			{
				if (overwriteExisting || !m_ConstructionParamMinimaDefaults.ContainsKey(k))
				{
					m_ConstructionParamMinimaDefaults[k] = m_ConstructionParamMinima[k];
				}
			}

			if (this.m_ConstructionParamMaximaDefaults == null || overwriteExisting)
			{
				m_ConstructionParamMaximaDefaults = new Dictionary<ConstructionParam, double>();
			}
			foreach (var k in this.m_ConstructionParamMaxima.Keys)
			{
				if (overwriteExisting || !m_ConstructionParamMaximaDefaults.ContainsKey(k))
				{
					m_ConstructionParamMaximaDefaults[k] = m_ConstructionParamMaxima[k];
				}
			}
		}

		/// <summary>
		/// A null argument leaves its part of the storage untouched. Unlike the bulk method,
		/// overwriteExisting here replaces single entries and never clears the maps.
		/// </summary>
		public void StoreConstructionParamsInHiddenStorage(ConstructionParam paramName, bool overwriteExisting, double? Value, double? Minimum, double? Maximum)
		{
			if (this.m_ConstructionParamsDefaults == null)
			{
				m_ConstructionParamsDefaults = new Dictionary<ConstructionParam, double>();
			}

			if (Value.HasValue)
			{
				if (overwriteExisting || !m_ConstructionParamsDefaults.ContainsKey(paramName))
				{
					m_ConstructionParamsDefaults[paramName] = Value.Value;
				}
			}

			if (this.m_ConstructionParamMinimaDefaults == null)
			{
				m_ConstructionParamMinimaDefaults = new Dictionary<ConstructionParam, double>();
			}
			if (Minimum.HasValue)
			{
				if (overwriteExisting || !m_ConstructionParamMinimaDefaults.ContainsKey(paramName))
				{
					m_ConstructionParamMinimaDefaults[paramName] = Minimum.Value;
				}
			}

			if (this.m_ConstructionParamMaximaDefaults == null)
			{
				m_ConstructionParamMaximaDefaults = new Dictionary<ConstructionParam, double>();
			}
			if (Maximum.HasValue)
			{
				if (overwriteExisting || !m_ConstructionParamMaximaDefaults.ContainsKey(paramName))
				{
					m_ConstructionParamMaximaDefaults[paramName] = Maximum.Value;
				}
			}
		}

		/// <summary>
		/// Captures a default on first read when three things hold: no default is stored yet, the
		/// parameter has a current value, and it is not in m_UsedConstructionParams. The current
		/// value is then stored as the default and returned, so this read writes to the hidden
		/// storage. Otherwise the stored default is returned, or null.
		/// </summary>
		public double? LoadOldStoredConstructionParamFromHiddenStorage(ConstructionParam paramName)
		{
			// updated to the behaviour that old values are only backupped by old backup if no new backup exists: (!m_ConstructionParamsDefaults.ContainsKey(paramName))
			if ((m_ConstructionParamsDefaults == null || !m_ConstructionParamsDefaults.ContainsKey(paramName))
				&& !m_UsedConstructionParams.Contains(paramName) && m_ConstructionParams.ContainsKey(paramName))
			{
				if (m_ConstructionParamsDefaults == null)
				{
					m_ConstructionParamsDefaults = new Dictionary<ConstructionParam, double>();
				}

				var v = m_ConstructionParams[paramName];
				this.m_ConstructionParamsDefaults[paramName] = v;
				return v;
			}

			if (m_ConstructionParamsDefaults == null || !m_ConstructionParamsDefaults.ContainsKey(paramName))
			{
				return null;
			}
			return m_ConstructionParamsDefaults[paramName];
		}

		/// <summary>
		/// A stored NaN counts as missing. The application defaults are consulted only when
		/// considerDefaultParametersIfNotFound is true; otherwise NaN is returned.
		/// </summary>
		public double LoadOldStoredConstructionParamMinimumFromHiddenStorageOrNaN(ConstructionParam paramName, bool considerDefaultParametersIfNotFound)
		{
			double v;
			if (m_ConstructionParamMinimaDefaults != null && m_ConstructionParamMinimaDefaults.TryGetValue(paramName, out v) && !double.IsNaN(v))
			{
				return v;
			}

			if (considerDefaultParametersIfNotFound)
				return EvreNor.Config.DefaultParameters.GetMinimumOrNaN(paramName);

			return double.NaN;
		}


		#endregion Minima and Maxima and Default Values for ConstructionParameters
	}
}
