using System;

namespace EvreNor
{
    /// <summary>
    /// After Undefined the values are implicit, and cb files store them, so insert or remove
    /// nothing; only append.
    /// </summary>
    [Serializable]
    public enum ToothPartType
    {
        Invalid = -1,

        Undefined = 0,

        /// <summary>
        /// CrownPreparation is 1, and each later member is one more than the one before it.
        /// </summary>
        CrownPreparation, //Antagonist .. pos
        CrownBottom, // A ... .. neg

        BelowPreparation,

        InlayCavity, //0,5mm gingival, cavity wall without bottom
        InlayBottom, //bottom of inlay cavity
        Gingiva, //gingiva, simulated 

        HealthyTooth, //same as antagonist

        /// <summary>
        /// Antagonist used on versions &lt;= 2.7
        /// </summary>
        Antagonist,

        /// <summary>
        /// scan data of entire jaw
        /// if segmented: segmented subparts of teeth are saved as HealthyTooth and the interior (unsegmented) parts are saved as UnsegmentedTooth
        /// </summary>
        UnsegmentedJaw, //see description above

        /// <summary>
        /// a scanned model from a library e.g. implants 
        /// </summary>
        UnsegmentedTooth, //see description above

        /// <summary>	
        /// MODEL database entries Direct3D meshs
        /// </summary>
        LibraryModel,

        AnatomicCrown,
        Connector,
        AnatomicPontic,
        ReducedPontic,

        Coping,
        /// <summary>
        /// The name is general, but the trailing comment ties it to Prettau bridges.
        /// </summary>
        GenericBridgeElement,//used for Prettau bridges
        MinThicknessMarker,
        Marker_AxisM,
        Marker_AxisB,
        Marker_AxisO,
        MergedTooth,
        MergedBridge,

        AnatomicInlay,
        InlaySupport,

        PrimaryTelescope,

        WaxupScan,
        AnatomicWaxup,
        ReducedWaxup,

        Implant,
        EmergenceProfile,
        AbutmentScrewChannel,
        AbutmentScrew,
        AbutmentBottom,
        AbutmentTop,
        Abutment,
        AbutmentSupport,
        AbutmentMinThickness,
        AbutmentInterface,

        GenericConstructionObject,
        /// <summary>
        /// GenericConstructionObject goes to the NC-Crib and GenericVisualization does not, so keep
        /// the two apart when sending parts to production.
        /// </summary>
        GenericVisualization,  // GenericConstructionObject goes to the NC-Crib.
        // GenericVisualization should not.

        OverPressed,

        Bar,
        /// <summary>
        /// can not be generated right now, a scan with a undefined Gathering 
        /// Process was created at import 
        /// (like external scans because we do not have the gathering 
        ///  process information) 
        /// </summary>
        SituScan,

        ScanAbutmentScan,
        ScanAbutmentGeometry,

        GingivaModelling,
        GingivaModellingBottom,

        /// <summary>
        /// upper/lower face scan without teeth
        /// </summary>
        FaceScan,

        Marker_PreparationDetection,

        MergedBridgeSLM,

        MergedWaxup,
        MergedWaxupSLM,

        MergedBar,
        MergedBarSLM,

        Attachment,

        EmergenceProfileEditInterface,

        PreManufacturedTooth,
        PreManufacturedBridge,
        /// <summary>
        /// The Temp members hold numbers in place; removing them would shift every later value.
        /// </summary>
        PreManufacturedTemp1,
        PreManufacturedTemp2,
        PreManufacturedTemp3,
        PreReducedTooth,

        ConnectorEditInterface,

        Marker_ToothNumber,

        Marker_AxisInsertion,

        ImplantReferenceObjectForRegistration,

        AbutmentEditInterface,

        TelescopeEditInterface,

        InsertionDirectionEditInterface,

        ScrewHoleEditInterface,

        BarPillarEditInterface,

        CrownBorderSafetyEditInterface,

        BarEditInterface,

        MeasuringPoints_Implants,

        BarAttachment,
        BarBolt,
        BarRider,
        BarRetention,

        Dicom_GenericHeadScan,

        DICOM_Face,
        /// <summary>
        /// unused since version 5.1 (always used the CF GingivaModelling CAD part procedures instead)
        /// </summary>
        ImportedMargin,
        /// <summary>
        /// Axis markers are spread through the list instead of grouped, because each was appended
        /// when it was added.
        /// </summary>
        Marker_AxisImplant,
        Marker_AxisInsertionPrimary,

        BiteRegister,
        BiteRegisterCAD,
        DICOM_Gingiva,
        DICOM_Teeth,
        DICOM_Bone,

