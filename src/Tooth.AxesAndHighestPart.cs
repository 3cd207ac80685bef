/*
 * Works out a tooth's direction axes and picks which of its parts ranks highest for a given
 * purpose. Most getters walk a fallback chain: the tooth's own parts, then other teeth of the same
 * jaw, then the opposing jaw, then jaw defaults. They report "no axis" as Vec3.NaN and treat a
 * zero vector as unset. The telescope, endo post, abutment top and field-backed hybrid bottom
 * setters raise RaiseOnToothAxesChanged only when the stored value really changes. A backup token
 * snapshots the stored axis fields so they can be restored later. Part selection always follows
 * the order of PartPriorities, so the first matching type wins.
 */
using System;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor.LibraryServices;
using System.Xml.Serialization;
using EvreNor.Libraries;
using EvreNor.Dataflow;
using System.Collections.Concurrent;
using DentalBaseDotNetException;
using static EvreNor.Libraries.Library;
using FileParsing;
using System.Windows.Threading;

namespace EvreNor
{
	public partial class Tooth
	{
		/// <summary>
		/// Writes axisO into the unsegmented tooth and the pre-repair unsegmented tooth when they
		/// exist. It also writes the unsegmented jaw unless an unsegmented tooth exists and the
		/// flag is false. If none of these exist, it uses the first jaw scan part in priority
		/// order. A crown preparation does not receive the axis, but it still counts as found, so
		/// no exception is thrown. The change event is raised once, after all writes.
		/// </summary>
		public void SetAxisOcclusalOfJawScanData(Vec3 axisO, bool alwaysSetAxisOfUnsegmentedJawEvenWhenUnsegmentedToothDoesExist = true)
		{
			ToothPart firstPart = null;
			ToothPart part = this[ToothPartType.UnsegmentedTooth];
			ToothPart unsegmentedTooth = part;
			if (part != null)
			{
				part.AxisOcclusal = axisO;
				firstPart = part;
			}
			part = this[ToothPartType.UnsegmentedToothBeforeRepairMesh];
			if (part != null)
			{
				part.AxisOcclusal = axisO;
				firstPart = part;
			}
			part = this[ToothPartType.UnsegmentedJaw];
			// With the flag false, a tooth that has its own unsegmented scan leaves the jaw part's
			// axis untouched.
			if (part != null && (unsegmentedTooth == null || alwaysSetAxisOfUnsegmentedJawEvenWhenUnsegmentedToothDoesExist))
			{
				part.AxisOcclusal = axisO;
				if (firstPart == null)
					firstPart = part;
			}
			// This fallback runs only when none of the three named scan parts exists, and it
			// writes just one part.
			if (firstPart == null)
				for (int i = 0; i < PartPriorities.Length; ++i)
				{
					part = this[PartPriorities[i]];
					if (part != null && ToothPartTypeCollection.ScanDataOfJaw.Contains(part.PartType))
					{
						part.AxisOcclusal = axisO;
						firstPart = part;
						break;
					}
				}
			if (firstPart == null)
			{
				part = this[ToothPartType.CrownPreparation];
				if (part != null)
				{
					firstPart = part;
				}
			}
			// Reaching here means the tooth has no scan part and no crown preparation at all.
			if (firstPart == null)
			{
				throw new ToothException(this, "Tried to set tooth axis before adding tooth part to tooth");
			}
			RaiseOnToothAxesChanged();
		}

		/// <summary>
		/// Uses logging, but excludes the opposing jaw and the jaw's default orientation, so only
		/// this tooth's jaw can supply the axis.
		/// </summary>
		public Vec3 AxisOcclusalForSegmentation
		{
			get
			{
				Vec3 occ = GetAxisOcclusalForSegmentationOrNaN(true, false, false);
				if (occ.isNaN_Or_Infinity == false && occ.isZeroVector == false)
					return occ;
				return Vec3.NaN;
			}
		}

