/*
 * Keeps the list of teeth this part belongs to and serves axis, neighbour and render values from
 * it. Each access to the list is guarded by a lock on the list object, and readers get copies. The
 * static constructor builds two static tables keyed by part type: render priorities, which rise
 * one step per group, and depth offsets, taken from configuration and partly stacked on other
 * types' offsets. SetRenderOffsetByType applies these tables whenever PartType changes.
 * Per-processor use counts are kept by type string, and each real change raises a changed event on
 * every attached tooth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using System.Diagnostics;
using System.Reflection;

namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {
        #region Tooth

        /// <summary>
        /// Mesial axis of the part. The getter redirects to the shared reference object only when
        /// that object is a ToothPart; a reference object of any other type falls back to the local
        /// field. The setter throws for any non-null reference object. Otherwise it stores the
        /// value and notifies the first tooth through RaiseOnToothAxesChanged.
        /// </summary>
        public Vec3 AxisMesial 
        { 
            get 
            {
                if (SharedPropertyReferenceObject != null && SharedPropertyReferenceObject as ToothPart != null)
                    return (SharedPropertyReferenceObject as ToothPart).AxisMesial;
                else
                    return m_AxisMesial;
            }
            set 
            {
                if (SharedPropertyReferenceObject != null)
                    throw new Exception(ViewerObject.SharedObjectSetsPropertyOfReferenceObjectError);
                m_AxisMesial = value;
                if (Tooth != null)
                {
                    Tooth.RaiseOnToothAxesChanged();
                }
            }
        }


        /// <summary>
        /// Resolves an occlusal axis for this part, going through the shared reference ToothPart
        /// when there is one. With the flag false, the part's own AxisOcclusal is used unless it is
        /// NaN, infinite or zero. With the flag true, the teeth are always consulted. No teeth
        /// leaves the starting value, which is zero when the flag is set. One tooth gives that
        /// tooth's axis unchecked. Several teeth need IsUpper to be set, and then give the
        /// normalized sum of their finite axes.
        /// </summary>
        public Vec3 GetAxisOcclusalOfTeeth(bool alwaysIgnoreTheAxisOfThisPartAndLookAtTeethFirst)
        {
            if (SharedPropertyReferenceObject != null && SharedPropertyReferenceObject as ToothPart != null)
                return (SharedPropertyReferenceObject as ToothPart).GetAxisOcclusalOfTeeth(alwaysIgnoreTheAxisOfThisPartAndLookAtTeethFirst);

            Vec3 AxORet = alwaysIgnoreTheAxisOfThisPartAndLookAtTeethFirst ? Vec3.Zero : AxisOcclusal;

            if (alwaysIgnoreTheAxisOfThisPartAndLookAtTeethFirst || AxORet.isNaN_Or_Infinity || AxORet.isZeroVector)
            {
				var teeth = Teeth;
                if (teeth.Count == 0)
                {
                }
                else if (teeth.Count == 1)
                {
                    AxORet = teeth[0].AxisOcclusal;
                }
                else
                {
					// With several teeth and an unset IsUpper, the method returns at once and does
					// not average. The result is the part's own invalid axis, or zero when the
					// flag is set.
					bool? u = IsUpper; // only if it was initialized
					if (u == null)
						return AxORet;

                    // Example: axes (0,0,1) and (0,1,0) sum to (0,1,1) and normalize to about
                    // (0,0.707,0.707). Opposite axes such as (0,0,1) and (0,0,-1) cancel to zero,
                    // so the fallback value is returned instead.
                    Vec3 v = Vec3.Zero;
                    foreach (var t in teeth)
                    {
                        Vec3 ta = t.AxisOcclusal;
                        if (!ta.isNaN_Or_Infinity)
                            v = v + ta;
                    }
                    v.Normalize();
					if (!v.isZeroVector)
                        return v;
                }
            }

            return AxORet;
        }

        /// <summary>
        /// Adds the tooth. Set to internal as this should be done from the tooth side. There is a teeth list on the ToothPart side because this tooth part can be reassigned etc.
        /// </summary>
        /// <param name="tooth">The tooth.</param>
        internal protected void AddTooth(Tooth tooth)
        {
            // A tooth that is already in the list is not added again, so the list stays free of
            // duplicates.
            lock (m_Teeth)
                if (!m_Teeth.Contains(tooth))
                    m_Teeth.Add(tooth);
        }

        /// <summary>
        /// Hook that RemoveTooth calls while it still holds the lock on m_Teeth, just after the
        /// tooth leaves the list. The base implementation does nothing.
        /// </summary>
        protected virtual void OnRemovedFromTooth(Tooth tooth)
        {
        }

        
        /// <summary>
        /// Removes the tooth. Set to internal as this should be done from the tooth side. There is a teeth list on the ToothPart side because this tooth part can be reassigned etc.
        /// </summary>
        /// <param name="tooth">The tooth.</param>
        internal protected bool? RemoveTooth(Tooth tooth)
        {
            // Returns null when the tooth was not attached, and then OnRemovedFromTooth is not
            // called. It returns false when other teeth remain and true when the last tooth was
            // removed. The count is read after the lock is released.
            lock (m_Teeth)
            {
                if (!m_Teeth.Remove(tooth))
                    return null;
                OnRemovedFromTooth(tooth);
            }
            if (m_Teeth.Count > 0)
            {
                return false; // part was not removed because there are still teeth attached.
            }
            else
            {
                return true; // part removed
            }
        }

        #endregion Tooth

        #region Teeth List

        /// <summary>
        /// Gets a list of current teeth.
        /// </summary>
        public List<Tooth> Teeth
        {
            get
            {
                // Returns a new list taken under the lock, so callers can iterate or change it
                // without affecting m_Teeth. The getters below iterate this copy.
                lock (m_Teeth)
                {
                    return new List<Tooth>(m_Teeth);
                }
            }
        }

        public List<Tooth> TeethSortedAlongJaw
        {
            get
            {
                lock (m_Teeth)
                {
                    // Builds a new list ordered by the extended tooth number from ToothSorter.
                    // OrderBy is stable, so teeth with equal keys keep their current relative
                    // order.
                    return m_Teeth.OrderBy(t => ToothSorter.TOOTH_NUMBER_TO_EXTENDED(t.ToothNumber)).ToList();
                }
            }
        }

        public void SortTeethAlongJaw()
        {
            // Replaces m_Teeth with a freshly sorted list instance. Lists with zero or one tooth
            // are left untouched.
            lock (m_Teeth)
            {
                if (m_Teeth.Count <= 1) return;
                m_Teeth = TeethSortedAlongJaw;
            }
        }

        public Tooth ToothSharedWith(List<Tooth> otherTeeth)
        {
            // Delegates to ToothList using the live list, not a copy. It returns null when the
            // list field is null.
            if (m_Teeth != null)
                return ToothList.ToothSharedWith(m_Teeth, otherTeeth);
            return null;
        }

        public Tooth ToothSharedWith(ToothPart tpOther)
        {
            // A null other part yields null. Otherwise the other part's teeth are passed as a
            // copy.
            if (tpOther != null)
                return ToothSharedWith(tpOther.Teeth);
            return null;
        }

        public List<Tooth> TeethSharedWith(List<Tooth> otherTeeth)
        {
			return ToothList.TeethSharedWith(m_Teeth, otherTeeth);
        }

        public List<Tooth> TeethSharedWith(ToothPart tpOther)
        {
            // A null other part yields an empty list rather than null.
            if (tpOther != null)
                return TeethSharedWith(tpOther.Teeth);
            return new List<Tooth>();
        }

        /// <summary>
        /// Tooth with the smallest ToothIntervalIndex. Index -1 is skipped, and the start value of
        /// 16 means only indices below 16 qualify. Example: indices 7, -1 and 3 give the tooth with
        /// 3. On equal indices the first in list order wins. It returns null when no tooth
        /// qualifies.
        /// </summary>
        public Tooth LeftmostTooth
        {
            get
            {
                Tooth retT = null;
                int leftmost = 16;
                foreach (var t in Teeth)
                {
                    int i = t.ToothIntervalIndex;
                    if (i != -1 && i < leftmost)
                    {
                        leftmost = i;
                        retT = t;
                    }
                }

                return retT;
            }
        }

        /// <summary>
        /// Tooth with the largest ToothIntervalIndex above -1. Example: indices 7, -1 and 3 give
        /// the tooth with 7. On equal indices the first in list order wins, and with no valid index
        /// the result is null.
        /// </summary>
        public Tooth RightmostTooth
        {
            get
            {
                Tooth retT = null;
                int rightmost = -1;
                foreach (var t in Teeth)
                {
                    int i = t.ToothIntervalIndex;
                    if (i > -1 && i > rightmost)
                    {
                        rightmost = i;
                        retT = t;
                    }
                }

                return retT;
            }
        }

        public Tooth[] LeftRightmostTooth
        {
            get
            {
                // Always an array of length two, [leftmost, rightmost]. Either entry may be null.
                return new Tooth[] { LeftmostTooth, RightmostTooth };
            }
        }

        public Tooth LeftmostNeighborTooth
        {
            get
            {
                // Returns null when no leftmost tooth exists. Otherwise it returns that tooth's
                // LeftNeighbor, which may itself be null.
                Tooth retT = LeftmostTooth;
                if (retT == null)
                    return null;

                return retT.LeftNeighbor;
            }
        }

        public Tooth RightmostNeighborTooth
        {
            get
            {
                // Mirror of LeftmostNeighborTooth, using the rightmost tooth and its
                // RightNeighbor.
                Tooth retT = RightmostTooth;
                if (retT == null)
                    return null;

                return retT.RightNeighbor;
            }
        }

        public Tooth[] LeftRightNeighborTooth
        {
            get
            {
                return new Tooth[] { LeftmostNeighborTooth, RightmostNeighborTooth };
            }
        }

        public void DebugReverseTeeth()
        {
            // Reverses the live list in place and does not take the lock that the other members
            // use.
            m_Teeth.Reverse(); // Makes only sense temporarily. use only to debug to simulate conn on the right side
        }

        #endregion Teeth List

        /// <summary>
        /// Runs once per type before first use. Render priorities are assigned first, in groups.
        /// The depth offsets follow. The order of the offset calls matters: relative calls read
        /// offsets already stored for their base types, and a base not stored yet counts as 0. For
        /// example, CrownBottom reads CrownPreparation's offset, which is set a few calls earlier.
        /// </summary>
        static ToothPart()
        {
            // Priority counter. Each group below shares one value, and the counter then rises by
            // 1. The first group gets 0, UnsegmentedJaw gets 1, UnsegmentedTooth and HealthyTooth
            // get 2, and so on. ProductionBlankSupport ends the list at 19.
            double offset = 0;

            #region Render offsets, big to small
            // if two parts are planned on the same coordinates, we need correct render order
            // tooth parts need different render offset to show proper during model generation process flow
            // render priority as indicator rather limit lv1 frontend assembly referencing to lv2 

            m_RenderPriorities[ToothPartType.ProstheticToothLibraryModel] = offset;
            m_RenderPriorities[ToothPartType.Undefined] = offset;
            m_RenderPriorities[ToothPartType.Antagonist] = offset;
            m_RenderPriorities[ToothPartType.Sleeve] = offset;
            offset += 1;


            m_RenderPriorities[ToothPartType.UnsegmentedJaw] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.UnsegmentedTooth] = offset;
            m_RenderPriorities[ToothPartType.HealthyTooth] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.BelowPreparation] = offset;
            m_RenderPriorities[ToothPartType.ScrewChannelMinThicknessMarker] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.Gingiva] = offset;
            m_RenderPriorities[ToothPartType.InlayCavity] = offset;
            m_RenderPriorities[ToothPartType.CrownPreparation] = offset;
            m_RenderPriorities[ToothPartType.WaxupPreparation] = offset;
            m_RenderPriorities[ToothPartType.AbutmentMinThickness] = offset;
            m_RenderPriorities[ToothPartType.AbutmentImplantTransitionCollider] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.AbutmentScrewChannelManual] = offset;
            m_RenderPriorities[ToothPartType.AbutmentScrewChannelManualPreparation] = offset;
            m_RenderPriorities[ToothPartType.AbutmentScrewChannelManualBottom] = offset;
            m_RenderPriorities[ToothPartType.CrownBottom] = offset;
            m_RenderPriorities[ToothPartType.InlayBottom] = offset;
            m_RenderPriorities[ToothPartType.WaxupBottom] = offset;
            m_RenderPriorities[ToothPartType.MinThicknessMarker] = offset;
            m_RenderPriorities[ToothPartType.ModelPlatelessBase] = offset;
            m_RenderPriorities[ToothPartType.ModelPlatelessDie] = offset;
            m_RenderPriorities[ToothPartType.ModelPlateTypeGingiva] = offset;
            m_RenderPriorities[ToothPartType.ModelPlateTypeHealthy] = offset;
            m_RenderPriorities[ToothPartType.ModelPlateTypeMixed] = offset;
            m_RenderPriorities[ToothPartType.ModelPlateTypeStump] = offset;
            m_RenderPriorities[ToothPartType.SurgicalGuideBottom] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.ModelSegmentedTooth] = offset;
            m_RenderPriorities[ToothPartType.ProvisionalCrownTop] = offset;
            m_RenderPriorities[ToothPartType.Connector] = offset;
            m_RenderPriorities[ToothPartType.GenericBridgeElement] = offset;
            m_RenderPriorities[ToothPartType.PreReducedTooth] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.InlaySupport] = offset;
            m_RenderPriorities[ToothPartType.PrimaryTelescope] = offset;
            m_RenderPriorities[ToothPartType.ReducedPontic] = offset;
            m_RenderPriorities[ToothPartType.ReducedWaxup] = offset;
            m_RenderPriorities[ToothPartType.Coping] = offset;
            m_RenderPriorities[ToothPartType.OffsetSubstructure] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.AnatomicWaxup] = offset;
            m_RenderPriorities[ToothPartType.AnatomicPontic] = offset;
            m_RenderPriorities[ToothPartType.AnatomicInlay] = offset;
            m_RenderPriorities[ToothPartType.AnatomicCrown] = offset;
            m_RenderPriorities[ToothPartType.AnatomicPontic] = offset;
            m_RenderPriorities[ToothPartType.SurgicalGuideTop] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.ProstheticTooth] = offset;
            m_RenderPriorities[ToothPartType.LibraryModel] = offset;
            m_RenderPriorities[ToothPartType.SurgicalGuideSleevePillar] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.Marker_ProstheticToothWithRotationLockPin] = offset;
            m_RenderPriorities[ToothPartType.MergedTooth] = offset;
            m_RenderPriorities[ToothPartType.MergedOffsetSubstructure] = offset;
            m_RenderPriorities[ToothPartType.Bar] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.MergedBridge] = offset;
            m_RenderPriorities[ToothPartType.MergedBridgeSLM] = offset;
            m_RenderPriorities[ToothPartType.MergedWaxup] = offset;
            m_RenderPriorities[ToothPartType.MergedWaxupSLM] = offset;
            m_RenderPriorities[ToothPartType.MergedBar] = offset;
            m_RenderPriorities[ToothPartType.MergedBarSLM] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.Marker_AxisB] = offset;
            m_RenderPriorities[ToothPartType.Marker_AxisM] = offset;
            m_RenderPriorities[ToothPartType.Marker_AxisO] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.AbutmentInterface] = offset;
            m_RenderPriorities[ToothPartType.AbutmentPremillCollider] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.AbutmentProductionBlank] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.AbutmentProductionBlankDecoration] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.AbutmentProductionBlankSupport] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.ProductionBlank] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.ProductionBlankDecoration] = offset;
            offset += 1; // ------------------

            m_RenderPriorities[ToothPartType.ProductionBlankSupport] = offset;
            offset += 1; // ------------------

            // Absolute depth offsets straight from configuration. A NaN setting skips the type, so
            // any entry it already has is kept.
            InitRenderOffsetForType(ToothPartType.SegmentedTooth, Config.ApplicationSettings.ToothPartRenderDepthOffsetSegmentedTooth);
            InitRenderOffsetForType(ToothPartType.DentureSegmentationTopPreparation, Config.ApplicationSettings.ToothPartRenderDepthOffsetDuplicateDentureTop);
            InitRenderOffsetForType(ToothPartType.DentureSegmentationBottomPreparation, Config.ApplicationSettings.ToothPartRenderDepthOffsetDuplicateDentureBottom);
            InitRenderOffsetForType(ToothPartType.DentureSegmentedTooth, Config.ApplicationSettings.ToothPartRenderDepthOffsetDuplicateDentureSegmentedTooth);
            InitRenderOffsetForType(ToothPartType.OrthoSegmentedTooth, Config.ApplicationSettings.ToothPartRenderDepthOffsetOrthoSegmentedTooth);
            InitRenderOffsetForType(ToothPartType.OrthoPlannedTooth, Config.ApplicationSettings.ToothPartRenderDepthOffsetOrthoPlannedTooth);

            InitRenderOffsetForType(ToothPartType.AbutmentProductionBlank, Config.ApplicationSettings.ToothPartRenderDepthOffsetProductionBlank);
            InitRenderOffsetForType(ToothPartType.ProductionBlank, Config.ApplicationSettings.ToothPartRenderDepthOffsetProductionBlank);
            InitRenderOffsetForType(ToothPartType.MinThicknessMarker, Config.ApplicationSettings.ToothPartRenderDepthOffsetMinThicknessMarker);
            InitRenderOffsetForType(ToothPartType.AbutmentMinThickness, Config.ApplicationSettings.ToothPartRenderDepthOffsetMinThicknessMarkerAbutment);
            InitRenderOffsetForType(ToothPartType.ScrewChannelMinThicknessMarker, Config.ApplicationSettings.ToothPartRenderDepthOffsetMinThicknessMarkerScrewChannel);
            InitRenderOffsetForType(ToothPartType.Gingiva, Config.ApplicationSettings.ToothPartRenderDepthOffsetLowOffsetParts);

            InitRenderOffsetForType(ToothPartType.ImportedMargin, Config.ApplicationSettings.ToothPartMarginRenderDepthOffset);
            InitRenderOffsetForType(ToothPartType.ImportedMarginFromAI, Config.ApplicationSettings.ToothPartMarginRenderDepthOffset);
            InitRenderOffsetForType(ToothPartType.EmergenceProfile, Config.ApplicationSettings.ToothPartMarginRenderDepthOffset);
            InitRenderOffsetForType(ToothPartType.Marker_ApproximalBlockout_Distal, Config.ApplicationSettings.ToothPartRenderDepthOffsetMarker_ApproximalBlockout);
            InitRenderOffsetForType(ToothPartType.Marker_ApproximalBlockout_Mesial, Config.ApplicationSettings.ToothPartRenderDepthOffsetMarker_ApproximalBlockout);

            InitRenderOffsetForType(ToothPartType.ProductionBlankDecoration, Config.ApplicationSettings.ToothPartRenderDepthOffsetProductionBlankDecoration);
            InitRenderOffsetForType(ToothPartType.ProductionBlankSupport, Config.ApplicationSettings.ToothPartRenderDepthOffsetProductionBlankDecoration);

            InitRenderOffsetForType(ToothPartType.AbutmentProductionBlankDecoration, Config.ApplicationSettings.ToothPartRenderDepthOffsetProductionBlankDecoration);
            InitRenderOffsetForType(ToothPartType.AbutmentProductionBlankSupport, Config.ApplicationSettings.ToothPartRenderDepthOffsetProductionBlankDecoration);

            // Each type in the collection gets the same high offset.
            foreach (ToothPartType tpt in new ToothPartTypeCollection(
                                                ToothPartType.AbutmentBottom,
                                                ToothPartType.AbutmentSupport
                                            ))
            {
                InitRenderOffsetForType(tpt, Config.ApplicationSettings.ToothPartRenderDepthOffsetHighOffsetParts);
            }

            // Preparation-like parts get a shared offset. CrownPreparation and InlayCavity must be
            // stored here before CrownBottom and InlayBottom are computed from them below.
            foreach (ToothPartType tpt in new ToothPartTypeCollection(
                                                ToothPartType.CrownPreparation,
                                                ToothPartType.InlayCavity,
                                                ToothPartType.EndoCrownPreparation
                                            ))
            {
                InitRenderOffsetForType(tpt, Config.ApplicationSettings.ToothPartRenderDepthOffsetPreparationLikeParts);
            }

            // From here on, offsets are relative: the configured value is added to the base type's
            // stored offset.
            InitRenderOffsetForType(ToothPartType.AbutmentScrewChannelManual, Config.ApplicationSettings.ToothPartRenderDepthOffsetAbutmentScrewChannelManual,                      ToothPartType.AbutmentScrewChannel);
            InitRenderOffsetForType(ToothPartType.AbutmentScrewChannelManualPreparation, Config.ApplicationSettings.ToothPartRenderDepthOffsetAbutmentScrewChannelManualPreparation, ToothPartType.CrownPreparation);
            // Chained example: if CrownPreparation holds a and the next two settings are b and c,
            // then ManualPreparation becomes a+b and ManualBottom becomes a+b+c.
            InitRenderOffsetForType(ToothPartType.AbutmentScrewChannelManualBottom, Config.ApplicationSettings.ToothPartRenderDepthOffsetAbutmentScrewChannelManualBottom, ToothPartType.AbutmentScrewChannelManualPreparation);
            InitRenderOffsetForType(ToothPartType.EndoCrownPostCavity, Config.ApplicationSettings.ToothPartRenderDepthOffsetEndoCrownPostCavityDiffToEndoPrep, ToothPartType.EndoCrownPreparation);

            // The collection overload stacks onto whichever stored base offset has the largest
            // magnitude among the listed types.
            InitRenderOffsetForType(ToothPartType.PreManufacturedTooth, Config.ApplicationSettings.ToothPartRenderDepthOffsetHighOffsetParts,                     new ToothPartTypeCollection(ToothPartType.AnatomicPontic, ToothPartType.AnatomicCrown, ToothPartType.AnatomicInlay, ToothPartType.LibraryModel));
            InitRenderOffsetForType(ToothPartType.PreReducedTooth, Config.ApplicationSettings.ToothPartRenderDepthOffsetPreReducedTooth,                         new ToothPartTypeCollection(ToothPartType.AnatomicPontic, ToothPartType.AnatomicCrown, ToothPartType.AnatomicInlay, ToothPartType.LibraryModel));
            InitRenderOffsetForType(ToothPartType.AbutmentImplantTransitionCollider, Config.ApplicationSettings.ToothPartRenderDepthOffsetAbutmentImplantTransitionCollider, new ToothPartTypeCollection(ToothPartType.AbutmentBottom, ToothPartType.AbutmentSupport, ToothPartType.EmergenceProfile));
            InitRenderOffsetForType(ToothPartType.AbutmentPremillCollider, Config.ApplicationSettings.ToothPartRenderDepthOffsetAbutmentPremillCollider,               new ToothPartTypeCollection(ToothPartType.AbutmentBottom, ToothPartType.AbutmentSupport, ToothPartType.EmergenceProfile));
            InitRenderOffsetForType(ToothPartType.CrownBottom, Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikeParts, ToothPartType.CrownPreparation);
            InitRenderOffsetForType(ToothPartType.InlayBottom, Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikeParts, ToothPartType.InlayCavity);
            InitRenderOffsetForType(ToothPartType.Marker_UnsegmentedJawBlockOut, Config.ApplicationSettings.ToothPartRenderDepthOffsetWaxupBottomBlockoutMesh, ToothPartType.UnsegmentedJaw);
            InitRenderOffsetForType(ToothPartType.WaxupPreparation, Config.ApplicationSettings.ToothPartRenderDepthOffsetWaxupPreparation, ToothPartType.UnsegmentedJaw);
            InitRenderOffsetForType(ToothPartType.WaxupBottom, Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikeParts, ToothPartType.WaxupPreparation);
            InitRenderOffsetForType(ToothPartType.PostBottom, Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikeParts, ToothPartType.EndoCrownPostCavity);
            InitRenderOffsetForType(ToothPartType.OffsetSubstructure, Config.ApplicationSettings.ToothPartRenderDepthOffsetOffsetSubstructure);
            InitRenderOffsetForType(ToothPartType.MergedOffsetSubstructure, Config.ApplicationSettings.ToothPartRenderDepthOffsetOffsetSubstructure, new ToothPartTypeCollection(ToothPartType.OffsetSubstructure, ToothPartType.Coping, ToothPartType.InlaySupport));
            InitRenderOffsetForType(ToothPartType.MergedBridge, Config.ApplicationSettings.ToothPartRenderDepthOffsetOffsetSubstructure, ToothPartTypeCollection.MergePartsProcessorInput);
            InitRenderOffsetForType(ToothPartType.MergedBridge, Config.ApplicationSettings.ToothPartRenderDepthOffsetMergedBridges, ToothPartTypeCollection.MergePartsProcessorInput);
            InitRenderOffsetForType(ToothPartType.MergedBridgeSLM, Config.ApplicationSettings.ToothPartRenderDepthOffsetMergedBridges, ToothPartTypeCollection.MergePartsProcessorInput);
            InitRenderOffsetForType(ToothPartType.ProstheticToothLibraryModel, Config.ApplicationSettings.ToothPartRenderDepthOffset_ProstheticToothLibraryModel, new ToothPartTypeCollection(ToothPartType.ProstheticTooth));
            InitRenderOffsetForType(ToothPartType.ProstheticMonoblock, Config.ApplicationSettings.ToothPartRenderDepthOffset_ProstheticMonoblock, new ToothPartTypeCollection(ToothPartType.ProstheticTooth, ToothPartType.AdaptedProstheticBase));
            InitRenderOffsetForType(ToothPartType.ProstheticBaseWithTeeth, Config.ApplicationSettings.ToothPartRenderDepthOffset_ProstheticMonoblock, new ToothPartTypeCollection(ToothPartType.ProstheticTooth, ToothPartType.AdaptedProstheticBase, ToothPartType.ProstheticMonoblock));
            InitRenderOffsetForType(ToothPartType.Marker_ProstheticToothWithRotationLockPin, Config.ApplicationSettings.ToothPartRenderDepthOffset_ProstheticToothLibraryModel, new ToothPartTypeCollection(ToothPartType.ProstheticTooth));
            InitRenderOffsetForType(ToothPartType.Connector, Config.ApplicationSettings.ToothPartRenderDepthOffsetHighOffsetParts, new ToothPartTypeCollection(ToothPartType.MergedBridge, ToothPartType.MergedBridgeSLM));
            InitRenderOffsetForType(ToothPartType.SituScan, Config.ApplicationSettings.ToothPartRenderDepthOffsetSituScan, ToothPartType.UnsegmentedJaw);
            InitRenderOffsetForType(ToothPartType.FaceScan, Config.ApplicationSettings.ToothPartRenderDepthOffset_FaceScan);
            InitRenderOffsetForType(ToothPartType.ModelPlatelessDie, Config.ApplicationSettings.ToothPartRenderDepthOffsetModelPlatelessDie);


            #endregion Render offsets, big to small
        }
        /// <summary>
        /// Stores offset plus the offset already recorded for offsetToThisPartType. A missing base,
        /// or no base given, adds 0. Example: CrownPreparation at 0.02 with a setting of 0.01
        /// stores 0.03 for CrownBottom. A NaN offset returns early and writes nothing.
        /// </summary>
        private static void InitRenderOffsetForType(ToothPartType partTypeToInitialize, double offset, ToothPartType? offsetToThisPartType = null )
        {
            if (double.IsNaN(offset))
            {
                return;
            }
            double initOffset = 0;
            if (offsetToThisPartType.HasValue && !m_RenderOffsets.TryGetValue(offsetToThisPartType.Value, out initOffset))
            {
                initOffset = 0;
            }

            m_RenderOffsets[partTypeToInitialize] = initOffset + offset; 
        }

        /// <summary>
        /// Stacks the offset onto one of the listed types' stored offsets: the one furthest from
        /// zero. Types without an entry are ignored.
        /// </summary>
        private static void InitRenderOffsetForType(ToothPartType partTypeToInitialize, double offset, ToothPartTypeCollection offsetToTheseTypes)
        {
            if (double.IsNaN(offset))
            {
                return;
            }

            // The min and max start at the extremes so that the first stored offset replaces both.
            double minInitOffset = double.MaxValue;
            double maxInitOffset = double.MinValue;
            foreach (var pt in (ToothPartTypeCollection)offsetToTheseTypes)
            {
                double initOffset = 0;
                if (m_RenderOffsets.TryGetValue(pt, out initOffset))
                {
                    minInitOffset = Math.Min(minInitOffset, initOffset);
                    maxInitOffset = Math.Max(maxInitOffset, initOffset);
                }
            }

            // None of the listed types had an entry, so the base is 0.
            if(minInitOffset == double.MaxValue)
            {
                minInitOffset = 0; maxInitOffset = 0;
            }

            // A base mixing negative and positive offsets cannot be stacked in one direction. This
            // only reports through Trace, and the code carries on.
            Trace.Assert(!(minInitOffset < 0 && maxInitOffset > 0), "RenderDepthOffset configuration error! PartTypes " + offsetToTheseTypes.ToString() + " should have depth offsets with same sign.");

            // Ties in magnitude take the max. Example: bases -0.05 and -0.02 give min -0.05, which
            // wins, so an offset of 0.01 stores -0.04.
            m_RenderOffsets[partTypeToInitialize] = offset + (Math.Abs(minInitOffset) > Math.Abs( maxInitOffset ) ? minInitOffset : maxInitOffset); 
        }

        /// <summary>
        /// Returns null when the type has no stored offset, so callers can tell "unset" apart from
        /// 0. A stored NaN is returned as 0.
        /// </summary>
        public static double? GetDefaultRenderOffsetByType(ToothPartType partType)
        {
            double defaultOffset = 0;
            if (!m_RenderOffsets.TryGetValue(partType, out defaultOffset)) return null;

            if (double.IsNaN(defaultOffset)) return 0;
            return defaultOffset;
        }

        public double? GetDefaultRenderOffsetByType()
        {
            return GetDefaultRenderOffsetByType(PartType);
        }

        /// <summary>
        /// Recomputes and applies this part's depth offset and render priority. The start value is
        /// the table default, or the current world-unit offset when the type has no entry. Two
        /// cases then override it: bottoms tied to a preparation flagged through mesh data, and
        /// face scans.
        /// </summary>
        public void SetRenderOffsetByType()
        {
            double newRenderOffset = GetDefaultRenderOffsetByType() ?? RenderDepthOffsetInWorldUnits;
            if(ToothPartTypeCollection.Bottoms.Contains(PartType) && Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikePartsIfNegativeAdditionalSpacing != 0 )
            {
                // If AdditionalSpacingIsEverywhereBelowZeroForPreparationType != 0 then if the parent Preparation Part is EverywhereBelowZero we need to reduce
                // ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikePartsIfNegativeAdditionalSpacing, this is needed for the InlayBottom and CrownBottom part
                int prepTypeAsInt = GetMeshData_Int("AdditionalSpacingIsEverywhereBelowZeroForPreparationType") ?? 0;
                // The stored integer is used only when it is positive and names a defined
                // ToothPartType. Missing mesh data reads as 0 and leaves the default offset in
                // place.
                if(prepTypeAsInt > 0 && Enum.IsDefined(typeof(ToothPartType), prepTypeAsInt))
                {
                    ToothPartType prepType = (ToothPartType)prepTypeAsInt;
                    if (ToothPartTypeCollection.Preparations.Contains(prepType))
                    {
                        // The bottom is placed relative to that preparation's default offset, with
                        // 0 when the preparation has none, instead of its own table value.
                        newRenderOffset = (GetDefaultRenderOffsetByType(prepType) ?? 0) + Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikePartsIfNegativeAdditionalSpacing;
                    }
                }
            }
            else if(PartType == ToothPartType.FaceScan)
            {
                // FaceScan ignores the table and chooses between two configured offsets, depending
                // on whether it should render in front of all other scans.
                if (Config.ApplicationSettings.FaceScanRenderInfrontAllOtherScans == true)
                    newRenderOffset = Config.ApplicationSettings.ToothPartRenderDepthOffset_FaceScanRenderInfrontAllOtherScans;
                else
                    newRenderOffset = Config.ApplicationSettings.ToothPartRenderDepthOffset_FaceScan;
            }


            // The offset property is cleared to 0 before the world-unit value is assigned.
            this.RenderDepthOffset = 0;
            this.RenderDepthOffsetInWorldUnits = newRenderOffset;
            // Types without a priority entry keep whatever RenderPriority they already had.
            if (m_RenderPriorities.ContainsKey(m_PartType))
            {
                this.RenderPriority = m_RenderPriorities[m_PartType];
            }
        }



        /// <summary>
        /// Setting the current value does nothing. On a change, m_PartType is stored first, because
        /// the colour and offset updates read the type. After those updates, every attached tooth
        /// gets a PartTypeChanged event.
        /// </summary>
        public ToothPartType PartType
        {
            get { return m_PartType; }
            set
            {
                if (m_PartType != value)
                {
                    m_PartType = value;
                    SetColorAndOpacityByType();
                    SetRenderOffsetByType();


                    //fire changed event as the renderer is interested in these changes
                    foreach (Tooth tooth in Teeth)
                    {
                        tooth.RaiseOnChanged(this, null, ToothChangedReason.PartTypeChanged);//fires only a change event as settings stay the same
                    }
                }
            }
        }

        public string PartTypeForDisplay
        {
            get
            {
                // Looks up the enum name, for example "Gingiva", in the translation table.
                return ConfigBase.Translation[PartType.ToString()];
            }
        }

        private string PartTypeStringOnFullDenture
        {
            get
            {
                // Builds a label key only for merged bridges or waxups when any attached tooth is
                // a prosthetic tooth or carries an AdaptedProstheticBase part. Example:
                // MergedBridgeSLM drops its "SLM" suffix and becomes "MergedBridgeOnFullDenture".
                // In all other cases it returns null.
                if (ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(PartType))
                {
                    // check if is a part of a denture
                    if (Teeth.Any(t => t.ReconstructionType == ReconstructionType.ProstheticTooth || t[ToothPartType.AdaptedProstheticBase] != null))
                    {
                        // write into a const tooltip
                        string tp = PartType.ToString();
                        if (tp.EndsWith("SLM"))
                        {
                            tp = tp.Substring(0, tp.Length - 3); // cut off SLM
                        }
                        string tpOnFullDenture = tp + "OnFullDenture";
                        return tpOnFullDenture;
                    }
                }

                return null;
            }
        }


        #region ProcessorsUsed

        /// <summary>
        /// returns how many times a processor of type "processorType" has been used on this tooth part in the process flow.
        /// </summary>
        /// <remarks>
        /// This is used to for example reduce/increase the undercutmargin if the same tooth has been the input of the same processor multiple times
        /// also used to tell the CRBack Processor how many times the processor was applied on the input mesh
        /// </remarks>
        /// <param name="processorType"></param>
        /// <returns></returns>
        public int GetProcessorsUsedCount(Type processorType)
        {
            // Keyed by Type.ToString(), the type's full name. This overload shares the table with
            // the string overload only when callers pass the same string. A null type counts 0.
            if (processorType == null) return 0;
            return GetProcessorsUsedCount(processorType.ToString());
        }

        public int GetProcessorsUsedCount(string processorType)
        {
            int count = 0;
            if (processorType != null)
            {
                lock (m_ProcessorsUsedTypeStrings)
                {
                    // A processor that was never recorded leaves count at 0.
                    m_ProcessorsUsedTypeStrings.TryGetValue(processorType, out count);
                }
            }
            return count;
        }

        public void SetProcessorsUsedCount(Type processorType, int value)
        {
            // A null type is ignored and raises no event.
            if (processorType != null)
            {
                SetProcessorsUsedCount(processorType.ToString(), value);
            }
        }

        public void SetProcessorsUsedCount(string processorType, int value)
        {
            if (processorType != null)
            {
                // The dictionary is written only when the key is missing or its value differs.
                // Example: with no entry, setting 0 stores 0 and raises events, and setting 0
                // again changes nothing.
                bool change = false;
                lock (m_ProcessorsUsedTypeStrings)
                {
                    int s_value = 0;
                    if (!m_ProcessorsUsedTypeStrings.TryGetValue(processorType, out s_value) || s_value != value)
                    {
                        m_ProcessorsUsedTypeStrings[processorType] = value;
                        change = true;
                    }
                }

                // Events are raised after the lock is released, over a copy of the teeth, and only
                // when something actually changed.
                if (change)
                {
                    //fire changed event as the renderer is interested in these changes
                    foreach (Tooth tooth in Teeth)
                    {
                        tooth.RaiseOnChanged(this, null, ToothChangedReason.ProcessorUsedChanged);//fires only a change event as settings stay the same
                    }
                }
            }
        }

        #endregion ProcessorsUsed

    }
}
