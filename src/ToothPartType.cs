#pragma warning disable 1591

using DentalBaseDotNet;
using EvreNor;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Media3D;

namespace EvreNor
{
/// <summary>
/// Binary serialization stores an enum as its integer value. Reordering, inserting or deleting
/// members therefore changes the name that a stored number reads back as.
/// </summary>
[Serializable]
public enum ToothPartType
{
    /// <summary>
    /// A ToothPartType field that was never set holds 0, which is Undefined; Invalid is the only
    /// negative value.
    /// </summary>
    Invalid = -1,
    Undefined = 0,
    /// <summary>
    /// Implicit counting starts after Undefined, so CrownPreparation is 1, CrownBottom 2 and
    /// Gingiva 6.
    /// </summary>
    CrownPreparation,
    CrownBottom,
    BelowPreparation,
    InlayCavity,
    InlayBottom,
    Gingiva,
    HealthyTooth,
    Antagonist,
    UnsegmentedJaw,
    UnsegmentedTooth,
    LibraryModel,
    AnatomicCrown,
    Connector,
    AnatomicPontic,
    ReducedPontic,
    Coping,
    GenericBridgeElement,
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
    /// <summary>
    /// Implant is 30, being the thirtieth member after Undefined.
    /// </summary>
    Implant,
    EmergenceProfile,
    AbutmentScrewChannel,
    AbutmentScrew,
    AbutmentBottom,
    AbutmentTop,
    Abutment,
    /// <summary>
    /// Abutment is 36 and AbutmentSupport 37.
    /// </summary>
    AbutmentSupport,
    AbutmentMinThickness,
    AbutmentInterface,
    GenericConstructionObject,
    GenericVisualization,
    OverPressed,
    Bar,
    SituScan,
    ScanAbutmentScan,
    ScanAbutmentGeometry,
    GingivaModelling,
    GingivaModellingBottom,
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
    /// PreManufacturedTemp1 to PreManufacturedTemp3 take 60 to 62.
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
    /// <summary>
    /// Dicom_GenericHeadScan is 80.
    /// </summary>
    Dicom_GenericHeadScan,
    DICOM_Face,
    ImportedMargin,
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
    HybridCrownBottom,
    Marker_AxisHybridCrownBottom,
    HybridCrownEditInterface,
    ExtraMultiDieScan,
    ScanAbutmentScanPreciseImplantReference,
    ExtraJawScan,
    NestingImportObject,
    ProvisionalPontic,
    ProvisionalCrownTop,
    ProvisionalCrownBottom,
    ModelBasePlate,
    ModelBasePlatePins,
    ModelPlatelessBase,
    ModelPlatelessDie,
    ModelPlateTypeHealthy,
    ModelPlateTypeStump,
    ModelPlateTypeGingiva,
    Image2D,
    Marker_ArticulatorVerticalPlane,
    Marker_ArticulatorAdditionalPlane,
    Marker_ArticulatorFrontPlane,
    Marker_AxisScrewChannel,
    BiteRegister_ArticulatorPart,
    BiteRegister_ArticulatorPartCAD,
    ModelImplantLabAnalog,
    ModelImplantLabAnalogRetention,
    AdaptedProstheticBase,
    ProstheticTooth,
    WaxupBottom,
    WaxupPreparation,
    /// <summary>
    /// This member holds 135. Deleting it would move every later implicit value down by one, taking
    /// ExtraWaxupScan from 136 to 135.
    /// </summary>
    TEMPORARY_OLD_NOT_USED_ANY_MORE_Marker_ArticulatorRemovedIntersections,
    ExtraWaxupScan,
    ImplantDrillingChannel,
    ModelSegmentedTooth,
    DicomRegistrationObject,
    ImplantPlanningGenericCollisionObject,
    ToothModelAxisEditInterface,
    Marker_ProstheticToothWithRotationLockPin,
    BridgeSplitter,
    VirtualTooth,
    ProstheticBaseBottom,
    Marker_ProstheticBaseBottomUndercutVisualizationHelper,
    AbutmentImplantTransitionCollider,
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
    /// <summary>
    /// ImplantForImplantPlanning is 166.
    /// </summary>
    ImplantForImplantPlanning,
    ImplantScrew,
    SleeveSupport,
    StockAbutment,
    StockAbutmentSupport,
    Sleeve,
    ExtraSituScan,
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
    /// <summary>
    /// This is the last implicit value before the hand-set block, at 187. If one member were
    /// inserted anywhere above, it would become 188 and share that value with
    /// ModelPlatelessGingiva. C# allows duplicate values, and ToString on 188 would then not
    /// reliably return one particular name.
    /// </summary>
    Marker_AxisImplantReferencePointForAbutmentLimits,
    /// <summary>
    /// This is set to 189 even though it comes before ModelPlatelessGingiva at 188; explicit values
    /// do not depend on source order.
    /// </summary>
    Marker_ToothModelInitialOBox3 = 189,
    ModelPlatelessGingiva = 188,
    /// <summary>
    /// ModelSpatialBounds is 190, and implicit counting resumes from it. SurgicalDrill is therefore
    /// 191, and the run continues with no gap.
    /// </summary>
    ModelSpatialBounds = 190,
    SurgicalDrill,
    SurgicalGuideBottom,
    SurgicalGuideTop,
    SurgicalGuideSleevePillar,
    MergedSurgicalGuide,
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
    /// <summary>
    /// ImplantForImplantPlanningPreview is 213.
    /// </summary>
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
    /// <summary>
    /// CustomLabeled is 281.
    /// </summary>
    CustomLabeled,
    DentureScan,
    ProstheticBaseWithTeeth,
    OrthoPlannedTooth,
    OrthoReducedTooth,
    VirtualPreparationBaseSegmentationForVeneer,
    VirtualPreparationBaseSegmentationForCrown,
    VirtualPulpaProtectionZone,
    OrthoPlannedToothVirtualPulpaProtectionZone,
    VirtualPreparationForVeneer,
    VirtualPreparationForCrown,
    Marker_AxisInsertionVirtualPreparationForVeneer,
    Marker_AxisInsertionVirtualPreparationForCrown,
    /// <summary>
    /// This member is 294. Blank lines and line comments take no values, so
    /// VirtualPreparationBaseSegmentationForOrthoPlanVeneer below is 295.
    /// </summary>
    OrthoReducedToothCutAwayPart,

