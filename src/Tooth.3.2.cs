/*
 * Extends Tooth with its axis handling: which axis overlays are shown, which part of the tooth is
 * picked by priority, and how each axis (occlusal for segmentation, telescope, hybrid crown
 * bottom, endo post, abutment top, implant, mesial, buccal) is read, estimated or set. Most
 * getters follow a fallback chain: an explicit stored or part-level axis first, then neighbouring
 * teeth, parts or defaults, ending in Vec3.NaN when nothing fits. A candidate counts as valid when
 * it is neither NaN/infinite nor the zero vector. Setters and ApplyMatrixToToothAxes raise
 * RaiseOnToothAxesChanged, and backup tokens let callers snapshot and restore the stored axis
 * fields.
 */
using System;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using DentalLab.PluginSdk;
using DentalLab.SharedDefinitions.Ascii3dResultXmlSchema;
using DentalLib.DatabaseClasses.Implants;
using System.Windows.Threading;
using System.Windows;

namespace EvreNor
{
	public partial class Tooth
	{
		/// <summary>
		/// Clears the bits of type when switching off or forcing a refresh, then sets them again
		/// when switching on. With onOff and forceRefresh both true the property is assigned twice,
		/// so the update in the AxisVisualization setter runs twice and the visualization is
		/// rebuilt even if the bits did not change.
		/// </summary>
		public void SetAxisVisualizationVisibilityOfType(AxisVisualizationType type, bool onOff, bool forceRefresh)
		{
			if(!onOff || forceRefresh)
			{
				AxisVisualization = (AxisVisualizationType)((int)AxisVisualization & ~(int)type);
			}
			if(onOff)
			{
				AxisVisualization = AxisVisualization | type;
			}
		}

		/// <summary>
		/// Is set by the visualization code.
		/// </summary>
		public AxisVisualizationType AxisVisualization
		{
			get
			{
				return m_AxisVisualizationType;
			}
			set
			{
				// While the ignore counter is above zero, the update is queued on the dispatcher
				// at Normal priority instead of running now, so a batch of changes is applied
				// later rather than one by one.
				m_AxisVisualizationType = value;
				if(_TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent > 0)
				{
					UpdateAxisVisualizationDeferred(DispatcherPriority.Normal);
					return;
				}
				UpdateAxisVisualization();
			}
		}

		public bool HasInsertionAxisVisualization => (AxisVisualization & AxisVisualizationType.Insertion) != 0;

		public AxisInfo BridgeInsertionInfo
		{
			set
			{
				_bridgeInsertionInfo = value;
			}
			get
			{
				return _bridgeInsertionInfo;
			}
		}

		public bool AxisVisualizationShowLegendIn3D
		{
			get
			{
				// Reports true only when the backing value equals true.
				return _AxisVisualizationShowLegendIn3D == true;
			}
			set
			{
				if(_AxisVisualizationShowLegendIn3D != value)
				{
					_AxisVisualizationShowLegendIn3D = value;
					// The change event is raised only while some axis visualization is switched
					// on, since the legend has no effect otherwise.
					if(m_AxisVisualizationType != AxisVisualizationType.None)
						RaiseOnToothAxesChanged();
				}
			}
		}

		public bool IsAxisVisualizationVisible => IsAxisVisualizationTypeVisible(AxisVisualizationType.All);

		#region Teeth axes

		public ToothPart PartOfHighestLevel
		{
			get
			{
				// Walks PartPriorities in order and returns the first part this tooth has; null
				// when none of those types is present.
				foreach(ToothPartType priority in PartPriorities)
				{
					ToothPart part = this[priority];
					if(part != null)
						return part;
				}
				return null; //no part found
			}
		}

		public ToothPart PartOfHighestLevelWithFilter(Func<ToothPart, bool> filterFunction)
		{
			// Same walk as PartOfHighestLevel, but a present part is skipped unless filterFunction
			// accepts it.
			foreach(ToothPartType priority in PartPriorities)
			{
				ToothPart part = this[priority];
				if(part != null && filterFunction(part))
					return part;
			}
			return null; //no part found
		}

		public ToothPart PartOfHighestLevelSingleTooth(bool allowMoreTypesThanPartOfHighestLevel)
		{
			var restrict = new ToothPartTypeCollection(PartPriorities);
			// When allowed, every part type except markers is added to the priority types before
			// the search.
			if(allowMoreTypesThanPartOfHighestLevel)
				restrict = restrict.Join(ToothPartTypeCollection.All.Minus(ToothPartTypeCollection.Marker));
			foreach(ToothPartType priority in restrict)
			{
				ToothPart part = this[priority];
				// Only parts that belong to exactly one tooth qualify, so bridge or multi-tooth
				// parts are skipped.
				if(part != null && part.Teeth.Count == 1)
					return part;
			}
			return null; //no part found
		}