		/// <summary>
		/// Tries the sources in this order. First, scan data of this tooth, then of its siblings.
		/// Next, this tooth's AxisOcclusal, which logs a warning. Then the first sibling with a
		/// valid AxisOcclusal. Then, if allowed, opposing-jaw teeth, with the result negated. Last,
		/// if allowed and the jaw does not require a tilt project, the jaw's default orientation.
		/// Returns NaN otherwise, logging the failure when errorLogging is set.
		/// </summary>
		public Vec3 GetAxisOcclusalForSegmentationOrNaN(bool errorLogging, bool allowLookAtOpposingJaw, bool allowLookingAtDefaultCoordinateSystemIfConditionsAreRight)
		{
			Vec3 occlusalScan = AxisOcclusalForSegmentationFromScanDataOnly;
			if (occlusalScan.isNaN_Or_Infinity == false && occlusalScan.isZeroVector == false)
				return occlusalScan;
			Vec3 occ = AxisOcclusal;
			if (occ.isNaN_Or_Infinity == false && occ.isZeroVector == false)
			{
				if (errorLogging)
				{
					ErrorReporting.AddSessionEvent("WarningAxisOcclusalForSegmentationUsingFromTooth(ToothNumber=" + ToothNumber + ")");
				}
				return AxisOcclusal;
			}
			// Siblings are searched only when the tooth knows its jaw side and has a jaw.
			if (IsUpper != null && Jaw != null)
			{
				Tooth t2 = Jaw.TeethOfSameJaw(this).FirstOrDefault(t => t != this && t.AxisOcclusal.isNaN_Or_Infinity == false && t.AxisOcclusal.isZeroVector == false);
				if (t2 != null)
					return t2.AxisOcclusal;
			}
			if (allowLookAtOpposingJaw && Jaw != null && HasValidToothNumber)
			{
				int tnAnta = ToothNumberInAntagonistJaw;
				// Sorts by the signed difference of extended numbers against the antagonist
				// number, not its absolute value. For example, antagonist 5 and teeth 3, 5, 8 give
				// -2, 0, 3, which yields the order 3, 5, 8.
				var ts = Jaw.TeethOfOtherJaw(this).OrderBy(t2 => TOOTH_NUMBER_TO_EXTENDED(t2.ToothNumber) - TOOTH_NUMBER_TO_EXTENDED(tnAnta)).ToArray();
				foreach (Tooth t2 in ts)
				{
					// The recursive call forbids the opposing jaw again, so recursion stops after
					// one level. The result is negated before it is returned.
					Vec3 occlusalOppose = t2.GetAxisOcclusalForSegmentationOrNaN(false, false, false);
					if (occlusalOppose.isNaN_Or_Infinity == false && occlusalOppose.isZeroVector == false)
					{
						return -occlusalOppose;
					}
				}
			}
			if (allowLookingAtDefaultCoordinateSystemIfConditionsAreRight && Jaw != null && Jaw.TiltProjectRequired != true)
			{
				bool check;
				Vec3 occDef = Jaw.GetDefaultScanDataOrientationAxis(out check);
				// The default axis is flipped for upper teeth only; a null IsUpper is treated like
				// lower.
				if (IsUpper == true)
					occDef = -occDef;
				if (occDef.isNaN_Or_Infinity == false && occDef.isZeroVector == false)
					return occDef;
			}
			if (errorLogging)
			{
				ErrorReporting.HandleException(new Exception("AxisOcclusalForSegmentationFailedCompletely"), true, "ToothNumber=" + ToothNumber + ")");
			}
			return Vec3.NaN;
		}

		/// <summary>
		/// Scan-data-only variant: this tooth first, then each other tooth of the same jaw in
		/// TeethOfSameJaw order.
		/// </summary>
		public Vec3 AxisOcclusalForSegmentationFromScanDataOnly
		{
			get
			{
				Vec3 occUnseg = AxisOcclusalForSegmentationFromScanDataOnly_OnlyThisTooth;
				if (occUnseg.isNaN_Or_Infinity == false && occUnseg.isZeroVector == false)
					return occUnseg;
				if (IsUpper != null && Jaw != null)
					foreach (Tooth t2 in Jaw.TeethOfSameJaw(this))
						if (t2 != this)
						{
							occUnseg = t2.AxisOcclusalForSegmentationFromScanDataOnly_OnlyThisTooth;
							if (occUnseg.isNaN_Or_Infinity == false && occUnseg.isZeroVector == false)
								return occUnseg;
						}
				return Vec3.NaN;
			}
		}

		/// <summary>
		/// Returns the first valid axis among parts of the listed scan types, in the order
		/// GetPartsOfTypes returns them.
		/// </summary>
		public Vec3 AxisOcclusalForSegmentationFromScanDataOnly_OnlyThisTooth
		{
			get
			{
				Vec3 occ;
				foreach (ToothPart part in GetPartsOfTypes(ToothPartTypeCollection.ScanTypesThatHaveJawScanOcclusalAxisForSegmentation))
				{
					occ = part.AxisOcclusal;
					if (occ.isNaN_Or_Infinity == false && occ.isZeroVector == false)
					{
						return part.AxisOcclusal;
					}
				}
				return Vec3.NaN;
			}
		}