    VirtualPreparationBaseSegmentationForOrthoPlanVeneer,
    VirtualPreparationBaseSegmentationForOrthoPlanCrown,
    VirtualPreparationForOrthoPlanVeneer,
    VirtualPreparationForOrthoPlanCrown,
    Marker_AxisInsertionVirtualPreparationForOrthoPlanVeneer,
    Marker_AxisInsertionVirtualPreparationForOrthoPlanCrown,

    /// <summary>
    /// Each group of four from here runs Crown, Veneer, OrthoPlanCrown, OrthoPlanVeneer: 301 to
    /// 304, then 305 to 308, 309 to 312 and 313 to 316.
    /// </summary>
    VirtualPreparationReducedToothForCrown, //VirtualPreparationToothModel
    VirtualPreparationReducedToothForVeneer,
    VirtualPreparationReducedToothForOrthoPlanCrown,
    VirtualPreparationReducedToothForOrthoPlanVeneer,

    VirtualPreparationCutAwayPartForCrown, //VirtualPreparationReducedToothCutAwayPart
    VirtualPreparationCutAwayPartForVeneer,
    VirtualPreparationCutAwayPartForOrthoPlanCrown,
    VirtualPreparationCutAwayPartForOrthoPlanVeneer,

    MinThicknessVirtualPreparationForCrown, //VirtualPreparationToothModel
    MinThicknessVirtualPreparationForVeneer,
    MinThicknessVirtualPreparationForOrthoPlanCrown,
    MinThicknessVirtualPreparationForOrthoPlanVeneer,

    AdaptedToothOnVirtualPreparationForCrown, //Waxup Part
    AdaptedToothOnVirtualPreparationForVeneer,
    AdaptedToothOnVirtualPreparationForOrthoPlanCrown,
    AdaptedToothOnVirtualPreparationForOrthoPlanVeneer,

    /// <summary>
    /// LibraryModelForOrthoPlan is 317 and PonticModelForOrthoPlan 318.
    /// </summary>
    LibraryModelForOrthoPlan, // Model Part
    PonticModelForOrthoPlan,

    VirtualGingivaDesignBaseForOrthoPlan,

    GingivaSegmented,


    ModelDigitalWaxupWithVirtualPreparedTeeth,
    ModelDigitalWaxupWithVirtualAdaptedTeeth,