		public ToothPart PartOfHighestLevelSingleTooth(bool allowMoreTypesThanPartOfHighestLevel, SelectToothPartFunctor RestrictToTheseToothPartFilter)
		{
			var restrict = new ToothPartTypeCollection(PartPriorities);
			if(allowMoreTypesThanPartOfHighestLevel)
				restrict = restrict.Join(ToothPartTypeCollection.All.Minus(ToothPartTypeCollection.Marker));
			foreach(ToothPartType priority in restrict)
			{
				ToothPart part = this[priority];
				if(part != null)
				{
					// A null filter accepts every part.
					if(RestrictToTheseToothPartFilter == null || RestrictToTheseToothPartFilter(part))
					{
						if(part != null && part.Teeth.Count == 1)
							return part;
					}
				}
			}
			return null; //no part found
		}

		/// <summary>
		/// Returns the implant abutment- or screw retained implant-related scan part, typically ToothPartType.CrownPreparation.<br></br>
		/// </summary>
		/// <param name="RestrictToTheseToothPartFilterOrNull">Allows additional restriction to certain filter types.</param>
		/// <param name="considerScrewRetainedToothModels">If ImplantTypeHasAbutment, this option has no effect. Otherwise, additional considers ToothPartTypeCollection.ReducedParts and ToothPartTypeCollection.AnatomicParts as abutment- or implant-related scan part.
		/// If true also the following part types are considered as Abutment (depending on config):
		/// ToothPartType.MergedTooth,
		/// ToothPartType.MergedPontic,
		/// ToothPartType.ReducedWaxup,
		/// ToothPartType.AnatomicWaxup,
		/// ToothPartType.ReducedTooth,
		/// </param>
		/// <param name="considerSingleToothOnly">Does only take care about parts with only one tooth inside (no bridges, or parts that connect multiple teeth). Actually this method is used only to find abutment's, implant's, screw- and bolt-related parts. So implant bar related parts etc. should be left out.</param>
		public ToothPart PartThatOfHighestLevelThatIsAbutmentOrScrewRetained(SelectToothPartFunctor RestrictToTheseToothPartFilterOrNull, bool considerScrewRetainedToothModels, bool considerSingleToothOnly, bool considerMergedParts)
		{
			// Candidates are tried in a fixed order and the first one that survives the filter
			// wins: Abutment, merged bridge or waxup parts for implants without abutment,
			// AbutmentEditInterface, the telescope and bar pillar interfaces for occlusally
			// screwed constructions, AbutmentTop, reduced or anatomic parts, and finally
			// AbutmentBottom or EmergenceProfileEditInterface.
			Tooth a = this;

			ToothPart abutmentPart = null;
			// The Abutment part is only considered when merged parts are allowed.
			if(considerMergedParts)
				abutmentPart = a[ToothPartType.Abutment];
			if(RestrictToTheseToothPartFilterOrNull != null)
			{
				if(abutmentPart != null)
					if(!RestrictToTheseToothPartFilterOrNull(abutmentPart))
						abutmentPart = null;
			}
			// Runs only for an implant without abutment and only when both merged parts and
			// screw-retained tooth models are allowed.
			if(abutmentPart == null && a.ImplantType != ImplantType.None && !a.ImplantTypeHasAbutment && considerMergedParts && considerScrewRetainedToothModels)
			{  //only implant (without abutment)
			   // also, as an emergency, first get the pontic and the tooth that might az later case be merged to a pontic and  set the implant therapy...
				foreach(ToothPartType candidatePimType in ToothPartTypeCollection.MergedBridgesOrWaxups.Join(new[] { ToothPartType.MergedTooth, ToothPartType.MergedPontic }))
				{
					abutmentPart = a[candidatePimType];
					if(abutmentPart != null)
					{
						// Each candidate is reset to null when rejected, so leaving the loop
						// without break leaves abutmentPart null.
						if(considerSingleToothOnly && abutmentPart.Teeth.Count != 1)
							abutmentPart = null;
						else
						{
							// Only screw-retained parts that also pass the filter end the search.
							if(abutmentPart.IsScrewRetained && (RestrictToTheseToothPartFilterOrNull == null || abutmentPart == null || RestrictToTheseToothPartFilterOrNull(abutmentPart)))
							{
								break;
							}
							else
								abutmentPart = null;
						}
					}
				}
			}
			if(abutmentPart == null)
			{
				abutmentPart = a[ToothPartType.AbutmentEditInterface];
				if(RestrictToTheseToothPartFilterOrNull != null && abutmentPart != null)
					if(!RestrictToTheseToothPartFilterOrNull(abutmentPart))
						abutmentPart = null;
			}
			if(abutmentPart == null)
			{
				// The three telescope and bar pillar types are checked in turn, each one only if
				// the previous one was missing or filtered out.
				if(a.ImplantConstructionOcclusallyScrewed == true)
				{
					if(abutmentPart == null)
						abutmentPart = a[ToothPartType.TelescopeEditInterface]; //es macht keinen sinn, dieses als abutment part anzusehen, falls es EIN EINZELNES desginfile gibt , welches auch das primary teleskop ist, weil es dann ohnehin auch das einzig vorhandene interface ist, siehe andern codestellen zwekcs ergänzung
					if(RestrictToTheseToothPartFilterOrNull != null && abutmentPart != null)
						if(!RestrictToTheseToothPartFilterOrNull(abutmentPart))
							abutmentPart = null;
					if(abutmentPart == null)
						abutmentPart = a[ToothPartType.PrimaryTelescope];
					if(RestrictToTheseToothPartFilterOrNull != null && abutmentPart != null)
						if(!RestrictToTheseToothPartFilterOrNull(abutmentPart))
							abutmentPart = null;
					if(abutmentPart == null)
						abutmentPart = a[ToothPartType.BarPillarEditInterface];
					if(RestrictToTheseToothPartFilterOrNull != null && abutmentPart != null)
						if(!RestrictToTheseToothPartFilterOrNull(abutmentPart))
							abutmentPart = null;
				}
			}
			if(abutmentPart == null)
			{
				abutmentPart = a[ToothPartType.AbutmentTop];
				if(RestrictToTheseToothPartFilterOrNull != null && abutmentPart != null)
					if(!RestrictToTheseToothPartFilterOrNull(abutmentPart))
						abutmentPart = null;
			}
			if(abutmentPart == null)
			{
				if(a.ImplantType != ImplantType.None && !a.ImplantTypeHasAbutment)
				{
					if(considerScrewRetainedToothModels)
					{
						// Candidate set for implants without abutment: reduced and anatomic parts,
						// plus ReducedWaxup and AnatomicWaxup when the application setting is on.
						var anatomicParts = ToothPartTypeCollection.ReducedParts.Join(ToothPartTypeCollection.AnatomicParts);
						if(Config.ApplicationSettings.PremillAbutmentsUseColliderPreferCheckVirtualWaxupParts == true)
						{
							var dummy = new ToothPartTypeCollection(new[] { ToothPartType.ReducedWaxup, ToothPartType.AnatomicWaxup });
							anatomicParts = dummy.Join(anatomicParts);
						}
						foreach(ToothPart p in a.GetPartsOfTypes(anatomicParts))
						{ //sometimes we have a design but forgot to screw assign/ found out at the deepest level that the user actually used a individual abutment...
							// Multi-tooth parts are kept only for implant types in
							// ImplantWithoutAbutments, and those parts skip the screw-retained
							// check below. Single-tooth parts must be screw retained.
							if(p.Teeth.Count > 1)
							{ //multi-tooth bridge or waxup parts are excluded (shown abutment message for bridges)
								if(ImplantTypeCollection.ImplantWithoutAbutments.Contains(a.ImplantType)) { } //im pontic notfallsfalle auf den anatomical waxup....
								else
									continue;
							}
							else if(!p.IsScrewRetained)
							{
								continue;
							}
							// With considerSingleToothOnly a multi-tooth part accepted above is
							// still dropped here.
							bool singleToothCondition = !considerSingleToothOnly || p.Teeth.Count == 1;
							if(singleToothCondition)
							{
								if(RestrictToTheseToothPartFilterOrNull != null && !RestrictToTheseToothPartFilterOrNull(p))
									continue;
								abutmentPart = p;
								break;
							}
						}
					}
				}
			}
			//for node design, abutment bottom and abutment support should be provided as well, (they are part of the NCP and so it makes sense)
			if(abutmentPart == null)
			{
				abutmentPart = a[ToothPartType.AbutmentBottom];
				if(RestrictToTheseToothPartFilterOrNull != null && abutmentPart != null)
					if(!RestrictToTheseToothPartFilterOrNull(abutmentPart))
						abutmentPart = null;
				// An AbutmentBottom with no triangles is treated like a missing one, so even a
				// filtered-in but empty bottom part is replaced by the emergence profile
				// interface, which may be null.
				if(abutmentPart == null || abutmentPart.TriangleCount == 0) //nicht anzeigen wenn nichts im AbutmentBottom gemalt ist!
				{
					abutmentPart = a[ToothPartType.EmergenceProfileEditInterface];
					if(RestrictToTheseToothPartFilterOrNull != null && abutmentPart != null)
						if(!RestrictToTheseToothPartFilterOrNull(abutmentPart))
							abutmentPart = null;
				}

			}
			return abutmentPart;
		}