		/// <summary>
		/// Only the first existing part among unsegmented tooth, unsegmented jaw and denture scan
		/// is checked. An unsegmented tooth with an invalid axis therefore gives false even if the
		/// jaw part has a valid one.
		/// </summary>
		public bool AxisOcclusalForSegmentationDefinedInScandata
		{
			get
			{
				ToothPart unseg = GetPartByType(ToothPartType.UnsegmentedTooth);
				if (unseg == null)
					unseg = GetPartByType(ToothPartType.UnsegmentedJaw);
				if (unseg == null)
					unseg = GetPartByType(ToothPartType.DentureScan);
				if (unseg != null && unseg.AxisOcclusal.isNaN_Or_Infinity == false && unseg.AxisOcclusal.isZeroVector == false)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Reads as NaN unless the reconstruction type is a telescope type; a stored zero vector
		/// also reads as NaN.
		/// </summary>
		public Vec3 AxisTelescope
		{
			get
			{
				if (ReconstructionTypeCollection.Telescopes.Contains(ReconstructionType) == false)
					return Vec3.NaN;
				if (m_AxisTelescope.isZeroVector)
					return Vec3.NaN;
				return m_AxisTelescope;
			}
			set
			{
				Vec3 old = m_AxisTelescope;
				m_AxisTelescope = value;
				// A change is raised when NaN-ness flips, or when the old value was valid and
				// differs. NaN to NaN raises nothing; NaN to (0,0,1) raises.
				if (old.isNaN_Or_Infinity != m_AxisTelescope.isNaN_Or_Infinity || (!old.isNaN_Or_Infinity && old != m_AxisTelescope))
				{
					RaiseOnToothAxesChanged();
				}
			}
		}

		/// <summary>
		/// Reads as NaN unless the implant type is PostAndCore; setter change detection matches
		/// AxisTelescope.
		/// </summary>
		public Vec3 AxisEndoCrownPost
		{
			get
			{
				if (ImplantType != ImplantType.PostAndCore)
					return Vec3.NaN;
				if (m_AxisEndoCrownPost.isZeroVector)
					return Vec3.NaN;
				return m_AxisEndoCrownPost;
			}
			set
			{
				Vec3 old = m_AxisEndoCrownPost;
				m_AxisEndoCrownPost = value;
				if (old.isNaN_Or_Infinity != m_AxisEndoCrownPost.isNaN_Or_Infinity || (!old.isNaN_Or_Infinity && old != m_AxisEndoCrownPost))
				{
					RaiseOnToothAxesChanged();
				}
			}
		}

		/// <summary>
		/// A valid axis on a thimble crown preparation part wins, whatever the reconstruction type.
		/// Otherwise the stored field applies, and only for hybrid reconstructions.
		/// </summary>
		public Vec3 AxisHybridCrownBottom
		{
			get
			{
				ToothPart bot = this[ToothPartType.ThimbleCrownPreparation];
				if (bot != null)
				{
					Vec3 vec = bot.AxisOcclusal;
					if (vec.isNaN_Or_Infinity == false && vec.isZeroVector == false)
						return vec;
				}
				if (ReconstructionTypeCollection.Hybrid.Contains(ReconstructionType) == false)
					return Vec3.NaN;
				if (m_AxisHybridCrownBottom.isZeroVector)
					return Vec3.NaN;
				return m_AxisHybridCrownBottom;
			}
			set
			{
				// While a thimble part exists, the value goes into that part and the method
				// returns. The field is not touched and no change event is raised here.
				ToothPart bot = this[ToothPartType.ThimbleCrownPreparation];
				if (bot != null)
				{
					bot.AxisOcclusal = value;
					return;
				}
				Vec3 old = m_AxisHybridCrownBottom;
				m_AxisHybridCrownBottom = value;
				if (old.isNaN_Or_Infinity != m_AxisHybridCrownBottom.isNaN_Or_Infinity || (!old.isNaN_Or_Infinity && old != m_AxisHybridCrownBottom))
				{
					RaiseOnToothAxesChanged();
				}
			}
		}

		/// <summary>
		/// Returns NaN for implant types without abutment. A valid stored value is returned as is.
		/// </summary>
		public Vec3 AxisAbutmentTop
		{
			get
			{
				if (ImplantTypeHasAbutment == false)
					return Vec3.NaN;

				if (m_AxisAbutmentTop.isNaN_Or_Infinity == false && m_AxisAbutmentTop.isZeroVector == false)
					return m_AxisAbutmentTop;
				ToothPartTypeCollection abuPartTypes = new ToothPartTypeCollection(ToothPartType.AbutmentTop, ToothPartType.AbutmentEditInterface);
				// The implant library's prosthetic axis, when not null, replaces a part's axis. It
				// is only used once some abutment part has a valid axis of its own.
				Vec3? prosthAxis = this.ImplantLibraryAxisService.GetProstheticAxisForTooth(this);

				foreach (ToothPartType t in abuPartTypes)
				{
					var p = this[t];
					if (p != null)
					{
						Vec3 occ = p.AxisOcclusal;
						if (occ.isNaN_Or_Infinity == false && occ.isZeroVector == false)
						{
							Vec3 toRet = prosthAxis ?? p.AxisOcclusal;
							if (toRet.isNaN_Or_Infinity == false && toRet.isZeroVector == false)
							{
								return toRet;
							}
						}
					}
				}
				// A crown preparation, or a removed manual custom or without-abutment implant,
				// stops the search before the bottom parts and the insertion axis are reached.
				if (this[ToothPartType.CrownPreparation] != null || (RemovedImplantType != null && (RemovedImplantType == ImplantType.CustomAbutmentManual || RemovedImplantType == ImplantType.WithoutAbutmentManual)))
					return Vec3.NaN;
				foreach (ToothPartType t in new ToothPartTypeCollection(ToothPartType.AbutmentBottom, ToothPartType.AbutmentSupport))
				{
					ToothPart p = this[t];
					if (p != null)
					{
						if (p.AxisOcclusal.isNaN_Or_Infinity == false && p.AxisOcclusal.isZeroVector == false)
						{
							Vec3 toRet = prosthAxis ?? p.AxisOcclusal;
							if (toRet.isNaN_Or_Infinity == false && toRet.isZeroVector == false)
							{
								return toRet;
							}
						}
					}
				}
				// Last resort when no abutment part yields a valid axis.
				return AxisInsertion;
			}
			set
			{
				Vec3 old = m_AxisAbutmentTop;
				m_AxisAbutmentTop = value;
				if (old.isNaN_Or_Infinity != m_AxisAbutmentTop.isNaN_Or_Infinity || (!old.isNaN_Or_Infinity && old != m_AxisAbutmentTop))
				{
					RaiseOnToothAxesChanged();
				}
			}
		}

		/// <summary>
		/// Checks only the stored field, not the part and insertion fallbacks the getter uses.
		/// </summary>
		public bool AxisAbutmentTopDefined
		{
			get
			{
				return (m_AxisAbutmentTop.isNaN_Or_Infinity == false && m_AxisAbutmentTop.isZeroVector == false);
			}
		}

		public Vec3 AxisImplant
		{
			get { return GetAxisImplant(GetImplantSupportPart()); }
		}
		/// <summary>
		/// Unlike the other getters, this returns Vec3.Zero rather than NaN when there is no
		/// implant support part.
		/// </summary>
		private Vec3 GetAxisImplant(ToothPart implantSupport)
		{
			if (implantSupport != null)
				return implantSupport.AxisOcclusal;
			return Vec3.Zero;
		}


		/// <summary>
		/// NaN, zero and identity matrices leave everything unchanged and raise no event. Otherwise
		/// each valid stored direction is rotated and renormalized, and the event is raised even if
		/// no field was valid.
		/// </summary>
		public void ApplyMatrixToToothAxes(Matrix4 mat)
		{
			if (mat.isNaN_Or_Infinity || mat.isZero || mat.isIdentity)
				return;
			if (m_AxisInsertion.isNaN_Or_Infinity == false && m_AxisInsertion.isZeroVector == false)
				m_AxisInsertion = mat.MultDirMatrix(m_AxisInsertion).GetNormalized();
			if (m_AxisTelescope.isNaN_Or_Infinity == false && m_AxisTelescope.isZeroVector == false)
				m_AxisTelescope = mat.MultDirMatrix(m_AxisTelescope).GetNormalized();
			if (m_AxisHybridCrownBottom.isNaN_Or_Infinity == false && m_AxisHybridCrownBottom.isZeroVector == false)
				m_AxisHybridCrownBottom = mat.MultDirMatrix(m_AxisHybridCrownBottom).GetNormalized();
			if (m_AxisEndoCrownPost.isNaN_Or_Infinity == false && m_AxisEndoCrownPost.isZeroVector == false)
				m_AxisEndoCrownPost = mat.MultDirMatrix(m_AxisEndoCrownPost).GetNormalized();
			if (m_AxisAbutmentTop.isNaN_Or_Infinity == false && m_AxisAbutmentTop.isZeroVector == false)
				m_AxisAbutmentTop = mat.MultDirMatrix(m_AxisAbutmentTop).GetNormalized();
			if (m_EstimatedAxisMesial != null && m_EstimatedAxisMesial.Value.isNaN_Or_Infinity == false && m_EstimatedAxisMesial.Value.isZeroVector == false)
				m_EstimatedAxisMesial = mat.MultDirMatrix(m_EstimatedAxisMesial.Value).GetNormalized();
			// The estimated center is a position, so it is multiplied by the full matrix instead
			// of going through MultDirMatrix.
			if (m_EstimatedCenter != null && m_EstimatedCenter.Value.isNaN_Or_Infinity == false)
				m_EstimatedCenter = mat * m_EstimatedCenter.Value;
			RaiseOnToothAxesChanged();

		}

		/// <summary>
		/// can not raise OnToothAxesChanged, while using this, because cancel button should not trigger changes.
		/// </summary>
		public Tooth.ToothAxisBackupToken ToothAxisBackupGenerateToken()
		{
			// Captures only the seven stored fields, not the values the getters derive from parts.
			// No event is raised.
			Tooth.ToothAxisBackupToken b = new Tooth.ToothAxisBackupToken()
			{
				AxisInsertion = m_AxisInsertion,
				AxisTelescope = m_AxisTelescope,
				AxisHybridCrownBottom = m_AxisHybridCrownBottom,
				AxisEndoCrownPost = m_AxisEndoCrownPost,
				AxisAbutmentTop = m_AxisAbutmentTop,
				EstimatedAxisMesial = m_EstimatedAxisMesial,
				EstimatedCenter = m_EstimatedCenter
			};
			return b;
		}
		public bool ToothAxisBackupRevertToOldToken(Tooth.ToothAxisBackupToken b)
		{
			// Compares before overwriting, so the return value and the event reflect whether the
			// restore actually changed anything.
			bool refresh = ToothAxisBackupGenerateToken().IsSomethingDifferent(b);

			// Assigns fields directly, bypassing the setters, so the thimble-part redirect of
			// AxisHybridCrownBottom does not apply.
			m_AxisInsertion = b.AxisInsertion;
			m_AxisTelescope = b.AxisTelescope;
			m_AxisHybridCrownBottom = b.AxisHybridCrownBottom;
			m_AxisEndoCrownPost = b.AxisEndoCrownPost;
			m_AxisAbutmentTop = b.AxisAbutmentTop;
			m_EstimatedAxisMesial = b.EstimatedAxisMesial;
			m_EstimatedCenter = b.EstimatedCenter;
			if (refresh)
			{
				RaiseOnToothAxesChanged();
			}
			return refresh;
		}



		/// <summary>
		/// Returns the first existing part in PartPriorities order, or null when the tooth has no
		/// listed part.
		/// </summary>
		public ToothPart PartOfHighestLevel
		{
			get
			{
				ToothPartType type;
				ToothPart p;
				int l = PartPriorities.Length;
				for (int i = 0; i < l; ++i)
				{
					type = PartPriorities[i];
					p = this[type];
					if (p != null)
					{
						return p;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The filter is only called for parts that exist; returns null if none passes.
		/// </summary>
		public ToothPart PartOfHighestLevelWithFilter(Func<ToothPart, bool> filterFunction)
		{
			ToothPartType type;
			ToothPart p;
			int l = PartPriorities.Length;
			for (int i = 0; i < l; ++i)
			{
				type = PartPriorities[i];
				p = this[type];
				if (p != null && filterFunction(p))
				{
					return p;
				}
			}
			return null;
		}

		/// <summary>
		/// Accepts only parts attached to exactly one tooth. The flag adds every non-marker type to
		/// the searched set.
		/// </summary>
		public ToothPart PartOfHighestLevelSingleTooth(bool allowMoreTypesThanPartOfHighestLevel)
		{
			ToothPartTypeCollection t = new ToothPartTypeCollection(PartPriorities);
			if (allowMoreTypesThanPartOfHighestLevel)
				t = t.Join(ToothPartTypeCollection.All.Minus(ToothPartTypeCollection.Marker));
			ToothPart p;
			foreach (ToothPartType type in t)
			{
				p = this[type];
				if (p != null && p.Teeth.Count == 1)
				{
					return p;
				}
			}
			return null;
		}
		/// <summary>
		/// A null filter accepts every part; the single-tooth rule still applies.
		/// </summary>
		public ToothPart PartOfHighestLevelSingleTooth(bool allowMoreTypesThanPartOfHighestLevel, SelectToothPartFunctor RestrictToTheseToothPartFilter)
		{
			ToothPartTypeCollection t = new ToothPartTypeCollection(PartPriorities);
			if (allowMoreTypesThanPartOfHighestLevel)
				t = t.Join(ToothPartTypeCollection.All.Minus(ToothPartTypeCollection.Marker));
			ToothPart p;
			foreach (ToothPartType type in t)
			{
				p = this[type];
				if (p != null)
				{
					if (RestrictToTheseToothPartFilter == null || RestrictToTheseToothPartFilter(p))
					{
						if (p != null && p.Teeth.Count == 1)
						{
							return p;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Tries these in order. The merged abutment, if merged parts are allowed. Screw-retained
		/// merged bridges, waxups, teeth or pontics, for implants without abutment. The abutment
		/// edit interface. Telescope, primary telescope and bar pillar parts, for occlusally
		/// screwed constructions. The abutment top. Screw-retained reduced or anatomic parts. The
		/// abutment bottom, or the emergence profile interface. The filter is applied at every
		/// step.
		/// </summary>
		public ToothPart PartThatOfHighestLevelThatIsAbutmentOrScrewRetained
			(
			SelectToothPartFunctor RestrictToTheseToothPartFilterOrNull,
			bool considerScrewRetainedToothModels,
			bool considerSingleToothOnly,
			bool considerMergedParts
			)
		{
			Tooth t = this;
			ToothPart ret = null;
			if (considerMergedParts)
				ret = t[ToothPartType.Abutment];
			if (RestrictToTheseToothPartFilterOrNull != null && ret != null && RestrictToTheseToothPartFilterOrNull(ret) == false)
				ret = null;
			if (ret == null && t.ImplantType != ImplantType.None && t.ImplantTypeHasAbutment == false && considerMergedParts && considerScrewRetainedToothModels)
			{
				// Stops at the first screw-retained part that passes the filter; otherwise ret is
				// reset, so the loop ends with null.
				foreach (ToothPartType type in ToothPartTypeCollection.MergedBridgesOrWaxups.Join(new ToothPartTypeCollection(ToothPartType.MergedTooth, ToothPartType.MergedPontic)))
				{
					ret = t[type];
					if (ret != null)
					{
						if (considerSingleToothOnly && ret.Teeth.Count != 1)
							ret = null;
						else
						{
							if (ret.IsScrewRetained && (RestrictToTheseToothPartFilterOrNull == null || ret == null || RestrictToTheseToothPartFilterOrNull(ret)))
								break;
							ret = null;
						}
					}
				}
			}
			if (ret == null)
			{
				ret = t[ToothPartType.AbutmentEditInterface];
				if (RestrictToTheseToothPartFilterOrNull != null && ret != null && RestrictToTheseToothPartFilterOrNull(ret) == false)
					ret = null;
			}
			if (ret == null)
			{
				if (t.ImplantConstructionOcclusallyScrewed == true)
				{
					if (ret == null)
					{
						ret = t[ToothPartType.TelescopeEditInterface];
					}
					if (RestrictToTheseToothPartFilterOrNull != null && ret != null && RestrictToTheseToothPartFilterOrNull(ret) == false)
						ret = null;
					if (ret == null)
					{
						ret = t[ToothPartType.PrimaryTelescope];
					}
					if (RestrictToTheseToothPartFilterOrNull != null && ret != null && RestrictToTheseToothPartFilterOrNull(ret) == false)
						ret = null;
					if (ret == null)
					{
						ret = t[ToothPartType.BarPillarEditInterface];
					}
					if (RestrictToTheseToothPartFilterOrNull != null && ret != null && RestrictToTheseToothPartFilterOrNull(ret) == false)
						ret = null;
				}
			}
			if (ret == null)
			{
				ret = t[ToothPartType.AbutmentTop];
				if (RestrictToTheseToothPartFilterOrNull != null && ret != null && RestrictToTheseToothPartFilterOrNull(ret) == false)
					ret = null;
			}
			if (ret == null && t.ImplantType != ImplantType.None && t.ImplantTypeHasAbutment == false)
			{
				if (considerScrewRetainedToothModels)
				{
					// When the setting is on, the reduced and anatomic waxups are prepended, so
					// they are tried before the other parts.
					ToothPartTypeCollection prioritiesAnatomic = ToothPartTypeCollection.ReducedParts.Join(ToothPartTypeCollection.AnatomicParts);
					if (Config.ApplicationSettings.PremillAbutmentsUseColliderPreferCheckVirtualWaxupParts)
					{
						ToothPartTypeCollection anaWax = new ToothPartTypeCollection(ToothPartType.ReducedWaxup, ToothPartType.AnatomicWaxup);
						prioritiesAnatomic = anaWax.Join(prioritiesAnatomic);
					}
					var parts = t.GetPartsOfTypes(prioritiesAnatomic);
					ToothPart anaPart;
					bool implantWithoutOrCustomAbutment = ImplantTypeCollection.ImplantWithoutAbutments.Contains(t.ImplantType);
					int c = parts.Count;
					for (int j = 0; j < c; ++j)
					{
						anaPart = parts[j];
						// Multi-tooth parts pass only for implant types in
						// ImplantWithoutAbutments, and skip the screw-retained check. Single-tooth
						// parts must be screw-retained.
						if (anaPart.Teeth.Count > 1)
						{
							if (implantWithoutOrCustomAbutment == false)
								continue;
						}
						else if (anaPart.IsScrewRetained == false)
							continue;
						if (considerSingleToothOnly && anaPart.Teeth.Count != 1)
							continue;
						if (RestrictToTheseToothPartFilterOrNull != null && RestrictToTheseToothPartFilterOrNull(anaPart) == false)
							continue;
						ret = anaPart;
						break;
					}
				}
			}
			if (ret == null)
			{
				ret = t[ToothPartType.AbutmentBottom];
				if (RestrictToTheseToothPartFilterOrNull != null && ret != null && RestrictToTheseToothPartFilterOrNull(ret) == false)
					ret = null;
				// A missing or filtered bottom, or one with zero triangles, falls through to the
				// emergence profile edit interface.
				if (ret == null || ret.TriangleCount == 0)
				{
					ret = t[ToothPartType.EmergenceProfileEditInterface];
					if (RestrictToTheseToothPartFilterOrNull != null && ret != null && RestrictToTheseToothPartFilterOrNull(ret) == false)
						ret = null;
				}
			}

			return ret;
		}

		/// <summary>
		/// Type of the first existing part in PartPriorities; Undefined when none exists.
		/// </summary>
		public ToothPartType ToothPartTypeOfHighestLevel
		{
			get
			{
				ToothPartType type;
				int count = PartPriorities.Count();
				for (int i = 0; i < count; ++i)
				{
					type = PartPriorities[i];
					if (this[type] != null)
					{
						return type;
					}
				}
				return ToothPartType.Undefined;
			}
		}

		/// <summary>
		/// Ordered mesial, buccal, occlusal; each axis is computed afresh on every read.
		/// </summary>
		public Vec3[] Axes
		{
			get { return new Vec3[] { AxisMesial, AxisBuccal, AxisOcclusal }; }
		}

		public Vec3 AxisBuccal
		{
			get { return CalculateAxisBuccal(AxisMesial, AxisOcclusal); }
		}
		/// <summary>
		/// Delegates to ToothDirHelper with this tooth's quadrant; the recalculation flag it
		/// returns is discarded.
		/// </summary>
		public Vec3 CalculateAxisBuccal(Vec3 mes, Vec3 oc)
		{
			bool mesNeedsRecalculation;
			return ToothDirHelper.CalculateAxisBuccal(mes, oc, Quadrant, out mesNeedsRecalculation);
		}

		/// <param name="ignoreEstimateFromScandataOrDefault">Don't use Estimate from Scandata (which results in "estimated from scandata" of the axis).. called, when there is no mesial axis available at all</param>
		public Vec3 GetOrEstimateAxisMesial(bool returnDefaultAxisInsteadOfNaN, bool includeJawMovement, bool ignoreEstimateFromScandataOrDefault)
		{
			bool isDefault;
			// The parts scan runs under the m_Parts lock. The first single-tooth part with a
			// nonzero mesial axis wins, and jaw movement is applied if requested. Next comes the
			// stored scan-data estimate for waxups, then the first multi-tooth part, then
			// AxisMesialEstimate outside the lock.
			lock (m_Parts)
			{
				ToothPart pmultiMes = null;
				ToothPart p;
				for (int i = 0 ; i < PartPriorities.Length ; ++i)
				{
					p = this[PartPriorities[i]];
					if (p != null)
					{
                        if (p.AxisMesial.isNaN == false)
						{
							if (p.AxisMesial.isZeroVector == false)
							{
								if (PartPriorities[i] == ToothPartType.OrthoPlannedTooth && Jaw?.TreatmentPlanOptions?.InteractiveSessionIncludeOrthoPlans != true)
									continue;//do not show ortho on single teeth point of view (the teeth will be shown as the virtually constructed final restorations in dentalflow instead)
								// Multi-tooth parts are only remembered. They rank below any
								// single-tooth part and below the waxup estimate.
								if (p.Teeth.Count > 1)
								{
									if (pmultiMes == null)
										pmultiMes = p;
								}
								else
								{
									// With ignoreEstimateFromScandataOrDefault set, parts whose
									// mesial axis is itself a scan-data estimate are skipped.
									if (ignoreEstimateFromScandataOrDefault == false || p.AxisMesialIsEstimateFromScandata == false)
									{
										Vec3 tmp = p.AxisMesial;
										if (includeJawMovement)
										{
											Matrix4 mat = CurrentJawTransformation;
											if (mat.isNaN_Or_Infinity == false && mat.isZero == false && mat.isIdentity == false)
												tmp = mat.MultDirMatrix(tmp);
										}
										return tmp;
									}
								}
							}
						}
					}
				}
				if (ReconstructionTypeCollection.Waxups.Contains(ReconstructionType))
				{
					if (EstimatedAxisMesialFromScanData != null && EstimatedAxisMesialFromScanData.Value.isNaN_Or_Infinity == false && EstimatedAxisMesialFromScanData.Value.isZeroVector == false)
					{
						if (ignoreEstimateFromScandataOrDefault == false)
						{
							return EstimatedAxisMesialFromScanData.Value;
						}
					}
				}
				if (pmultiMes != null)
				{
					if (ignoreEstimateFromScandataOrDefault == false || pmultiMes.AxisMesialIsEstimateFromScandata == false)
					{
						return pmultiMes.AxisMesial;
					}
				}
			}
			Vec3 ret = AxisMesialEstimate(out isDefault, returnDefaultAxisInsteadOfNaN, includeJawMovement);
			// A default result is turned into NaN or GetDefaultMesialAxis, depending on
			// returnDefaultAxisInsteadOfNaN.
			if (isDefault && ignoreEstimateFromScandataOrDefault)
			{
				if (returnDefaultAxisInsteadOfNaN == false)
					return Vec3.NaN;
				return GetDefaultMesialAxis();
			}
			return ret;
		}
		public bool AxisMesialIsDefinedOrEstimated
		{
			get
			{
				// Asks for NaN instead of a default axis, so a default fallback does not count as
				// defined.
				return GetOrEstimateAxisMesial(false, false, false).isNaN_Or_Infinity == false;
			}
		}
		public Vec3 AxisMesial//fallback here, when not available
		{
			get
			{
				// Allows a default axis and excludes jaw movement.
				return GetOrEstimateAxisMesial(true, false, false);
			}
		}
		public Vec3 AxisMesialIncludingJawMovement
		{
			get
			{
				Vec3 mesProcessed = AxisMesial;
				Matrix4 mat = CurrentJawTransformation;
				// NaN, zero and identity jaw transforms leave the axis as it is.
				if (mat.isNaN_Or_Infinity == false && mat.isZero == false && mat.isIdentity == false)
					mesProcessed = mat.MultDirMatrix(mesProcessed);
				return mesProcessed;
			}
		}

		public bool EstimatedAxisMesialFromScanDataAvailable
		{
			get
			{
				return EstimatedAxisMesialFromScanData != null
					&& EstimatedAxisMesialFromScanData.Value.isNaN_Or_Infinity == false
					&& EstimatedAxisMesialFromScanData.Value.isZeroVector == false;
			}
		}

		/// <summary>
		/// This setter raises no change event, unlike the axis setters above.
		/// </summary>
		public Vec3? EstimatedAxisMesialFromScanData
		{
			get { return m_EstimatedAxisMesial; }
			set { m_EstimatedAxisMesial = value; }
		}






		/// <summary>
		/// Turning off clears the bit. forceRefresh with onOff true clears and then sets it, which
		/// assigns AxisVisualization twice and so runs the update twice.
		/// </summary>
		public void SetAxisVisualizationVisibilityOfType(AxisVisualizationType type, bool onOff, bool forceRefresh)
		{
			if (onOff == false || forceRefresh)
				AxisVisualization &= ~type;
			if (onOff == true)
				AxisVisualization |= type;
		}
		public AxisVisualizationType AxisVisualization
		{
			get { return m_AxisVisualizationType; }
			// Every assignment triggers an update, even an unchanged value. While the ignore
			// counter is above zero, the update is deferred to the dispatcher.
			set
			{
				m_AxisVisualizationType = value;
				if (_TriggerAxisVisualizationAndToothNumberUpdate_ignoreUpdateEvent > 0)
					UpdateAxisVisualizationDeferred(DispatcherPriority.Normal);
				else
					UpdateAxisVisualization();

			}
		}
		public bool HasInsertionAxisVisualization
		{
			get { return (AxisVisualization & AxisVisualizationType.Insertion) != 0; }
		}
		public AxisInfo BridgeInsertionInfo
		{
			get { return _bridgeInsertionInfo; }
			set { _bridgeInsertionInfo = value; }
		}
		public bool AxisVisualizationShowLegendIn3D
		{
			// An unset backing value reads as false.
			get { return _AxisVisualizationShowLegendIn3D == true; }
			set
			{
				var o = _AxisVisualizationShowLegendIn3D;
				if (o != value)
				{
					_AxisVisualizationShowLegendIn3D = value;
					// A change raises the axes event only while some visualization type is active.
					if (AxisVisualization != AxisVisualizationType.None)
						RaiseOnToothAxesChanged();
				}
			}
		}
		public bool IsAxisVisualizationVisible
		{
			get { return IsAxisVisualizationTypeVisible(AxisVisualizationType.All); }
		}

	}
}