        Marker_PreparationMargin,

        BiteRegisterCAD_DecorationUpper,
        BiteRegisterCAD_DecorationLower,

        Marker_AxisOverpress,
        Marker_AxisTelescope,

        BiteSplint,
        BiteSplintBottom,
        BiteSplintTop,
        Marker_BiteSplintBottomUndercutVisualizationHelper,

        BiteRegisterCAD_Decoration,

        AestheticPlate,
        ProstheticBase,

        MandibularNerveLeft,
        MandibularNerveRight,

        Marker_BiteSplintMinThickness,

        /// <summary>
        /// = HybridCrownPreparation
        /// </summary>
        HybridCrownBottom,
        Marker_AxisHybridCrownBottom,
        HybridCrownEditInterface,

        ExtraMultiDieScan,

        /// <summary>
        /// Includes the same special segmentation (mesh + neg mesh volume) as ScanAbutmentScan, however,
        /// due to the special design target (Preservation of scan in a default directon) implant insertion axis (AxisImplant marker) 
        /// (=abutment) is not used for segmentation.
        /// </summary>
        ScanAbutmentScanPreciseImplantReference,

        /// <summary>
        /// Note: Was just added for importing an vtu file (unsegmented, one model) and then running a 
        /// SPECIAL segmentation CAD part procedure above it ("unsegmented" + Jaw + "Teeth Segmentation (2)" 
        /// must be chosen in Select Production Order Wize Dropdown!
        /// </summary>
        ExtraJawScan,

        NestingImportObject,

        ProvisionalPontic,
        ProvisionalCrownTop,
        ProvisionalCrownBottom,

        ModelBasePlate,
        ModelBasePlatePins,

        ModelPlatelessBase,
        ModelPlatelessDie,

        /// <summary>
        /// Model Plate Type Healthy - unused (used overriden ModelBasePlate and ModelBasePlatePins instead)
        /// </summary>
        ModelPlateTypeHealthy,
        /// <summary>
        /// Model Plate Type Stump - unused (used overriden ModelBasePlate and ModelBasePlatePins instead)
        /// </summary>
        ModelPlateTypeStump,
        /// <summary>
        /// Model Plate Type Gingiva - unused (used overriden ModelBasePlate and ModelBasePlatePins instead)
        /// </summary>
        ModelPlateTypeGingiva,

        Image2D,

        /// <summary>
        /// Front vertical object or object next to center -> used to calculate OcclusionPlane.
        /// </summary>
        Marker_ArticulatorVerticalPlane,

        /// <summary>
        /// Other object.
        /// </summary>
        Marker_ArticulatorAdditionalPlane,

        /// <summary>
        /// Front plane.
        /// </summary>
        Marker_ArticulatorFrontPlane,

        Marker_AxisScrewChannel,

        /// <summary>
        /// Bite Register Articulator Part
        /// </summary>
        BiteRegister_ArticulatorPart,

        /// <summary>
        /// Bite Register CAD Articulator Part
        /// </summary>
        BiteRegister_ArticulatorPartCAD,

        ModelImplantLabAnalog,
        ModelImplantLabAnalogRetention,

        AdaptedProstheticBase,
        ProstheticTooth,

        WaxupBottom,
        WaxupPreparation,
        /// <summary>
        /// not used anymore, intersection is not removed
        /// </summary>
        TEMPORARY_OLD_NOT_USED_ANY_MORE_Marker_ArticulatorRemovedIntersections,

        /// <summary>
        /// greater equal as
        /// </summary>
        ExtraWaxupScan,

        ImplantDrillingChannel,

        ModelSegmentedTooth,

        DicomRegistrationObject,

        //5.5
        ImplantPlanningGenericCollisionObject,
        ToothModelAxisEditInterface,

        Marker_ProstheticToothWithRotationLockPin,

        BridgeSplitter,

        VirtualTooth,

        /// <summary>
        /// old: ProductionBaseBottom, new: ProstheticBaseBottom (old enum entry is used in cb files (not exported anymore but still imported))
        /// </summary>
        ProstheticBaseBottom,
        /// <summary>
        /// old: Marker_ProductionBaseBottomUndercutVisualizationHelper, new: Marker_ProstheticBaseBottomUndercutVisualizationHelper (old enum entry is used in cb files (not exported anymore but still imported))
        /// </summary>
        Marker_ProstheticBaseBottomUndercutVisualizationHelper,