		public ToothPartType ToothPartTypeOfHighestLevel
		{
			get
			{
				// Same priority walk as PartOfHighestLevel, but returns the type. Undefined means
				// the tooth has none of the prioritized parts.
				foreach(ToothPartType priority in PartPriorities)
				{
					if(this[priority] != null)
						return priority;
				}
				return ToothPartType.Undefined; //no part found
			}
		}

		/// <summary>
		/// Fallback chain: scan data of this tooth or its jaw, this tooth's own AxisOcclusal
		/// (logged as a warning), another same-jaw tooth's AxisOcclusal, the negated axis of an
		/// opposing tooth, the jaw's default orientation, and finally NaN with an error report.
		/// </summary>
		public Vec3 GetAxisOcclusalForSegmentationOrNaN(bool errorLogging, bool allowLookAtOpposingJaw, bool allowLookingAtDefaultCoordinateSystemIfConditionsAreRight)
		{
			Vec3 fromScanData = AxisOcclusalForSegmentationFromScanDataOnly;
			if(!fromScanData.isNaN_Or_Infinity && !fromScanData.isZeroVector)
				return fromScanData;
			if(!AxisOcclusal.isNaN_Or_Infinity && !AxisOcclusal.isZeroVector)
			{
				if(errorLogging)
					ErrorReporting.AddSessionEvent("WarningAxisOcclusalForSegmentationUsingFromTooth(ToothNumber=" + ToothNumber + ")");
				return AxisOcclusal;
			}
			if(IsUpper.HasValue && Jaw != null)
			{
				// Picks the first other tooth in the same jaw whose AxisOcclusal is valid; it runs
				// only when IsUpper is known and a jaw is assigned.
				Tooth sameJawTooth = Jaw.TeethOfSameJaw(this).FirstOrDefault(t => t != this && !t.AxisOcclusal.isNaN_Or_Infinity && !t.AxisOcclusal.isZeroVector);
				if(sameJawTooth != null)
					return sameJawTooth.AxisOcclusal;
			}
			if(allowLookAtOpposingJaw && Jaw != null && HasValidToothNumber)
			{
				int toothNumberInAntagonistJaw = ToothNumberInAntagonistJaw;
				// Opposing teeth are tried in order of the difference between their extended tooth
				// number and the antagonist position of this tooth.
				foreach(Tooth opposingTooth in Jaw.TeethOfOtherJaw(this).OrderBy(t => TOOTH_NUMBER_TO_EXTENDED(t.ToothNumber) - TOOTH_NUMBER_TO_EXTENDED(toothNumberInAntagonistJaw)))
				{
					// The recursive call passes false for all flags, so the opposing tooth never
					// looks back across the jaws and logs nothing. The occlusal direction points
					// the other way in the opposing jaw, hence the negation.
					Vec3 opposingAxis = opposingTooth.GetAxisOcclusalForSegmentationOrNaN(false, false, false);
					if(!opposingAxis.isNaN_Or_Infinity && !opposingAxis.isZeroVector)
						return -opposingAxis;
				}
			}
			// The jaw default is used only when no tilt project is required.
			if(allowLookingAtDefaultCoordinateSystemIfConditionsAreRight && Jaw != null && Jaw.TiltProjectRequired != true)
			{
				bool isDefaultAxis;
				Vec3 defaultAxis = Jaw.GetDefaultScanDataOrientationAxis(out isDefaultAxis);
				// The default axis is flipped for upper teeth to point occlusally.
				if(IsUpper == true)
					defaultAxis = -defaultAxis;
				if(!defaultAxis.isNaN_Or_Infinity && !defaultAxis.isZeroVector)
					return defaultAxis;
			}
			if(errorLogging)
				ErrorReporting.HandleException(new Exception("AxisOcclusalForSegmentationFailedCompletely"), true, "ToothNumber=" + ToothNumber + ")");
			return Vec3.NaN;
		}