    ToothModelAlternative,
    UnsegmentedToothBeforeRepairMesh,

    ImportedMarginFromAI,

    /// <summary>
    /// AbutmentSupportWithoutScrewChannelHole is 326.
    /// </summary>
    AbutmentSupportWithoutScrewChannelHole,

    Artifact,

    ExtractedDICOMJawBoneSegmentationObject,
    ExtractedDICOMJawBoneSegmentationObjectReduced,

    SegmentedPartialTooth,

    /// <summary>
    /// ProstheticPlaneRegister is 331; the mixed tab and space indentation below has no effect on
    /// values.
    /// </summary>
    ProstheticPlaneRegister,
	ProstheticPlaneRegisterLibrary,
	ProstheticPlaneRegisterLibraryDecoration,

	ProstheticBasePlateBottom,
	Marker_ProstheticBasePlateBottomUndercutVisualizationHelper,
	ProstheticBasePlateTop,
	ProstheticOcclusalRim,
    ProstheticBiteTemplateTop,
    ProstheticBiteTemplate,

    /// <summary>
    /// BoneReductionGuideTop is 340, while BoneReductionGuideBottom further down is 350.
    /// </summary>
    BoneReductionGuideTop,
    FixationGuideBottom,
    FixationGuideTop,

    ImplantPlanningGeneralReferenceDirection,
    ImplantPlanningGeneralReferencePlane,

    ImportedMarginInner,

    ProstheticGothicArchTracerBiteRimSupport,
	ProstheticGothicArchTracerRegistrationPlate,
	Marker_OldToothModel,
	ProstheticGothicArchTracerRegistrationMesh,

	BoneReductionGuideBottom,

	Marker_AxisSegmentedM,
	Marker_AxisSegmentedB,
	Marker_AxisSegmentedO,

	ModelDigitalWaxupWithVirtualPreparedTeethForOrthoPlan,
	ModelDigitalWaxupWithVirtualAdaptedTeethForOrthoPlan,

    ModelDigitalWaxupAdaptedToothOnVirtualPreparationForCrown,
    ModelDigitalWaxupAdaptedToothOnVirtualPreparationForVeneer,
    ModelDigitalWaxupAdaptedToothOnVirtualPreparationForOrthoPlanCrown,
    ModelDigitalWaxupAdaptedToothOnVirtualPreparationForOrthoPlanVeneer,

    /// <summary>
    /// MasterGuideTop is 360 and SurgicalGuideTopCap 361.
    /// </summary>
    MasterGuideTop,
	SurgicalGuideTopCap,

    Marker_AxisOrthoPlannedToothM,
	Marker_AxisOrthoPlannedToothB,
	Marker_AxisOrthoPlannedToothO,

    /// <summary>
    /// Marker_OnTheFlyDebugMeshThickness is 365.
    /// </summary>
    Marker_OnTheFlyDebugMeshThickness,

    MinThicknessMarkerOnWaxupBottom,
    Marker_SplitDentureBarCurveLevelSet,

    Marker_EstimatedToothPosition,

    ModelCreatorWaxupDecompositionOpen,
    ModelCreatorWaxupDecompositionClosed,

    WaxupScanForAdaptationOnWaxupBottom,


    Marker_BarSplitDrawSurface,

    Marker_AxisBarTop,

    ArticulatorBiteforkRegisterScan,

    Marker_ArticulatorAdditionalPlaneFor2DImageBasedAlignment,

    /// <summary>
    /// MasterGuideClearance is 376, which puts the next member at 377.
    /// </summary>
    MasterGuideClearance,

    /// <summary>
    /// Virtual preparation outcomes and their insertion markers, then the bounding and base plate
    /// meshes of legacy model builder libraries: 377 to 384.
    /// </summary>
    VirtualCrownPreparationTopOutcomeScanResult,
    VirtualVeneerPreparationTopOutcomeScanResult,
    VirtualCrownPreparationTopOutcome,
    VirtualVeneerPreparationTopOutcome,
    Marker_InsertionVirtualCrownPreparationMarker,
    Marker_InsertionVirtualVeneerPreparationMarker,
    BoundingRegion,
    /// <summary>
    /// ModelBasePlateDesign, at 384, is the highest value. A member added after it gets 385 and
    /// leaves every existing value unchanged.
    /// </summary>
    ModelBasePlateDesign,
}
}

#pragma warning restore 1591