        /// <summary>
        /// AbutmentPremillCollider below is marked unused but still holds its number.
        /// </summary>
        AbutmentImplantTransitionCollider,
        /// <summary>
        /// (unused) premachining constraint at crown bottom (not used anymore because it was possible to mill diameter too thin
        /// </summary>
        AbutmentPremillCollider,

        EndoCrownPreparation,
        EndoCrownPostCavity,
        PostBottom,
        PostAndCore,
        EndoCrownCoreEditInterface,

        ModelStudyBase,

        OrthoSegmentedTooth,

        VirtualGingivaDesignBottom,
        VirtualGingivaDesignBase,

        BiteRegister_JawMovement,

        PostSpace,

        OrthoBracket,

        ProductionBlank,
        ProductionBlankDecoration,

        VirtualGingivaStump,

        Marker_AxisEstimatedMAndCenterFromScanData,

        ExtraBiteRegister,

        ImplantForImplantPlanning,

        ImplantScrew,

        SleeveSupport,

        StockAbutment,
        StockAbutmentSupport,

        Sleeve,

        ExtraSituScan,

        /// <summary>
        /// This was appended far from the other ModelPlateType members, so it has a much higher
        /// value.
        /// </summary>
        ModelPlateTypeMixed,

        ImplantDummyObject,
        SmileDesignHelper,

        Fixation,
        FixationSupport,
        FixationSleeve,

        ScanAbutmentComplete,

        StockAbutmentCap,

        VirtualGingivaDesignBaseReduced,

        AbutmentScrewChannelManual,
        AbutmentScrewChannelManualPreparation,
        AbutmentScrewChannelManualBottom,

        MergedPontic,

        Marker_AxisScrewChannelRelativeToAbutmentTop,

        Marker_AxisImplantReferencePointForAbutmentLimits,

        ModelPlatelessGingiva,

        Marker_ToothModelInitialOBox3,

        ModelSpatialBounds,

        SurgicalDrill,

        SurgicalGuideBottom,
        SurgicalGuideTop,
        SurgicalGuideSleevePillar,
        MergedSurgicalGuide,

        //5.5
        Marker_AxisImplantOrientation,
        Marker_ProductionBlankAllowedArea,
        Marker_AxisImplantSecondaryOrientation,
        Marker_AxisImplantSecondary,
        Marker_AxisImplantSecondaryReferencePoint,
        Marker_AxisStockAbutment,
        Marker_AxisStockAbutmentOrientation,
        Marker_AxisStockAbutmentReferencePoint,
        Marker_AxisAbutmentInterface,
        Marker_AxisAbutmentInterfaceOrientation,
        Marker_AxisAbutmentInterfaceReferencePoint,
        Marker_AxisImplantReferencePoint,

        SurgicalGuideSleevePillarTopClearance,

        Marker_ApproximalBlockout_Mesial,
        Marker_ApproximalBlockout_Distal,

        ImplantPlanningImplantSafetyDistance,

        ProductionBlankSupport,

        ImplantForImplantPlanningPreview,

        Marker_AdaptApproximalMTBorderProtectionMarker,

        ProstheticMonoblock,

        PreManufacturedDenture,

        SurgicalDrillHandle,

        ImplantPlanningOutputMeshDicom,
        ImplantPlanningOutputMeshScan,

        Marker_SurgicalGuideSleeveEditInterface,

        SurgicalGuideImplantRotationMarker,

        Marker_MesialSegmented,
        Marker_DistalSegmented,

        PartialFramework,

        ExtractedDICOMSinusSegmentationObject,

        ScrewChannelMinThicknessMarker,

        Marker_ArticulatorOcclusionPlane,

        MinThicknessMarkerForAnatomicSplitCrown,

        SavedAdditionalEnlargedPart,

        SurgicalGuideCustomImplantRotationMarker,

        ModelBaseShape,

        ProstheticToothLibraryModel,

        Marker_AngleEditInterface,

        Marker_ShrinkTelescopeResultVisualizationHelper,

        ModelDigitalWaxup,

        Marker_SceneRegistration,

        Marker_CutOutMouthPart,

        AbutmentProductionBlank,
        Marker_AbutmentProductionBlankAllowedArea,
        AbutmentProductionBlankSupport,
        AbutmentProductionBlankDecoration,

        Marker_UnsegmentedJawBlockOut,

        OffsetSubstructure,

        MergedOffsetSubstructure,

        ThimbleCrownPreparation,
        ThimbleCrownBottom,
        ThimbleCrown,
        MergedThimbleCrown,
        MergedThimbleSubstructure,

        MinThicknessMarkerForSubstructure,

        DualScanExtractedProsthesisMesh,
        ExtractedDICOMTeethSegmentationObject,
        DualScanExtractedProsthesisBottom,