		public Vec3 AxisOcclusalForSegmentationFromScanDataOnly
		{
			get
			{
				// This tooth's scan parts come first; the loop over the jaw only runs when that
				// yields nothing.
				Vec3 axis = AxisOcclusalForSegmentationFromScanDataOnly_OnlyThisTooth;
				if(!axis.isNaN_Or_Infinity && !axis.isZeroVector)
					return axis;
				// Walks the other teeth of the same jaw only when IsUpper is known and a jaw is
				// assigned.
				if(IsUpper.HasValue && Jaw != null)
				{
					foreach(Tooth other in Jaw.TeethOfSameJaw(this))
					{
						if(other != this)
						{
							axis = other.AxisOcclusalForSegmentationFromScanDataOnly_OnlyThisTooth;
							if(!axis.isNaN_Or_Infinity && !axis.isZeroVector)
								return axis;
						}
					}
				}
				return Vec3.NaN;
			}
		}

		public Vec3 AxisOcclusalForSegmentationFromScanDataOnly_OnlyThisTooth
		{
			get
			{
				// Returns the AxisOcclusal of the first scan-type part that has a valid one; other
				// part types are not consulted.
				foreach(ToothPart part in GetPartsOfTypes(ToothPartTypeCollection.ScanTypesThatHaveJawScanOcclusalAxisForSegmentation))
				{
					if(!part.AxisOcclusal.isNaN_Or_Infinity && !part.AxisOcclusal.isZeroVector)
						return part.AxisOcclusal;
				}
				return Vec3.NaN;
			}
		}

