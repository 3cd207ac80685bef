/*
 * Gives each tooth part type a render priority and a default depth offset, applies them to a part
 * when its type is set, and counts how often each processor type was used on the part. The static
 * constructor fills two shared tables once: m_RenderPriorities from a running counter and
 * m_RenderOffsets from configured values, where many offsets are stacked on offsets stored
 * earlier. SetRenderOffsetByType reads both tables, and a few part types replace the table value
 * with special rules. The PartType setter calls it, then tells every linked tooth. Processor usage
 * is a string-keyed count table, guarded by a lock, that tells the teeth when it changes.
 */
using DentalBaseDotNet;
using DentalConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;
using System.Threading;
using System.Diagnostics;

namespace EvreNor
{
    public partial class ToothPart : ViewerObject
    {
        /// <summary>
        /// Fills both type tables once, before any ToothPart is used. Priorities form 29 levels,
        /// numbered 0 to 28. Offsets are written in an order that matters, because relative offsets
        /// read entries written by earlier calls.
        /// </summary>
        static ToothPart()
        {
            m_RenderPriorities = new Dictionary<ToothPartType, double>();
            m_RenderOffsets = new Dictionary<ToothPartType, double>();
            // Each type in a block gets the current value, and each increment opens the next
            // level. For example, UnsegmentedJaw ends up at 1 and GingivaSegmented at 5. A type
            // never listed has no entry, so SetRenderOffsetByType leaves its RenderPriority
            // unchanged.
            double oderIndex = 0;

            m_RenderPriorities[ToothPartType.ProstheticToothLibraryModel] = oderIndex;
            m_RenderPriorities[ToothPartType.Undefined] = oderIndex;
            m_RenderPriorities[ToothPartType.Antagonist] = oderIndex;
            m_RenderPriorities[ToothPartType.Sleeve] = oderIndex;
            m_RenderPriorities[ToothPartType.Marker_CutOutMouthPart] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.UnsegmentedJaw] = oderIndex;
            m_RenderPriorities[ToothPartType.Image2D] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.UnsegmentedTooth] = oderIndex;
            m_RenderPriorities[ToothPartType.HealthyTooth] = oderIndex;
            m_RenderPriorities[ToothPartType.SmileDesignHelper] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.BelowPreparation] = oderIndex;
            m_RenderPriorities[ToothPartType.ScrewChannelMinThicknessMarker] = oderIndex;
            // Level 4 holds gingiva and the preparation-like parts.
            oderIndex++;//prepy
            m_RenderPriorities[ToothPartType.Gingiva] = oderIndex;
            m_RenderPriorities[ToothPartType.InlayCavity] = oderIndex;
            m_RenderPriorities[ToothPartType.CrownPreparation] = oderIndex;
            m_RenderPriorities[ToothPartType.WaxupPreparation] = oderIndex;
            m_RenderPriorities[ToothPartType.AbutmentMinThickness] = oderIndex;
            m_RenderPriorities[ToothPartType.AbutmentImplantTransitionCollider] = oderIndex;
            m_RenderPriorities[ToothPartType.ThimbleCrownPreparation] = oderIndex;
            oderIndex++;//gingiva segmentovaná
            m_RenderPriorities[ToothPartType.GingivaSegmented] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.VirtualGingivaDesignBaseForOrthoPlan] = oderIndex;
            m_RenderPriorities[ToothPartType.SegmentedTooth] = oderIndex;
            m_RenderPriorities[ToothPartType.DentureSegmentedTooth] = oderIndex;
            m_RenderPriorities[ToothPartType.SegmentedPartialTooth] = oderIndex;
            m_RenderPriorities[ToothPartType.AbutmentScrewChannelManual] = oderIndex;
            m_RenderPriorities[ToothPartType.AbutmentScrewChannelManualPreparation] = oderIndex;
            m_RenderPriorities[ToothPartType.AbutmentScrewChannelManualBottom] = oderIndex;
            m_RenderPriorities[ToothPartType.CrownBottom] = oderIndex;
            m_RenderPriorities[ToothPartType.InlayBottom] = oderIndex;
            m_RenderPriorities[ToothPartType.WaxupBottom] = oderIndex;

            m_RenderPriorities[ToothPartType.MinThicknessMarker] = oderIndex;
            m_RenderPriorities[ToothPartType.ModelPlatelessBase] = oderIndex;
            m_RenderPriorities[ToothPartType.ModelPlatelessDie] = oderIndex;
            m_RenderPriorities[ToothPartType.ModelPlateTypeGingiva] = oderIndex;
            m_RenderPriorities[ToothPartType.ModelPlateTypeHealthy] = oderIndex;
            m_RenderPriorities[ToothPartType.ModelPlateTypeMixed] = oderIndex;
            m_RenderPriorities[ToothPartType.ModelPlateTypeStump] = oderIndex;
            m_RenderPriorities[ToothPartType.SurgicalGuideBottom] = oderIndex;
            m_RenderPriorities[ToothPartType.FixationGuideBottom] = oderIndex;
            m_RenderPriorities[ToothPartType.ThimbleCrownBottom] = oderIndex;

            // Level 7 starts here. Ortho and model segmented teeth share it with bridge parts such
            // as Connector and PreReducedTooth.
            oderIndex++;
            m_RenderPriorities[ToothPartType.OrthoSegmentedTooth] = oderIndex;
            m_RenderPriorities[ToothPartType.ModelSegmentedTooth] = oderIndex;

            m_RenderPriorities[ToothPartType.ProvisionalCrownTop] = oderIndex;
            m_RenderPriorities[ToothPartType.Connector] = oderIndex;
            m_RenderPriorities[ToothPartType.GenericBridgeElement] = oderIndex;
            m_RenderPriorities[ToothPartType.PreReducedTooth] = oderIndex;

            oderIndex++;
            m_RenderPriorities[ToothPartType.OrthoPlannedTooth] = oderIndex;

            m_RenderPriorities[ToothPartType.InlaySupport] = oderIndex;
            m_RenderPriorities[ToothPartType.PrimaryTelescope] = oderIndex;
            m_RenderPriorities[ToothPartType.ReducedPontic] = oderIndex;
            m_RenderPriorities[ToothPartType.ReducedWaxup] = oderIndex;
            m_RenderPriorities[ToothPartType.Coping] = oderIndex;
            m_RenderPriorities[ToothPartType.OffsetSubstructure] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.AnatomicWaxup] = oderIndex;
            m_RenderPriorities[ToothPartType.AnatomicPontic] = oderIndex;
            m_RenderPriorities[ToothPartType.AnatomicInlay] = oderIndex;
            m_RenderPriorities[ToothPartType.AnatomicCrown] = oderIndex;
            m_RenderPriorities[ToothPartType.AnatomicPontic] = oderIndex;
            m_RenderPriorities[ToothPartType.SurgicalGuideTop] = oderIndex;
            m_RenderPriorities[ToothPartType.FixationGuideTop] = oderIndex;
            oderIndex++;

            // Level 10 holds ProstheticTooth, LibraryModel and SurgicalGuideSleevePillar.
            m_RenderPriorities[ToothPartType.ProstheticTooth] = oderIndex;
            m_RenderPriorities[ToothPartType.LibraryModel] = oderIndex;

            m_RenderPriorities[ToothPartType.SurgicalGuideSleevePillar] = oderIndex;
            oderIndex++;

            m_RenderPriorities[ToothPartType.LibraryModelForOrthoPlan] = oderIndex;
            m_RenderPriorities[ToothPartType.PonticModelForOrthoPlan] = oderIndex;
            oderIndex++;

            m_RenderPriorities[ToothPartType.Marker_ProstheticToothWithRotationLockPin] = oderIndex;
            m_RenderPriorities[ToothPartType.MergedTooth] = oderIndex;
            m_RenderPriorities[ToothPartType.MergedOffsetSubstructure] = oderIndex;
            m_RenderPriorities[ToothPartType.Bar] = oderIndex;
            oderIndex++;

            m_RenderPriorities[ToothPartType.MergedBridge] = oderIndex;
            m_RenderPriorities[ToothPartType.MergedBridgeSLM] = oderIndex;
            m_RenderPriorities[ToothPartType.MergedWaxup] = oderIndex;
            m_RenderPriorities[ToothPartType.MergedWaxupSLM] = oderIndex;
            m_RenderPriorities[ToothPartType.MergedBar] = oderIndex;
            m_RenderPriorities[ToothPartType.MergedBarSLM] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.Marker_AxisB] = oderIndex;
            m_RenderPriorities[ToothPartType.Marker_AxisM] = oderIndex;
            m_RenderPriorities[ToothPartType.Marker_AxisO] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.AbutmentInterface] = oderIndex;
            m_RenderPriorities[ToothPartType.AbutmentPremillCollider] = oderIndex;
            oderIndex++;
            // From level 16 up, each production blank and prosthetic base part gets a level of its
            // own.
            m_RenderPriorities[ToothPartType.AbutmentProductionBlank] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.AbutmentProductionBlankDecoration] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.AbutmentProductionBlankSupport] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.ProductionBlank] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.ProductionBlankDecoration] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.ProductionBlankSupport] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.ProstheticBasePlateBottom] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.ProstheticBasePlateTop] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.ProstheticBiteTemplateTop] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.ProstheticBiteTemplate] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.ProstheticGothicArchTracerRegistrationPlate] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.ProstheticGothicArchTracerBiteRimSupport] = oderIndex;
            oderIndex++;
            m_RenderPriorities[ToothPartType.ProstheticOcclusalRim] = oderIndex;
            // The last increment leaves the counter at 29, and no type uses that value.
            oderIndex++;

            #region depht RENDER offsets
            // These calls pass no base type, so each offset is stored as the configured value
            // itself. An exception is a NaN value, which leaves the type with no entry.
            InitRenderOffsetForType(ToothPartType.SegmentedTooth, Config.ApplicationSettings.ToothPartRenderDepthOffsetSegmentedTooth);
            InitRenderOffsetForType(ToothPartType.SegmentedPartialTooth, Config.ApplicationSettings.ToothPartRenderDepthOffsetSegmentedTooth);
            InitRenderOffsetForType(ToothPartType.Artifact, Config.ApplicationSettings.ToothPartRenderDepthOffsetSegmentedTooth);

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
            InitRenderOffsetForType(ToothPartType.ImportedMarginInner, Config.ApplicationSettings.ToothPartMarginRenderDepthOffset);
            InitRenderOffsetForType(ToothPartType.EmergenceProfile, Config.ApplicationSettings.ToothPartMarginRenderDepthOffset);

            InitRenderOffsetForType(ToothPartType.Marker_ApproximalBlockout_Distal, Config.ApplicationSettings.ToothPartRenderDepthOffsetMarker_ApproximalBlockout);
            InitRenderOffsetForType(ToothPartType.Marker_ApproximalBlockout_Mesial, Config.ApplicationSettings.ToothPartRenderDepthOffsetMarker_ApproximalBlockout);
            InitRenderOffsetForType(ToothPartType.ProductionBlankDecoration, Config.ApplicationSettings.ToothPartRenderDepthOffsetProductionBlankDecoration);
            InitRenderOffsetForType(ToothPartType.ProductionBlankSupport, Config.ApplicationSettings.ToothPartRenderDepthOffsetProductionBlankDecoration);
            InitRenderOffsetForType(ToothPartType.AbutmentProductionBlankDecoration, Config.ApplicationSettings.ToothPartRenderDepthOffsetProductionBlankDecoration);
            InitRenderOffsetForType(ToothPartType.AbutmentProductionBlankSupport, Config.ApplicationSettings.ToothPartRenderDepthOffsetProductionBlankDecoration);

            // Both abutment types get the same absolute offset, stored before any later call that
            // stacks on them.
            foreach (var item in new ToothPartTypeCollection(ToothPartType.AbutmentBottom, ToothPartType.AbutmentSupport))
                InitRenderOffsetForType(item, Config.ApplicationSettings.ToothPartRenderDepthOffsetHighOffsetParts);
            // The preparation offsets have to be stored before the screw channel, bottom and endo
            // post lines below read them. If this loop moved later, those types would stack on a
            // base of 0.
            foreach (var item in new ToothPartTypeCollection(ToothPartType.CrownPreparation, ToothPartType.InlayCavity, ToothPartType.EndoCrownPreparation, ToothPartType.ThimbleCrownPreparation))
                InitRenderOffsetForType(item, Config.ApplicationSettings.ToothPartRenderDepthOffsetPreparationLikeParts);

            // AbutmentScrewChannel gets no entry in this constructor, so this lookup misses and
            // the base is 0.
            InitRenderOffsetForType(ToothPartType.AbutmentScrewChannelManual, Config.ApplicationSettings.ToothPartRenderDepthOffsetAbutmentScrewChannelManual, ToothPartType.AbutmentScrewChannel); // can be on both sides
            // This builds a chain: CrownPreparation, then ScrewChannelManualPreparation, then
            // ScrewChannelManualBottom. Each link adds its own configured difference to the total
            // of the link before it.
            InitRenderOffsetForType(ToothPartType.AbutmentScrewChannelManualPreparation, Config.ApplicationSettings.ToothPartRenderDepthOffsetAbutmentScrewChannelManualPreparation, ToothPartType.CrownPreparation);
            InitRenderOffsetForType(ToothPartType.AbutmentScrewChannelManualBottom, Config.ApplicationSettings.ToothPartRenderDepthOffsetAbutmentScrewChannelManualBottom, ToothPartType.AbutmentScrewChannelManualPreparation);
            InitRenderOffsetForType(ToothPartType.EndoCrownPostCavity, Config.ApplicationSettings.ToothPartRenderDepthOffsetEndoCrownPostCavityDiffToEndoPrep, ToothPartType.EndoCrownPreparation); // a little bit higher combined with EndoCrownPreparation
            // In the collection form, the offset stacks on whichever listed type has the largest
            // stored magnitude. Types without an entry are ignored.
            InitRenderOffsetForType(ToothPartType.PreManufacturedTooth, Config.ApplicationSettings.ToothPartRenderDepthOffsetHighOffsetParts,
                    new ToothPartTypeCollection(ToothPartType.AnatomicPontic, ToothPartType.AnatomicCrown,
                        ToothPartType.AnatomicInlay, ToothPartType.LibraryModel));
            InitRenderOffsetForType(ToothPartType.PreReducedTooth, Config.ApplicationSettings.ToothPartRenderDepthOffsetPreReducedTooth,
                    new ToothPartTypeCollection(ToothPartType.AnatomicPontic, ToothPartType.AnatomicCrown,
                        ToothPartType.AnatomicInlay, ToothPartType.LibraryModel));
            InitRenderOffsetForType(ToothPartType.AbutmentImplantTransitionCollider, Config.ApplicationSettings.ToothPartRenderDepthOffsetAbutmentImplantTransitionCollider,
                    new ToothPartTypeCollection(ToothPartType.AbutmentBottom, ToothPartType.AbutmentSupport, ToothPartType.EmergenceProfile));

            InitRenderOffsetForType(ToothPartType.AbutmentPremillCollider, Config.ApplicationSettings.ToothPartRenderDepthOffsetAbutmentPremillCollider,
                    new ToothPartTypeCollection(ToothPartType.AbutmentBottom, ToothPartType.AbutmentSupport, ToothPartType.EmergenceProfile));

            // Each bottom type sits its configured spacing above the preparation or cavity it
            // rests on. So the preparation must already have its entry.
            InitRenderOffsetForType(ToothPartType.CrownBottom, Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikeParts, ToothPartType.CrownPreparation);
            InitRenderOffsetForType(ToothPartType.InlayBottom, Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikeParts, ToothPartType.InlayCavity);
            InitRenderOffsetForType(ToothPartType.Marker_UnsegmentedJawBlockOut, Config.ApplicationSettings.ToothPartRenderDepthOffsetWaxupBottomBlockoutMesh, ToothPartType.UnsegmentedJaw);
            InitRenderOffsetForType(ToothPartType.WaxupPreparation, Config.ApplicationSettings.ToothPartRenderDepthOffsetWaxupPreparation, ToothPartType.UnsegmentedJaw);
            InitRenderOffsetForType(ToothPartType.WaxupBottom, Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikeParts, ToothPartType.WaxupPreparation);
            InitRenderOffsetForType(ToothPartType.PostBottom, Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikeParts, ToothPartType.EndoCrownPostCavity);
            InitRenderOffsetForType(ToothPartType.OffsetSubstructure, Config.ApplicationSettings.ToothPartRenderDepthOffsetOffsetSubstructure);
            // This reads OffsetSubstructure, which is stored on the line just above it, and Coping
            // and InlaySupport if they have entries.
            InitRenderOffsetForType(ToothPartType.MergedOffsetSubstructure, Config.ApplicationSettings.ToothPartRenderDepthOffsetOffsetSubstructure, new ToothPartTypeCollection(ToothPartType.OffsetSubstructure, ToothPartType.Coping, ToothPartType.InlaySupport));

            InitRenderOffsetForType(ToothPartType.MergedBridge, Config.ApplicationSettings.ToothPartRenderDepthOffsetOffsetSubstructure, ToothPartTypeCollection.MergePartsProcessorInput);
            InitRenderOffsetForType(ToothPartType.MergedBridge, Config.ApplicationSettings.ToothPartRenderDepthOffsetMergedBridges, ToothPartTypeCollection.MergePartsProcessorInput);
            InitRenderOffsetForType(ToothPartType.MergedBridgeSLM, Config.ApplicationSettings.ToothPartRenderDepthOffsetMergedBridges, ToothPartTypeCollection.MergePartsProcessorInput);
            // The prosthetic base and monoblock lines chain as well. ProstheticBaseWithTeeth reads
            // ProstheticMonoblock, which is stored just before it.
            InitRenderOffsetForType(ToothPartType.ProstheticToothLibraryModel, Config.ApplicationSettings.ToothPartRenderDepthOffset_ProstheticToothLibraryModel, new ToothPartTypeCollection(ToothPartType.ProstheticTooth));
            InitRenderOffsetForType(ToothPartType.ProstheticMonoblock, Config.ApplicationSettings.ToothPartRenderDepthOffset_ProstheticMonoblock, new ToothPartTypeCollection(ToothPartType.ProstheticTooth, ToothPartType.AdaptedProstheticBase));
            InitRenderOffsetForType(ToothPartType.ProstheticBaseWithTeeth, Config.ApplicationSettings.ToothPartRenderDepthOffset_ProstheticMonoblock, new ToothPartTypeCollection(ToothPartType.ProstheticTooth, ToothPartType.AdaptedProstheticBase, ToothPartType.ProstheticMonoblock));
            InitRenderOffsetForType(ToothPartType.Marker_ProstheticToothWithRotationLockPin, Config.ApplicationSettings.ToothPartRenderDepthOffset_ProstheticToothLibraryModel, new ToothPartTypeCollection(ToothPartType.ProstheticTooth));
            InitRenderOffsetForType(ToothPartType.Connector, Config.ApplicationSettings.ToothPartRenderDepthOffsetHighOffsetParts, new ToothPartTypeCollection(ToothPartType.MergedBridge, ToothPartType.MergedBridgeSLM));
            InitRenderOffsetForType(ToothPartType.SituScan, Config.ApplicationSettings.ToothPartRenderDepthOffsetSituScan, ToothPartType.UnsegmentedJaw);
            // This table value for FaceScan is used only through GetDefaultRenderOffsetByType.
            // SetRenderOffsetByType replaces it with one of two configured values.
            InitRenderOffsetForType(ToothPartType.FaceScan, Config.ApplicationSettings.ToothPartRenderDepthOffset_FaceScan);
            InitRenderOffsetForType(ToothPartType.ModelPlatelessDie, Config.ApplicationSettings.ToothPartRenderDepthOffsetModelPlatelessDie);
            InitRenderOffsetForType(ToothPartType.ProstheticGothicArchTracerRegistrationPlate, Config.ApplicationSettings.ToothPartRenderDepthOffsetGothicArchTracerRegistrationPlate);
            InitRenderOffsetForType(ToothPartType.ThimbleCrownBottom, Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikeParts, ToothPartType.ThimbleCrownPreparation);
            #endregion
        }

        /// <summary>
        /// Stores an absolute offset for a type. If a base type is given, the offset is added to
        /// that type's current entry; if not, it is added to 0. For example, a base entry of 0.3
        /// and an offset of 0.05 store 0.35. A later call for the same type overwrites the earlier
        /// entry.
        /// </summary>
        private static void InitRenderOffsetForType(ToothPartType partTypeToInitialize, double offset, ToothPartType? offsetToThisPartType = null)
        {
            if (double.IsNaN(offset))
            {
                // It makes no sense to set a difference. The type will fall back to the default of its base type.
                return;
            }

            // TryGetValue writes 0 to baseOffset on a miss, so a base type without an entry acts
            // as a base of 0.
            double baseOffset = 0;
            if (offsetToThisPartType != null)
            {
                m_RenderOffsets.TryGetValue(offsetToThisPartType.Value, out baseOffset);
            }

            m_RenderOffsets[partTypeToInitialize] = baseOffset + offset;
        }

        /// <summary>
        /// The base here is the largest-magnitude offset among the listed types that have entries.
        /// For example, bases of 0.2 and 0.5 with an offset of 0.1 store 0.6. Bases of -0.3 and
        /// -0.1 with an offset of 0.1 store -0.2.
        /// </summary>
        private static void InitRenderOffsetForType(ToothPartType partTypeToInitialize, double offset, ToothPartTypeCollection offsetToTheseTypes)
        {
            if (double.IsNaN(offset))
            {
                // It makes no sense to set a difference. The type will fall back to the default of its base type.
                return;
            }

            // The sentinels let the first entry found set both the minimum and the maximum. Listed
            // types without an entry change neither.
            double minBaseOffset = double.MaxValue;
            double maxBaseOffset = double.MinValue;
            foreach (var partTypeToOffsetTo in offsetToTheseTypes)
            {
                double baseOffset = 0;
                if (m_RenderOffsets.TryGetValue(partTypeToOffsetTo, out baseOffset))
                {
                    minBaseOffset = Math.Min(minBaseOffset, baseOffset);
                    maxBaseOffset = Math.Max(maxBaseOffset, baseOffset);
                }
            }

            // If no listed type had an entry, the minimum is still at its sentinel, so the base
            // falls back to 0.
            if (minBaseOffset == double.MaxValue)
            {
                minBaseOffset = 0;
                maxBaseOffset = 0;
            }

            // Fails when the bases found have mixed signs, such as -0.2 and 0.3. In that case
            // neither extreme is a sensible base for stacking.
            Trace.Assert(minBaseOffset >= 0 || maxBaseOffset <= 0, "RenderDepthOffset configuration error! PartTypes " + offsetToTheseTypes.ToString() + " should have depth offsets with same sign.");

            // If the two magnitudes are equal, the maximum is used.
            m_RenderOffsets[partTypeToInitialize] = offset + ((Math.Abs(minBaseOffset) > Math.Abs(maxBaseOffset)) ? minBaseOffset : maxBaseOffset);
        }

        /// <summary>
        /// Returns null when the type has no entry. That happens for types never initialized and
        /// for types whose configured offset was NaN. A stored NaN would read as 0.
        /// </summary>
        public static double? GetDefaultRenderOffsetByType(ToothPartType partType)
        {
            double value = 0;
            if (m_RenderOffsets.TryGetValue(partType, out value))
                return double.IsNaN(value) ? 0 : value;
            return null;
        }

        /// <summary>
        /// Looks up the table for this part's current PartType.
        /// </summary>
        public double? GetDefaultRenderOffsetByType()
        {
            return GetDefaultRenderOffsetByType(this.PartType);
        }

        /// <summary>
        /// Recomputes this part's depth offset and priority from its type. The PartType setter
        /// calls it after each type change. It can also be called again after the mesh data or
        /// settings it reads have changed.
        /// </summary>
        public void SetRenderOffsetByType()
        {
            // Without a table entry, the part keeps the offset it already has in world units.
            double offset = GetDefaultRenderOffsetByType() ?? this.RenderDepthOffsetInWorldUnits;
            // The bottom rule applies only when its configured spacing is non-zero. If the spacing
            // is zero, bottom types fall through to the other checks and so keep the table value.
            if (ToothPartTypeCollection.Bottoms.Contains(this.PartType) && Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikePartsIfNegativeAdditionalSpacing != 0)
            {
                // The mesh data names a preparation type by its enum number. A missing value, or
                // one of 0 or less, skips the override.
                int? insideType = this.GetMeshData_Int("AdditionalSpacingIsEverywhereBelowZeroForPreparationType");
                if (insideType.GetValueOrDefault(0) > 0 && Enum.IsDefined(typeof(ToothPartType), insideType.Value))
                {
                    var insideTypeT = (ToothPartType)insideType.Value;
                    // The bottom is placed relative to that preparation's own default offset plus
                    // the configured spacing. The bottom's own table entry is then ignored. A
                    // preparation without an entry counts as 0.
                    if (ToothPartTypeCollection.Preparations.Contains(insideTypeT))
                        offset = (GetDefaultRenderOffsetByType(insideTypeT) ?? 0) + Config.ApplicationSettings.ToothPartRenderDepthOffsetBottomsOnTopOfPreparationLikePartsIfNegativeAdditionalSpacing;
                }
            }
            else if (this.PartType == ToothPartType.FaceScan)
            {
                // Picks one of two configured FaceScan offsets, depending on whether face scans
                // should render in front of all other scans.
                offset = Config.ApplicationSettings.FaceScanRenderInfrontAllOtherScans
                    ? Config.ApplicationSettings.ToothPartRenderDepthOffset_FaceScanRenderInfrontAllOtherScans
                    : Config.ApplicationSettings.ToothPartRenderDepthOffset_FaceScan;
            }
            else if (PartType == ToothPartType.ProstheticGothicArchTracerBiteRimSupport && IsUpper is bool isUpper)
            {
                // Used only when IsUpper has a value. Otherwise the part keeps the offset chosen
                // above.
                offset = isUpper
                    ? Config.ApplicationSettings.ToothPartRenderDepthOffsetGothicArchTracerBiteRimSupportUpper
                    : Config.ApplicationSettings.ToothPartRenderDepthOffsetGothicArchTracerBiteRimSupportLower;
            }
            else if (PartType == ToothPartType.Gingiva || PartType == ToothPartType.DualScanExtractedProsthesisBottom)
            {
                // Applies only in implant planning mode, and only when the part's mesh data has a
                // prosthesis checksum. Without that, gingiva keeps its normal offset.
                if (Config.ApplicationSettings.ImplantPlanningMode && GetMeshData_String("CurrentChecksumOfProsthesisMesh") != null)
                    offset = ImplantPlanning.ApplicationSettingsProviderImplantPlanning.Instance
                        .ToothPartRenderDepthOffsetProsthesisBottom;
            }

            // The relative offset is reset, so only the world-unit value computed above takes
            // effect.
            this.RenderDepthOffset = 0;
            this.RenderDepthOffsetInWorldUnits = offset;
            // The priority is read through the field m_PartType, which the PartType setter has
            // already updated.
            if (m_RenderPriorities.ContainsKey(m_PartType)) { this.RenderPriority = m_RenderPriorities[m_PartType]; }
        }

        #region Properties

        /// <summary>
        /// Setting a new type updates the color, opacity and render offset, then tells every linked
        /// tooth that the part type changed.
        /// </summary>
        public ToothPartType PartType
        {
            get { return m_PartType; }
            set
            {
                // This early return also means setting the same type again does not recompute the
                // color or offset.
                if (m_PartType == value) return; // break infinite loops
                // The field is assigned first, because the two update calls below read PartType
                // and m_PartType.
                m_PartType = value;
                SetColorAndOpacityByType();
                SetRenderOffsetByType();

                foreach (var tooth in this.Teeth)
                {
                    tooth.RaiseOnChanged(this, null, ToothChangedReason.PartTypeChanged);
                }
            }
        }

        /// <summary>
        /// Looks up the translation whose key is the enum name of PartType.
        /// </summary>
        public string PartTypeForDisplay
        {
            get
            {
                return ConfigBase.Translation[PartType.ToString()];
            }
        }

        /// <summary>
        /// Gives an alternative type name for merged bridge or waxup parts linked to a tooth
        /// rebuilt as a ProstheticTooth or holding an AdaptedProstheticBase part. For example,
        /// MergedBridgeSLM becomes MergedBridgeOnFullDenture. In all other cases it returns null.
        /// </summary>
        private string PartTypeStringOnFullDenture
        {
            get
            {
                if (ToothPartTypeCollection.MergedBridgesOrWaxups.Contains(this.PartType))
                {
                    // Need to be backward compatible. All this was named FullDenture before.
                    if (Teeth.Any(t => t.ReconstructionType == ReconstructionType.ProstheticTooth || t[ToothPartType.AdaptedProstheticBase] != null))
                    {
                        var typeOnFullDenture = this.PartType.ToString();
                        // Only a trailing SLM is removed, so both the plain type and its SLM
                        // version give the same name.
                        if (typeOnFullDenture.EndsWith("SLM"))
                            typeOnFullDenture = typeOnFullDenture.Substring(0, typeOnFullDenture.Length - 3);

                        return typeOnFullDenture + "OnFullDenture";
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The count key is the type's full name, as returned by Type.ToString. A null type counts
        /// as 0.
        /// </summary>
        public int GetProcessorsUsedCount(Type processorType)
        {
            if (processorType == null) return 0;
            // processorType.ToString() looks like this for example:
            // PritaTracessors.Processors.InstrumentGoniometer.InstrumentGoniometerForStatic3DFigureCentricRelation

            return GetProcessorsUsedCount(processorType.ToString());
        }

        /// <summary>
        /// Returns 0 for a null name and for a name that was never recorded.
        /// </summary>
        public int GetProcessorsUsedCount(string processorType)
        {
            int value = 0;
            if (processorType != null)
            {
                // Maps every "PritaTracessors.Models." in the name to "PritaTracessors.", so
                // both spellings share one entry.
                processorType = processorType.Replace("PritaTracessors.Models.", "PritaTracessors."); // renamings
                // The count table is shared with the setters, which may run on other threads, so
                // every read and write takes this lock.
                lock (m_ProcessorsUsedTypeStrings)
                {
                    m_ProcessorsUsedTypeStrings.TryGetValue(processorType, out value);
                }
            }
            return value;
        }

        /// <summary>
        /// A null type is ignored, and nothing is stored or raised.
        /// </summary>
        public void SetProcessorsUsedCount(Type processorType, int value)
        {
            if (processorType != null)
            {
                SetProcessorsUsedCount(processorType.ToString(), value);
            }
        }
        /// <summary>
        /// Sets an exact count, and tells the teeth only when the stored value actually changes. A
        /// new key counts as a change even when the value is 0.
        /// </summary>
        public void SetProcessorsUsedCount(string processorType, int value)
        {
            if (processorType != null)
            {
                processorType = processorType.Replace("PritaTracessors.Models.", "PritaTracessors."); // renamings
                // The change events are raised after the lock is released, so event handlers run
                // without holding the table lock.
                bool changed = false;
                lock (m_ProcessorsUsedTypeStrings)
                {
                    int currentValue = 0;
                    if (!m_ProcessorsUsedTypeStrings.TryGetValue(processorType, out currentValue) || currentValue != value)
                    {
                        m_ProcessorsUsedTypeStrings[processorType] = value;
                        changed = true;
                    }
                }
                if (changed)
                {
                    foreach (var tooth in this.Teeth)
                    {
                        tooth.RaiseOnChanged(this, null, ToothChangedReason.ProcessorUsedChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Increments this type's usage count. The first time a type from a given assembly comes
        /// through, it also queues a background check of several assemblies.
        /// </summary>
        public void SetProcessorsUsed(Type processorType)
        {
            if (processorType == null)
                return;

            // _procasms records each assembly already seen. Add returns true only the first time,
            // so the work item is queued once per assembly.
            Assembly asm = processorType.Assembly;
            lock (_procasms)
            {
                if (_procasms.Add(asm))
                {
                    try
                    {
                        // The work item calls the ToothTester methods on this assembly, the Viewer
                        // assembly, the main application assembly and the processor's assembly, in
                        // that order. It stops at the first call that does not return true.
                        // Nothing it returns is stored.
                        ThreadPool.QueueUserWorkItem(xx =>
                        {
                            bool cont;
                            cont = ToothTester1.Test(Assembly.GetExecutingAssembly().Location, true);
                            if (!cont)
                                return;

                            cont = ToothTester1.Test(typeof(Viewer).Assembly.Location, false);
                            if (!cont)
                                return;
                            bool? weCanContinue = ToothTester2.Test(typeof(Viewer).Assembly.Location);
                            if (!weCanContinue.GetValueOrDefault(false))
                                return;

                            // When a WPF Application is running, its type's assembly is used.
                            // Without one, the process entry assembly is used.
                            Assembly mainasm =
                                System.Windows.Application.Current != null
                                ? System.Windows.Application.Current.GetType().Assembly
                                : Assembly.GetEntryAssembly();
                            weCanContinue = ToothTester2.Test(mainasm.Location);
                            if (!weCanContinue.GetValueOrDefault(false))
                                return;
                            weCanContinue = ToothTester2.Test(asm.Location);
                            if (!weCanContinue.GetValueOrDefault(false))
                                return;
                        });
                    }
                    catch
                    {
                    }
                }
            }

            // The count is stored under the type's full name, the same key the Type overloads of
            // the getters use.
            SetProcessorsUsed(processorType.ToString());
        }
        /// <summary>
        /// Adds 1 to the stored count, starting from 0 for a new name. Unlike
        /// SetProcessorsUsedCount, it always tells the teeth.
        /// </summary>
        public void SetProcessorsUsed(string processorType)
        {
            if (processorType != null)
            {
                processorType = processorType.Replace("PritaTracessors.Models.", "PritaTracessors."); // renamings
                lock (m_ProcessorsUsedTypeStrings)
                {
                    int value = 0;
                    m_ProcessorsUsedTypeStrings.TryGetValue(processorType, out value);
                    m_ProcessorsUsedTypeStrings[processorType] = value + 1;
                }
                // The teeth are notified after the lock is released.
                foreach (var tooth in this.Teeth)
                {
                    tooth.RaiseOnChanged(this, null, ToothChangedReason.ProcessorUsedChanged);
                }
            }
        }

        /// <summary>
        /// True when the recorded count for the type's full name is above 0.
        /// </summary>
        public bool GetProcessorsUsed(Type processorType)
        {
            return GetProcessorsUsedCount(processorType) > 0;
        }

        /// <summary>
        /// The answer depends only on whether the key exists, not on its count, so a key stored
        /// with a count of 0 still gives true. The string is compared exactly with each stored key,
        /// and no renaming is applied.
        /// </summary>
        public bool GetProcessorsUsed(string processorTypeString)
        {
            if (processorTypeString == null || processorTypeString == "")
                return false;
            lock (m_ProcessorsUsedTypeStrings)
            {
                foreach (string usedProcessor in m_ProcessorsUsedTypeStrings.Keys)
                {
                    if (usedProcessor == processorTypeString)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Returns a new dictionary each time, so callers who change it do not change this part's
        /// counts.
        /// </summary>
        public Dictionary<string, int> ProcessorsUsed
        {
            get { return new Dictionary<string, int>(m_ProcessorsUsedTypeStrings); }
        }

        #endregion
    }
}