        FixationPillar,
        FixationPillarTopClearance,
        FixationSafetyDistance,

        Marker_ThimbleCrownEstimatedSubstructureSurface,

        ScanOfSubstructureDesign,

        Marker_Legend,
        Marker_OcclusalScanOrientation,
        Marker_AxisAverageBridgeInsertion,
        Marker_BottomMillingCompensationOfAreaBetweenBridgeTeethExcludingConnector,
        Marker_BottomMillingCompensationOfAreaBetweenBridgeTeethIncludingConnector,

        MergedFixationGuide,

        Marker_AbutmentMillingDiameterConsiderInCrownBottom,

        ScanOfAbutmentDesign,

        AbutmentTopPreparation,
        Marker_AbutmentTopPreparationEstimatedSubstructureSurface,

        VirtualGingivaDesignBottomUndercutVisualizer,

        Marker_AxisInsertionProstheticBaseBottom,

        SurgicalImplantDriver,
        SurgicalTissuePunch,

        ProstheticProductionBlankAlignmentObject,
        ProstheticProductionBlankVisualization,

        SavedAdditionalFullDentureOversizeSurface,

        DentureSegmentedTooth,
        DentureSegmentationTopPreparation,

        Marker_ProstheticProductionBlankTransitionAndLimit,
        SegmentedTooth,

        DentureSegmentationBottomPreparation,

        CustomLabeled,

        DentureScan,

        ProstheticBaseWithTeeth,

        OrthoPlannedTooth,
        OrthoReducedTooth,

        /// <summary>
        /// Base part for veneer
        /// </summary>
        VirtualPreparationBaseSegmentationForVeneer,
        /// <summary>
        /// Base part for crown
        /// </summary>
        VirtualPreparationBaseSegmentationForCrown,
        
        /// <summary>
        /// New style pulpa protection zone.
        /// </summary>
        VirtualPulpaProtectionZone,
        /// <summary>
        /// Old style orthoplan pulpa protection zone.
        /// </summary>
        OrthoPlannedToothVirtualPulpaProtectionZone,
        VirtualPreparationForVeneer,
        VirtualPreparationForCrown,

        Marker_AxisInsertionVirtualPreparationForVeneer,
        Marker_AxisInsertionVirtualPreparationForCrown,

        OrthoReducedToothCutAwayPart,

        VirtualPreparationBaseSegmentationForOrthoPlanVeneer,
        VirtualPreparationBaseSegmentationForOrthoPlanCrown,
        VirtualPreparationForOrthoPlanVeneer,
        VirtualPreparationForOrthoPlanCrown,

        Marker_AxisInsertionVirtualPreparationForOrthoPlanVeneer,
        Marker_AxisInsertionVirtualPreparationForOrthoPlanCrown,

        VirtualPreparationReducedToothForCrown,
        VirtualPreparationReducedToothForVeneer,
        VirtualPreparationReducedToothForOrthoPlanCrown,
        VirtualPreparationReducedToothForOrthoPlanVeneer,

        VirtualPreparationCutAwayPartForCrown,
        VirtualPreparationCutAwayPartForVeneer,
        VirtualPreparationCutAwayPartForOrthoPlanCrown,
        VirtualPreparationCutAwayPartForOrthoPlanVeneer,

        MinThicknessVirtualPreparationForCrown,
        MinThicknessVirtualPreparationForVeneer,
        MinThicknessVirtualPreparationForOrthoPlanCrown,
        MinThicknessVirtualPreparationForOrthoPlanVeneer,

        AdaptedToothOnVirtualPreparationForCrown,
        AdaptedToothOnVirtualPreparationForVeneer,
        AdaptedToothOnVirtualPreparationForOrthoPlanCrown,
        AdaptedToothOnVirtualPreparationForOrthoPlanVeneer,

        LibraryModelForOrthoPlan,
        PonticModelForOrthoPlan,
        VirtualGingivaDesignBaseForOrthoPlan,

        GingivaSegmented,

        ModelDigitalWaxupWithVirtualPreparedTeeth,
        ModelDigitalWaxupWithVirtualAdaptedTeeth,

        /// <summary>
        /// ToothModelAlternative is used if user selected several tooth models for planning or if he has changed the tooth model.
        /// </summary>
        ToothModelAlternative,

        UnsegmentedToothBeforeRepairMesh,

        ImportedMarginFromAI,

        /// <summary>
        /// The abutment support without scew channel.
        /// </summary>
        AbutmentSupportWithoutScrewChannelHole,
    }
}