		public bool AxisOcclusalForSegmentationDefinedInScandata
		{
			get
			{
				// Only the first existing part among UnsegmentedTooth, UnsegmentedJaw and
				// DentureScan is checked. If UnsegmentedTooth exists with an invalid axis, the
				// result is false even when UnsegmentedJaw would have a valid one.
				ToothPart scanPart = GetPartByType(ToothPartType.UnsegmentedTooth)
					?? GetPartByType(ToothPartType.UnsegmentedJaw)
					?? GetPartByType(ToothPartType.DentureScan);
				return scanPart != null && !scanPart.AxisOcclusal.isNaN_Or_Infinity && !scanPart.AxisOcclusal.isZeroVector;
			}
		}

		public Vec3 AxisTelescope
		{
			// Returns NaN unless the reconstruction is a telescope type and the stored axis is not
			// zero.
			get { return ReconstructionTypeCollection.Telescopes.Contains(ReconstructionType) && !m_AxisTelescope.isZeroVector ? m_AxisTelescope : Vec3.NaN; }
			set
			{
				Vec3 oldvalue = m_AxisTelescope;
				m_AxisTelescope = value;
				// Raises the change event when validity flips or a valid old value differs.
				// Examples: NaN to NaN raises nothing, NaN to (0,0,1) raises, and (0,0,1) to the
				// same value raises nothing.
				if(oldvalue.isNaN_Or_Infinity != m_AxisTelescope.isNaN_Or_Infinity || (!oldvalue.isNaN_Or_Infinity && oldvalue != m_AxisTelescope))
					RaiseOnToothAxesChanged();
			}
		}

		public Vec3 AxisEndoCrownPost
		{
			// Only meaningful for PostAndCore implants; otherwise NaN.
			get { return ImplantType == ImplantType.PostAndCore && !m_AxisEndoCrownPost.isZeroVector ? m_AxisEndoCrownPost : Vec3.NaN; }
			set
			{
				Vec3 oldvalue = m_AxisEndoCrownPost;
				m_AxisEndoCrownPost = value;
				if(oldvalue.isNaN_Or_Infinity != m_AxisEndoCrownPost.isNaN_Or_Infinity || (!oldvalue.isNaN_Or_Infinity && oldvalue != m_AxisEndoCrownPost))
					RaiseOnToothAxesChanged();
			}
		}

		public Vec3 AxisHybridCrownBottom
		{
			get {
				// A ThimbleCrownPreparation part with a valid occlusal axis overrides the stored
				// field.
				var w = this[ToothPartType.ThimbleCrownPreparation];
				if(w != null)
				{
					var a = w.AxisOcclusal;
					if(!a.isNaN_Or_Infinity && !a.isZeroVector)
					{
						return a;
					}
				}
				return ReconstructionTypeCollection.Hybrid.Contains(ReconstructionType) && !m_AxisHybridCrownBottom.isZeroVector ? m_AxisHybridCrownBottom : Vec3.NaN;
			}
			set {
				// When the thimble part exists the value goes to that part and the field stays
				// untouched, and this setter then raises no change event itself.
				var w = this[ToothPartType.ThimbleCrownPreparation];
				if(w != null)
				{
					w.AxisOcclusal = value;
				}
				else
				{
					Vec3 oldvalue = m_AxisHybridCrownBottom;
					m_AxisHybridCrownBottom = value;
					if(oldvalue.isNaN_Or_Infinity != m_AxisHybridCrownBottom.isNaN_Or_Infinity || (!oldvalue.isNaN_Or_Infinity && oldvalue != m_AxisHybridCrownBottom))
						RaiseOnToothAxesChanged();
				}
			}
		}

		public Vec3 AxisAbutmentTop
		{
			get {
				// Chain: NaN without abutment, then the stored axis, then the AbutmentTop or
				// AbutmentEditInterface parts, NaN when a CrownPreparation exists or the removed
				// implant type was a manual one, then the AbutmentBottom or AbutmentSupport parts,
				// and finally AxisInsertion.
				if(!ImplantTypeHasAbutment)
					return Vec3.NaN;
				if(!m_AxisAbutmentTop.isNaN_Or_Infinity && !m_AxisAbutmentTop.isZeroVector)
				{
					return m_AxisAbutmentTop;
				}
				foreach(var abutmentType in new ToothPartTypeCollection(new[] { ToothPartType.AbutmentTop, ToothPartType.AbutmentEditInterface }))
				{
					ToothPart abutment = this[abutmentType];
					if(abutment != null)
					{
						var a = abutment.AxisOcclusal;
						if(!a.isNaN_Or_Infinity && !a.isZeroVector)
						{

							// A part only counts if its own occlusal axis is valid and the axis
							// derived from it is valid too.
							var b = CalculateAxisAbutmentTopFrom(abutment);
							if(!b.isNaN_Or_Infinity && !b.isZeroVector)
							{
								return b;
							}
						}
					}
				}
				if(this[ToothPartType.CrownPreparation] != null)
				{
					return Vec3.NaN;
				}
				if(RemovedImplantType.HasValue)
				{   // CuttingType = ManualCreated wird quasi mit "CustomAbutmentManual" oder "WithoutAbutmentManual" erstmal gleichgesetzt.
					if(RemovedImplantType.Value == ImplantType.CustomAbutmentManual || RemovedImplantType.Value == ImplantType.WithoutAbutmentManual)
					{
						return Vec3.NaN;
					}
				}

				foreach(var abutmentType in new ToothPartTypeCollection(new[] { ToothPartType.AbutmentBottom, ToothPartType.AbutmentSupport }))
				{
					ToothPart abutment = this[abutmentType];
					if(abutment != null)
					{
						if(!abutment.AxisOcclusal.isNaN_Or_Infinity && !abutment.AxisOcclusal.isZeroVector)
						{
							var a = CalculateAxisAbutmentTopFrom(abutment);
							if(!a.isNaN_Or_Infinity && !a.isZeroVector)
							{
								return a;
							}
						}
					}
				}

				return AxisInsertion;
			}
			set {
				Vec3 oldvalue = m_AxisAbutmentTop;
				m_AxisAbutmentTop = value;
				if(oldvalue.isNaN_Or_Infinity != m_AxisAbutmentTop.isNaN_Or_Infinity || (!oldvalue.isNaN_Or_Infinity && oldvalue != m_AxisAbutmentTop))
					RaiseOnToothAxesChanged();
			}
		}
		/// <summary>
		/// Falls back to the abutment's own AxisOcclusal unless the abutment config has a secondary
		/// connection matrix selected and the chosen part carries an ImplantMatrixOnFileLoad
		/// matrix.
		/// </summary>
		private Vec3 CalculateAxisAbutmentTopFrom(ToothPart abutment)
		{
			if(abutment == null)
				return Vec3.NaN;
			var co = GetAbutmentConfig();
			if(co != null)
			{
				if(co.SelectedMatrixToSecondaryConnection != null)
				{
					var ipartpart = this[ToothPartType.ImplantForImplantPlanning];
					// With an implant planning part, the abutment prep part supplies the load
					// matrix. Without one, the implant support part does, and it also becomes the
					// source of the world matrix.
					var abutmentpart = ipartpart == null ? GetImplantSupportPart() : GetAbutmentPrepPart();
					if(abutmentpart == null) abutmentpart = abutment;
					if(ipartpart == null) ipartpart = abutmentpart;
					if(ipartpart != null && abutmentpart != null)
					{
						if(abutmentpart.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") != null)
						{
							// The load matrix is combined with the world matrix of the implant
							// part, maps the configured secondary connection direction into world
							// space, and the result is normalized.
							return ((abutmentpart.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Zero) * ipartpart.MatrixToWorld).MultDirMatrix(co.SelectedSecondaryConnectionAxisOcclusal).GetNormalized();
						}
					}
				}
			}
			return abutment.AxisOcclusal;
		}
		public bool AxisAbutmentTopDefined			{
			get {
				// Checks only the stored field, not the derived fallbacks of AxisAbutmentTop.
				return !m_AxisAbutmentTop.isNaN_Or_Infinity && !m_AxisAbutmentTop.isZeroVector;
			}
		}

		public Vec3 AxisImplant			{
			get {
				var since = GetImplantSupportPart();
				return GetAxisImplant(since);
			}
		}

		private Vec3 GetAxisImplant(ToothPart implantSupport)
		{
			// Returns the zero vector, not NaN, when there is no implant support part, so callers
			// that only test for NaN will not notice the missing part.
			return implantSupport == null ? Vec3.Zero : implantSupport.AxisOcclusal;
		}


		public void ApplyMatrixToToothAxes(Matrix4 mat)
		{
			// NaN, zero and identity matrices are ignored, and no change event is raised for them.
			if(mat.isNaN_Or_Infinity || mat.isZero || mat.isIdentity)
				return;
			// Only valid stored directions are transformed, as directions (no translation), and
			// re-normalized. NaN or zero entries stay as they are.
			if(!m_AxisInsertion.isNaN_Or_Infinity && !m_AxisInsertion.isZeroVector)
				m_AxisInsertion = mat.MultDirMatrix(m_AxisInsertion).GetNormalized();
			if(!m_AxisTelescope.isNaN_Or_Infinity && !m_AxisTelescope.isZeroVector)
				m_AxisTelescope = mat.MultDirMatrix(m_AxisTelescope).GetNormalized();
			if(!m_AxisHybridCrownBottom.isNaN_Or_Infinity && !m_AxisHybridCrownBottom.isZeroVector)
				m_AxisHybridCrownBottom = mat.MultDirMatrix(m_AxisHybridCrownBottom).GetNormalized();
			if(!m_AxisEndoCrownPost.isNaN_Or_Infinity && !m_AxisEndoCrownPost.isZeroVector)
				m_AxisEndoCrownPost = mat.MultDirMatrix(m_AxisEndoCrownPost).GetNormalized();
			if(!m_AxisAbutmentTop.isNaN_Or_Infinity && !m_AxisAbutmentTop.isZeroVector)
				m_AxisAbutmentTop = mat.MultDirMatrix(m_AxisAbutmentTop).GetNormalized();
			if(m_EstimatedAxisMesial != null && !m_EstimatedAxisMesial.Value.isNaN_Or_Infinity && !m_EstimatedAxisMesial.Value.isZeroVector)
				m_EstimatedAxisMesial = mat.MultDirMatrix(m_EstimatedAxisMesial.Value).GetNormalized();
			if(m_EstimatedCenter != null && !m_EstimatedCenter.Value.isNaN_Or_Infinity)
				m_EstimatedCenter = mat * m_EstimatedCenter.Value;

			RaiseOnToothAxesChanged();
		}

		public ToothAxisBackupToken ToothAxisBackupGenerateToken()
		{
			// Snapshots the seven stored axis fields, not the derived getter values.
			return new ToothAxisBackupToken() { AxisInsertion=m_AxisInsertion, AxisTelescope= m_AxisTelescope, AxisHybridCrownBottom=m_AxisHybridCrownBottom, AxisEndoCrownPost = m_AxisEndoCrownPost,
				AxisAbutmentTop=m_AxisAbutmentTop, EstimatedAxisMesial =m_EstimatedAxisMesial, EstimatedCenter=m_EstimatedCenter
			};
		}

		/// <summary>
		/// returns true if an update event (RaiseOnToothAxesChanged) was necesssary
		/// </summary>
		public bool ToothAxisBackupRevertToOldToken(ToothAxisBackupToken b)
		{
			// The difference is computed before overwriting, so the event fires only when the
			// restore actually changes something. The fields are written directly, bypassing the
			// setters and their individual events.
			bool hadUpdates = ToothAxisBackupGenerateToken().IsSomethingDifferent(b);
			m_AxisInsertion = b.AxisInsertion;
			m_AxisTelescope = b.AxisTelescope;
			m_AxisHybridCrownBottom = b.AxisHybridCrownBottom;
			m_AxisEndoCrownPost = b.AxisEndoCrownPost;
			m_AxisAbutmentTop = b.AxisAbutmentTop;
			m_EstimatedAxisMesial = b.EstimatedAxisMesial;
			m_EstimatedCenter = b.EstimatedCenter;
			if(hadUpdates)
				RaiseOnToothAxesChanged();
			return hadUpdates;
		}

		public Vec3[] Axes
		{
			// Order is mesial, buccal, occlusal; the buccal axis is derived from the other two.
			get { return new Vec3[] { AxisMesial, AxisBuccal, AxisOcclusal }; }
		}

		public Vec3 AxisBuccal
		{
			get { return CalculateAxisBuccal(AxisMesial, AxisOcclusal); }
		}

		public Vec3 CalculateAxisBuccal(Vec3 mes, Vec3 oc)
		{
			bool unused;
			// The helper also reports a flag through its out parameter, which is discarded here.
			return ToothDirHelper.CalculateAxisBuccal(mes, oc, Quadrant, out unused);
		}

		public Vec3 GetOrEstimateAxisMesial(bool returnDefaultAxisInsteadOfNaN, bool includeJawMovement, bool ignoreEstimateFromScandataOrDefault)
		{
			// The parts are read under the m_Parts lock so the priority walk sees a consistent
			// set.
			lock(m_Parts)
			{
				ToothPart firstMultiToothPart = null;
				foreach(ToothPartType priority in PartPriorities)
				{
					ToothPart part = this[priority];
					// Parts with NaN or zero mesial axes are skipped; this check uses isNaN, not
					// isNaN_Or_Infinity.
					if(part == null || part.AxisMesial.isNaN || part.AxisMesial.isZeroVector)
						continue;
					// Multi-tooth parts are only remembered as a fallback; a single-tooth part
					// later in the priority order still wins.
					if(part.Teeth.Count > 1)
					{
						if(firstMultiToothPart == null)
							firstMultiToothPart = part;
					}
					else if(!ignoreEstimateFromScandataOrDefault || !part.AxisMesialIsEstimateFromScandata)
					{
						Vec3 axis = part.AxisMesial;
						// The jaw movement transform is applied in this single-tooth branch when
						// requested and the transformation is not NaN, zero or identity.
						if(includeJawMovement)
						{
							Matrix4 jawTransformation = CurrentJawTransformation;
							if(!jawTransformation.isNaN_Or_Infinity && !jawTransformation.isZero && !jawTransformation.isIdentity)
								axis = jawTransformation.MultDirMatrix(axis);
						}
						return axis;
					}
				}
				// Waxup reconstructions then fall back to the estimate from scan data, unless
				// estimates are to be ignored.
				if(ReconstructionTypeCollection.Waxups.Contains(ReconstructionType) && EstimatedAxisMesialFromScanDataAvailable && !ignoreEstimateFromScandataOrDefault)
					return EstimatedAxisMesialFromScanData.Value;
				if(firstMultiToothPart != null && (!ignoreEstimateFromScandataOrDefault || !firstMultiToothPart.AxisMesialIsEstimateFromScandata))
					return firstMultiToothPart.AxisMesial;
			}
			bool isEstimateFromScandataOrDefault;
			// Computed outside the lock. If the result is only a scan-data or default estimate and
			// the caller asked to ignore those, the default axis or NaN is returned instead.
			Vec3 estimated = AxisMesialEstimate(out isEstimateFromScandataOrDefault, returnDefaultAxisInsteadOfNaN, includeJawMovement);
			if(isEstimateFromScandataOrDefault && ignoreEstimateFromScandataOrDefault)
				return returnDefaultAxisInsteadOfNaN ? GetDefaultMesialAxis() : Vec3.NaN;
			return estimated;
		}

		public bool AxisMesialIsDefinedOrEstimated
		{
			// Passes false for the default-axis option, so the result is NaN when nothing is
			// defined or estimated.
			get { return !GetOrEstimateAxisMesial(false, false, false).isNaN_Or_Infinity; }
		}

		public Vec3 AxisMesial
		{
			// Falls back to the default mesial axis instead of NaN and ignores jaw movement.
			get { return GetOrEstimateAxisMesial(true, false, false); }
		}

		public Vec3 AxisMesialIncludingJawMovement
		{
			get
			{
				Vec3 axis = AxisMesial;
				Matrix4 jawTransformation = CurrentJawTransformation;
				// Applies the current jaw transformation, skipped when it is NaN, zero or
				// identity.
				if(!jawTransformation.isNaN_Or_Infinity && !jawTransformation.isZero && !jawTransformation.isIdentity)
					axis = jawTransformation.MultDirMatrix(axis);
				return axis;
			}
		}

		public bool EstimatedAxisMesialFromScanDataAvailable
		{
			get
			{
				// True only when a value is stored and it is neither NaN, infinite nor zero.
				return EstimatedAxisMesialFromScanData.HasValue
					&& !EstimatedAxisMesialFromScanData.Value.isNaN_Or_Infinity
					&& !EstimatedAxisMesialFromScanData.Value.isZeroVector;
			}
		}

		public Vec3? EstimatedAxisMesialFromScanData
		{
			get { return m_EstimatedAxisMesial; }
			set { m_EstimatedAxisMesial = value; }
		}

		#endregion
	}
}
