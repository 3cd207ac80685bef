/*
 * Keeps ordered lists of tooth part types and the program's named groups of them. Groups are built
 * from explicit lists through C, which drops repeats, or from enum names through Named over
 * AllDefined, which reflection fills from the enum's public static fields. Join and Minus then
 * combine them into larger groups. Cached stores each group's array under the name of the property
 * that asks for it, on first read, and wraps a new collection around that array on every read.
 * Many groups are built from other groups, so the first read of one can build and cache several
 * others first. AllOrderIndexDictonary maps each defined type to its position in declaration
 * order.
 */
using System.Reflection;
using T = EvreNor.ToothPartType;

namespace EvreNor;

/// <summary>
/// A list of tooth part types, plus the named groups of part types the program works with.
/// </summary>
[Serializable]
public partial class ToothPartTypeCollection : List<ToothPartType>
{
    /// <summary>
    /// Starts empty; types come in through List's Add or AddRange.
    /// </summary>
    public ToothPartTypeCollection() { }

    /// <summary>
    /// A null array gives an empty collection, where the base List constructor would throw on null.
    /// Order and repeats are kept as passed, unlike C.
    /// </summary>
    public ToothPartTypeCollection(params ToothPartType[] types) : base(types ?? Array.Empty<ToothPartType>()) { }

    /// <summary>
    /// As with the array form, null gives an empty collection, and the sequence's order and repeats
    /// are kept.
    /// </summary>
    public ToothPartTypeCollection(IEnumerable<ToothPartType> types) : base(types ?? Enumerable.Empty<ToothPartType>()) { }

    /// <summary>
    /// A single type where a collection is asked for.
    /// </summary>
    public static implicit operator ToothPartTypeCollection(ToothPartType type) => new ToothPartTypeCollection(type);

    /// <summary>
    /// New collection: these types followed by the other's types not yet in it.
    /// </summary>
    public ToothPartTypeCollection Join(IEnumerable<ToothPartType> other)
    {
        // Works on a copy, so this collection is left unchanged. Contains scans the list, which
        // keeps first positions: {A, B}.Join({B, C, A}) gives {A, B, C}. Repeats already in this
        // collection stay.
        var result = new ToothPartTypeCollection(this);
        // A null other yields a plain copy of this collection.
        if (other != null)
            foreach (var t in other)
                if (!result.Contains(t))
                    result.Add(t);
        return result;
    }

    /// <summary>
    /// The cast sends the call to the IEnumerable overload. Without it, the array would match this
    /// params overload exactly, and the method would call itself with no end.
    /// </summary>
    public ToothPartTypeCollection Join(params ToothPartType[] other) => Join((IEnumerable<ToothPartType>)other);

    /// <summary>
    /// New collection: these types without the other's.
    /// </summary>
    public ToothPartTypeCollection Minus(IEnumerable<ToothPartType> other)
    {
        // A null other removes nothing and returns a copy.
        if (other == null)
            return new ToothPartTypeCollection(this);
        // Lookups go through the set, while this collection's order and any repeats among the kept
        // types stay: {A, B, A, C}.Minus({A}) gives {B, C}.
        var remove = new HashSet<ToothPartType>(other);
        return new ToothPartTypeCollection(this.Where(t => !remove.Contains(t)));
    }

    /// <summary>
    /// Enum names joined by ", " in list order; an empty collection gives an empty string.
    /// </summary>
    public override string ToString() => string.Join(", ", this);

    /// <summary>
    /// Distinct keeps the first occurrence of each type in argument order, so C(A, B, A) gives {A,
    /// B}.
    /// </summary>
    private static ToothPartTypeCollection C(params ToothPartType[] types) => new ToothPartTypeCollection(types.Distinct());

    /// <summary>
    /// The predicate sees each value's ToString name. Because AllDefined holds each value once, a
    /// value with several names is tested only by the name ToString returns for it. Matches keep
    /// declaration order.
    /// </summary>
    private static ToothPartTypeCollection Named(Func<string, bool> predicate) =>
        new ToothPartTypeCollection(AllDefined.Where(t => predicate(t.ToString())));

    /// <summary>
    /// Every named value once, in declaration order (aliases folded), without Invalid and Undefined.
    /// </summary>
    private static readonly ToothPartType[] AllDefined = typeof(ToothPartType)
        .GetFields(BindingFlags.Public | BindingFlags.Static)
        .Select(f => (ToothPartType)f.GetValue(null))
        .Where(t => t != T.Invalid && t != T.Undefined)
        .Distinct()
        .ToArray();

    /// <summary>
    /// Keyed by the property name that CallerMemberName supplies to Cached, so each group must call
    /// Cached directly from its own getter for its key to be its own. The concurrent dictionary
    /// lets first reads from several threads meet. GetOrAdd may run a build more than once in a
    /// race, but only one array is stored and returned from then on.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, ToothPartType[]> _groups = new System.Collections.Concurrent.ConcurrentDictionary<string, ToothPartType[]>();

    /// <summary>
    /// Each group is worked out once; every read returns a fresh copy, so callers may change what they get.
    /// </summary>
    private static ToothPartTypeCollection Cached(Func<ToothPartTypeCollection> build, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        => new ToothPartTypeCollection(_groups.GetOrAdd(name, _ => build().ToArray()));

    /// <summary>
    /// A new collection over AllDefined on each read, in declaration order, without Invalid and
    /// Undefined.
    /// </summary>
    public static ToothPartTypeCollection All => new ToothPartTypeCollection(AllDefined);

    /// <summary>
    /// Same number as All.Count, read without building a collection.
    /// </summary>
    public static int AllCount => AllDefined.Length;

    /// <summary>
    /// Built on the first read of AllOrderIndexDictonary and then kept. Unlike the Cached groups,
    /// every caller gets this same dictionary instance, so a change made through it is seen by all
    /// later readers.
    /// </summary>
    private static Dictionary<ToothPartType, int> _allOrderIndex;

    /// <summary>
    /// Maps each type to its index in AllDefined: the first declared value other than Invalid and
    /// Undefined gets 0, the next 1, and so on. ToDictionary meets no duplicate keys because
    /// AllDefined has passed through Distinct. Two threads reading first may each build an equal
    /// dictionary; either one is kept.
    /// </summary>
    public static Dictionary<ToothPartType, int> AllOrderIndexDictonary =>
        _allOrderIndex ??= AllDefined.Select((t, i) => (t, i)).ToDictionary(x => x.t, x => x.i);

    /// <summary>
    /// Swaps a merged type with its SLM-optimized counterpart in either direction, so applying it
    /// twice gives back the input. For MergedBridge, MergedWaxup and MergedBar, the same three
    /// types as MergedPartsNotYetSLMOptimized, it returns the SLM variant. Any other type gives
    /// null, including merged types without an SLM variant such as MergedTooth.
    /// </summary>
    public static ToothPartType? MergedPartsSLMOptimizedConvertBackAndForth(ToothPartType type)
    {
        switch (type)
        {
            case T.MergedBridge: return T.MergedBridgeSLM;
            case T.MergedBridgeSLM: return T.MergedBridge;
            case T.MergedWaxup: return T.MergedWaxupSLM;
            case T.MergedWaxupSLM: return T.MergedWaxup;
            case T.MergedBar: return T.MergedBarSLM;
            case T.MergedBarSLM: return T.MergedBar;
            default: return null;
        }
    }

    /// <summary>
    /// Every defined value whose name starts with "Marker_", compared case-sensitively, in
    /// declaration order.
    /// </summary>
    public static ToothPartTypeCollection Marker => Cached(() => Named(n => n.StartsWith("Marker_", StringComparison.Ordinal)));

    /// <summary>
    /// Markers that hold user or import data and are kept when a scene is read back; the others are rebuilt.
    /// </summary>
    public static ToothPartTypeCollection DeserializableMarker => Cached(() => C(T.Marker_PreparationMargin, T.Marker_PreparationDetection, T.Marker_ArticulatorVerticalPlane,
        T.Marker_ArticulatorAdditionalPlane, T.Marker_ArticulatorFrontPlane, T.Marker_ArticulatorOcclusionPlane, T.Marker_ArticulatorAdditionalPlaneFor2DImageBasedAlignment,
        T.Marker_SceneRegistration, T.Marker_CutOutMouthPart, T.Marker_ProductionBlankAllowedArea, T.Marker_AbutmentProductionBlankAllowedArea,
        T.Marker_ApproximalBlockout_Mesial, T.Marker_ApproximalBlockout_Distal, T.Marker_UnsegmentedJawBlockOut, T.Marker_OcclusalScanOrientation,
        T.Marker_ToothModelInitialOBox3, T.Marker_ProstheticProductionBlankTransitionAndLimit, T.Marker_OldToothModel, T.Marker_EstimatedToothPosition,
        T.Marker_SplitDentureBarCurveLevelSet, T.Marker_BarSplitDrawSurface, T.Marker_MesialSegmented, T.Marker_DistalSegmented));

    /// <summary>
    /// The name filter already catches both AxisInsertion markers, because their names start with
    /// "Marker_Axis". Join therefore adds only ToothNumber and Legend at the end, and the two
    /// AxisInsertion markers stay at their declaration-order places.
    /// </summary>
    public static ToothPartTypeCollection MarkerPartsAxisVisualization => Cached(() => Named(n => n.StartsWith("Marker_Axis", StringComparison.Ordinal))
        .Join(T.Marker_ToothNumber, T.Marker_Legend, T.Marker_AxisInsertionVirtualPreparationForCrown, T.Marker_AxisInsertionVirtualPreparationForVeneer));

    public static ToothPartTypeCollection ScanDataOfJaw => Cached(() => C(T.UnsegmentedJaw, T.SituScan, T.ExtraJawScan, T.ExtraSituScan, T.ExtraMultiDieScan, T.DentureScan, T.ScanOfSubstructureDesign, T.ScanOfAbutmentDesign));

    /// <summary>
    /// Jaw scans come first, in ScanDataOfJaw's order. Reading ScanData for the first time also
    /// builds and caches ScanDataOfJaw.
    /// </summary>
    public static ToothPartTypeCollection ScanData => Cached(() => ScanDataOfJaw.Join(T.UnsegmentedTooth, T.Antagonist, T.WaxupScan, T.ExtraWaxupScan, T.ScanAbutmentScan,
        T.ScanAbutmentScanPreciseImplantReference, T.BiteRegister, T.ExtraBiteRegister, T.UnsegmentedToothBeforeRepairMesh, T.WaxupScanForAdaptationOnWaxupBottom));

    /// <summary>
    /// The widest scan group: ScanData followed by face, DICOM face, articulator, jaw movement and
    /// 2D image types.
    /// </summary>
    public static ToothPartTypeCollection ScanDataAll => Cached(() => ScanData.Join(T.FaceScan, T.DICOM_Face, T.ArticulatorBiteforkRegisterScan, T.BiteRegister_JawMovement, T.BiteRegister_ArticulatorPart, T.Image2D));

    /// <summary>
    /// Every scan that defines a jaw, including Antagonist.
    /// </summary>
    public static ToothPartTypeCollection ScanTypesThatDefineJaws => Cached(() => C(T.UnsegmentedJaw, T.SituScan, T.ExtraJawScan, T.ExtraSituScan, T.DentureScan, T.Antagonist));

    /// <summary>
    /// The same types as ScanTypesThatDefineJaws without Antagonist.
    /// </summary>
    public static ToothPartTypeCollection ScanTypesThatHaveJawScanOcclusalAxisForSegmentation => Cached(() => C(T.UnsegmentedJaw, T.SituScan, T.ExtraJawScan, T.ExtraSituScan, T.DentureScan));

    public static ToothPartTypeCollection Unsegmented => Cached(() => C(T.UnsegmentedJaw, T.UnsegmentedTooth, T.Antagonist, T.SituScan, T.ExtraJawScan, T.ExtraSituScan));

    /// <summary>
    /// ScanData followed by the segmented tooth and gingiva types.
    /// </summary>
    public static ToothPartTypeCollection PartsPossiblyWithTogglableScanTextures => Cached(() => ScanData.Join(T.GingivaSegmented, T.SegmentedTooth, T.SegmentedPartialTooth, T.ModelSegmentedTooth));

    public static ToothPartTypeCollection SegmentedToothPartTypes => Cached(() => C(T.SegmentedTooth, T.SegmentedPartialTooth, T.GingivaSegmented, T.DentureSegmentedTooth, T.OrthoSegmentedTooth, T.ModelSegmentedTooth));

    /// <summary>
    /// The segmented types followed by the two ortho plan types.
    /// </summary>
    public static ToothPartTypeCollection SegmentedToothPartTypesIncludingOrthoPlannedTooth => Cached(() => SegmentedToothPartTypes.Join(T.OrthoPlannedTooth, T.OrthoReducedTooth));

    public static ToothPartTypeCollection Preparations => Cached(() => C(T.CrownPreparation, T.InlayCavity, T.EndoCrownPreparation, T.EndoCrownPostCavity, T.PostSpace, T.ThimbleCrownPreparation,
        T.WaxupPreparation, T.AbutmentTopPreparation, T.DentureSegmentationTopPreparation, T.DentureSegmentationBottomPreparation, T.AbutmentScrewChannelManualPreparation));

    public static ToothPartTypeCollection AbutmentSupports => Cached(() => C(T.AbutmentSupport, T.StockAbutmentSupport, T.AbutmentSupportWithoutScrewChannelHole, T.SleeveSupport, T.FixationSupport));

    /// <summary>
    /// Preparations come first, then the abutment supports.
    /// </summary>
    public static ToothPartTypeCollection PreparationsOrAbutmentSupports => Cached(() => Preparations.Join(AbutmentSupports));

    public static ToothPartTypeCollection Bottoms => Cached(() => C(T.CrownBottom, T.InlayBottom, T.HybridCrownBottom, T.ProvisionalCrownBottom, T.WaxupBottom, T.ThimbleCrownBottom,
        T.BiteSplintBottom, T.ProstheticBaseBottom, T.PostBottom, T.AbutmentBottom, T.ProstheticBasePlateBottom, T.FixationGuideBottom, T.BoneReductionGuideBottom, T.SurgicalGuideBottom, T.VirtualGingivaDesignBottom));

    public static ToothPartTypeCollection AnatomicParts => Cached(() => C(T.AnatomicCrown, T.AnatomicPontic, T.AnatomicInlay, T.AnatomicWaxup, T.LibraryModel, T.PreManufacturedTooth, T.ProstheticTooth, T.ThimbleCrown));

    public static ToothPartTypeCollection ReducedParts => Cached(() => C(T.Coping, T.ReducedPontic, T.ReducedWaxup, T.InlaySupport, T.PrimaryTelescope, T.OffsetSubstructure, T.PreReducedTooth, T.HybridCrownBottom, T.PartialFramework));

    public static ToothPartTypeCollection Pontics => Cached(() => C(T.AnatomicPontic, T.ReducedPontic, T.ProvisionalPontic, T.MergedPontic));

    public static ToothPartTypeCollection Bars => Cached(() => C(T.Bar, T.BarAttachment, T.BarBolt, T.BarRider, T.BarRetention));

    public static ToothPartTypeCollection MergedBars => Cached(() => C(T.MergedBar, T.MergedBarSLM));

    public static ToothPartTypeCollection BarPartsWithMerged => Cached(() => Bars.Join(MergedBars));

    public static ToothPartTypeCollection BarAttachedParts => Cached(() => C(T.BarAttachment, T.BarBolt, T.BarRider, T.BarRetention, T.Attachment));

    public static ToothPartTypeCollection ConnectingParts => Cached(() => C(T.Connector, T.Bar, T.GenericBridgeElement));

    public static ToothPartTypeCollection OverPressed => Cached(() => C(T.OverPressed, T.Marker_AxisOverpress));

    public static ToothPartTypeCollection Adapted => Cached(() => C(T.AdaptedProstheticBase, T.AdaptedToothOnVirtualPreparationForCrown, T.AdaptedToothOnVirtualPreparationForVeneer,
        T.AdaptedToothOnVirtualPreparationForOrthoPlanCrown, T.AdaptedToothOnVirtualPreparationForOrthoPlanVeneer));

    /// <summary>
    /// Joined in this order: anatomic, reduced, pontics, then single types. ThimbleCrown is already
    /// in AnatomicParts, so the trailing one adds nothing. HybridCrownBottom arrives with
    /// ReducedParts.
    /// </summary>
    public static ToothPartTypeCollection Reconstructions => Cached(() => AnatomicParts.Join(ReducedParts).Join(Pontics).Join(T.Connector, T.OverPressed, T.ProvisionalCrownTop,
        T.BiteSplint, T.ProstheticBase, T.AestheticPlate, T.PostAndCore, T.Abutment, T.AbutmentTop, T.Attachment, T.Bar, T.VirtualTooth, T.ProstheticMonoblock, T.ThimbleCrown));

    /// <summary>
    /// Reconstructions, then Bottoms, then single types. HybridCrownBottom sits in both
    /// ReducedParts and Bottoms, so it keeps its Reconstructions position and is not added again.
    /// </summary>
    public static ToothPartTypeCollection ConstructedParts => Cached(() => Reconstructions.Join(Bottoms).Join(T.GingivaModelling, T.GingivaModellingBottom, T.AbutmentScrewChannel,
        T.EmergenceProfile, T.BiteSplintTop, T.ProstheticBasePlateTop, T.ProstheticBiteTemplateTop, T.ProstheticBiteTemplate, T.SurgicalGuideTop, T.FixationGuideTop,
        T.BoneReductionGuideTop, T.MasterGuideTop, T.VirtualGingivaDesignBase, T.ModelBasePlate, T.ModelStudyBase));

    /// <summary>
    /// Reads ImplantPartsToLoadFromLibrary, which is declared further down; this is fine because it
    /// is built at read time. Shared members such as AbutmentScrewChannel and Attachment stay at
    /// their first position.
    /// </summary>
    public static ToothPartTypeCollection ConstructedPartsOrPartsThatAreLoadedFromImplantOrAttachedToImplants => Cached(() => ConstructedParts.Join(ImplantPartsToLoadFromLibrary).Join(BarAttachedParts));

    public static ToothPartTypeCollection MergedParts => Cached(() => C(T.MergedTooth, T.MergedBridge, T.MergedBridgeSLM, T.MergedWaxup, T.MergedWaxupSLM, T.MergedBar, T.MergedBarSLM,
        T.MergedPontic, T.MergedSurgicalGuide, T.MergedFixationGuide, T.MergedOffsetSubstructure, T.MergedThimbleCrown, T.MergedThimbleSubstructure));

    /// <summary>
    /// The three merged types that MergedPartsSLMOptimizedConvertBackAndForth maps to an SLM
    /// variant.
    /// </summary>
    public static ToothPartTypeCollection MergedPartsNotYetSLMOptimized => Cached(() => C(T.MergedBridge, T.MergedWaxup, T.MergedBar));

    public static ToothPartTypeCollection MergedBridgesOrWaxups => Cached(() => C(T.MergedBridge, T.MergedBridgeSLM, T.MergedWaxup, T.MergedWaxupSLM, T.MergedTooth, T.MergedPontic));

    /// <summary>
    /// MergedBridgesOrWaxups with MergedThimbleCrown added last.
    /// </summary>
    public static ToothPartTypeCollection MergedBridgesOrWaxupsOrPonticsOrTeethExcludingSubstructuresAndOtherAppliances => Cached(() => MergedBridgesOrWaxups.Join(T.MergedThimbleCrown));

    public static ToothPartTypeCollection MergedFullDentureParts => Cached(() => C(T.ProstheticMonoblock, T.ProstheticBaseWithTeeth, T.PreManufacturedDenture));

    public static ToothPartTypeCollection PartsThatAreSavedWithoutMerging => Cached(() => C(T.Abutment, T.AbutmentTop, T.AbutmentBottom, T.PostAndCore, T.BiteSplint, T.ProstheticBase, T.AdaptedProstheticBase,
        T.ProstheticTooth, T.ProstheticMonoblock, T.ModelBasePlate, T.ModelStudyBase, T.ProstheticBasePlateTop, T.ProstheticBiteTemplate, T.SurgicalGuideTop, T.FixationGuideTop, T.BoneReductionGuideTop, T.MasterGuideTop));

    public static ToothPartTypeCollection MergedPartsAndPartsThatAreSavedWithoutMerging => Cached(() => MergedParts.Join(PartsThatAreSavedWithoutMerging));

    /// <summary>
    /// Not passed through Cached: C builds this list anew on each read, so it is neither stored in
    /// _groups nor shared between reads.
    /// </summary>
    public static ToothPartTypeCollection MergedOrSavedPartsThatAreSubstructureOrProstheticBasesOrGingivaBelowTeethWhereTheToothColorSelectionDoesNotMatter =>
        C(T.MergedOffsetSubstructure, T.MergedThimbleSubstructure, T.OffsetSubstructure, T.PartialFramework, T.ProstheticBase, T.AdaptedProstheticBase, T.ProstheticBaseWithTeeth, T.GingivaModelling, T.VirtualGingivaDesignBase, T.MergedBar, T.MergedBarSLM);

    /// <summary>
    /// Reconstructions, Bottoms and bar-attached parts, in that order, plus the gingiva and
    /// emergence profile types at the end.
    /// </summary>
    public static ToothPartTypeCollection MergePartsProcessorInput => Cached(() => Reconstructions.Join(Bottoms).Join(BarAttachedParts).Join(T.GingivaModelling, T.GingivaModellingBottom, T.EmergenceProfile));

    /// <summary>
    /// Anatomic parts first, then merged bridges and waxups, then the full-denture and gingiva
    /// types.
    /// </summary>
    public static ToothPartTypeCollection PartsThatAreUsedForColorSelectionTool => Cached(() => AnatomicParts.Join(MergedBridgesOrWaxups).Join(T.ProstheticMonoblock, T.ProstheticBaseWithTeeth, T.GingivaModelling));

    /// <summary>
    /// The list is ordered with the anatomic waxup first, followed by reduced, merged and bottom.
    /// </summary>
    public static ToothPartTypeCollection WaxupsAnatomicFirstIncludingMerged => Cached(() => C(T.AnatomicWaxup, T.ReducedWaxup, T.MergedWaxup, T.MergedWaxupSLM, T.WaxupBottom));

    public static ToothPartTypeCollection AbutmentParts => Cached(() => C(T.Abutment, T.AbutmentTop, T.AbutmentBottom, T.AbutmentSupport, T.AbutmentScrewChannel, T.AbutmentScrew, T.AbutmentMinThickness,
        T.AbutmentInterface, T.EmergenceProfile, T.StockAbutment, T.StockAbutmentSupport, T.StockAbutmentCap, T.AbutmentScrewChannelManual, T.AbutmentScrewChannelManualBottom, T.AbutmentSupportWithoutScrewChannelHole));

    /// <summary>
    /// Includes the implant, screw channel and interface axis markers along with the meshes, so
    /// those markers move together with the support.
    /// </summary>
    public static ToothPartTypeCollection AbutmentPartsThatMoveWithSupport => Cached(() => C(T.AbutmentSupport, T.AbutmentScrewChannel, T.AbutmentScrew, T.AbutmentInterface, T.StockAbutment, T.StockAbutmentSupport,
        T.StockAbutmentCap, T.AbutmentImplantTransitionCollider, T.AbutmentPremillCollider, T.Marker_AxisImplant, T.Marker_AxisScrewChannel, T.Marker_AxisAbutmentInterface));

    /// <summary>
    /// ImplantPositioningProcessorPartsMovedWithImplants and
    /// ConstructedPartsOrPartsThatAreLoadedFromImplantOrAttachedToImplants build on this list.
    /// </summary>
    public static ToothPartTypeCollection ImplantPartsToLoadFromLibrary => Cached(() => C(T.Implant, T.AbutmentSupport, T.AbutmentInterface, T.AbutmentScrew, T.AbutmentScrewChannel, T.AbutmentMinThickness,
        T.StockAbutment, T.StockAbutmentSupport, T.StockAbutmentCap, T.ScanAbutmentGeometry, T.ScanAbutmentComplete, T.ImplantForImplantPlanning, T.ImplantScrew, T.ModelImplantLabAnalog,
        T.ModelImplantLabAnalogRetention, T.AbutmentImplantTransitionCollider, T.AbutmentPremillCollider, T.AbutmentSupportWithoutScrewChannelHole, T.ScrewChannelMinThicknessMarker));

    /// <summary>
    /// Every member is also in ImplantPartsToLoadFromLibrary.
    /// </summary>
    public static ToothPartTypeCollection ImplantPartLoadedAboveStockAbutment => Cached(() => C(T.AbutmentSupport, T.AbutmentScrewChannel, T.AbutmentMinThickness, T.AbutmentSupportWithoutScrewChannelHole, T.StockAbutmentCap));

    /// <summary>
    /// Also a subset of ImplantPartsToLoadFromLibrary; unlike the stock-abutment group, it holds
    /// the interface, screw, stock abutment and its support, and leaves out the cap.
    /// </summary>
    public static ToothPartTypeCollection ImplantPartLoadedAboveAngulatedImplant => Cached(() => C(T.AbutmentInterface, T.AbutmentSupport, T.AbutmentScrewChannel, T.AbutmentScrew, T.AbutmentMinThickness, T.StockAbutment, T.StockAbutmentSupport));

    public static ToothPartTypeCollection ImplantDecorators => Cached(() => C(T.ImplantDrillingChannel, T.ImplantPlanningImplantSafetyDistance, T.ImplantDummyObject, T.ImplantForImplantPlanningPreview, T.Marker_AxisImplantOrientation));

    /// <summary>
    /// Library implant parts first, then the implant decorators, then the surgical instruments and
    /// guide pillars and markers.
    /// </summary>
    public static ToothPartTypeCollection ImplantPositioningProcessorPartsMovedWithImplants => Cached(() => ImplantPartsToLoadFromLibrary.Join(ImplantDecorators).Join(T.Sleeve, T.SurgicalDrill,
        T.SurgicalDrillHandle, T.SurgicalImplantDriver, T.SurgicalTissuePunch, T.SurgicalGuideSleevePillar, T.SurgicalGuideSleevePillarTopClearance, T.SurgicalGuideImplantRotationMarker, T.SurgicalGuideCustomImplantRotationMarker));

    public static ToothPartTypeCollection PartsWithSecondaryInsertionAxis => Cached(() => C(T.PrimaryTelescope, T.HybridCrownBottom, T.ThimbleCrownBottom, T.Attachment));

    public static ToothPartTypeCollection ImportedMarginsOfAllTypes => Cached(() => C(T.ImportedMargin, T.ImportedMarginFromAI, T.ImportedMarginInner));

    public static ToothPartTypeCollection CADObjectsWithFlatShading => Cached(() => C(T.GenericConstructionObject, T.BarEditInterface, T.BarPillarEditInterface, T.ConnectorEditInterface, T.AbutmentEditInterface,
        T.TelescopeEditInterface, T.InsertionDirectionEditInterface, T.ScrewHoleEditInterface, T.CrownBorderSafetyEditInterface, T.EmergenceProfileEditInterface, T.HybridCrownEditInterface));

    public static ToothPartTypeCollection MeshesExtractedFromDicomData => Cached(() => C(T.DICOM_Gingiva, T.DICOM_Teeth, T.DICOM_Bone, T.DICOM_Face, T.ExtractedDICOMSinusSegmentationObject, T.ExtractedDICOMTeethSegmentationObject,
        T.ExtractedDICOMJawBoneSegmentationObject, T.ExtractedDICOMJawBoneSegmentationObjectReduced, T.ImplantPlanningOutputMeshDicom, T.MandibularNerveLeft, T.MandibularNerveRight));

    public static ToothPartTypeCollection ModelBuilderResults => Cached(() => C(T.ModelBasePlate, T.ModelBasePlatePins, T.ModelPlatelessBase, T.ModelPlatelessDie, T.ModelPlateTypeHealthy, T.ModelPlateTypeStump,
        T.ModelPlateTypeGingiva, T.ModelPlateTypeMixed, T.ModelPlatelessGingiva, T.ModelSegmentedTooth, T.ModelImplantLabAnalog, T.ModelImplantLabAnalogRetention));

    public static ToothPartTypeCollection ModelBuilderDigitalWaxupResults => Cached(() => C(T.ModelDigitalWaxup, T.ModelDigitalWaxupWithVirtualPreparedTeeth, T.ModelDigitalWaxupWithVirtualAdaptedTeeth,
        T.ModelDigitalWaxupWithVirtualPreparedTeethForOrthoPlan, T.ModelDigitalWaxupWithVirtualAdaptedTeethForOrthoPlan, T.ModelDigitalWaxupAdaptedToothOnVirtualPreparationForCrown,
        T.ModelDigitalWaxupAdaptedToothOnVirtualPreparationForVeneer, T.ModelDigitalWaxupAdaptedToothOnVirtualPreparationForOrthoPlanCrown, T.ModelDigitalWaxupAdaptedToothOnVirtualPreparationForOrthoPlanVeneer));

    public static ToothPartTypeCollection ModelBuilderAndStudyModelResults => Cached(() => ModelBuilderResults.Join(T.ModelStudyBase));

    /// <summary>
    /// Chains three groups: model builder results with the study base, then the digital waxup
    /// results, then the two waxup decomposition types.
    /// </summary>
    public static ToothPartTypeCollection ModelBuilderResultsOfReallyAllTypesIncludingStudyModelAndDigitalWaxupEtc => Cached(() => ModelBuilderAndStudyModelResults.Join(ModelBuilderDigitalWaxupResults)
        .Join(T.ModelCreatorWaxupDecompositionOpen, T.ModelCreatorWaxupDecompositionClosed));

    public static ToothPartTypeCollection ModelBuilderGingivas => Cached(() => C(T.ModelPlateTypeGingiva, T.ModelPlatelessGingiva));

    public static ToothPartTypeCollection ModelBuilderHelperParts => Cached(() => C(T.ModelSpatialBounds, T.ModelBaseShape, T.Marker_CutOutMouthPart, T.Marker_UnsegmentedJawBlockOut));

    public static ToothPartTypeCollection OrthoArchiverResults => Cached(() => C(T.ModelStudyBase, T.OrthoSegmentedTooth, T.OrthoPlannedTooth, T.GingivaSegmented));

    public static ToothPartTypeCollection OrthoPlanRestorativeToothModels => Cached(() => C(T.LibraryModelForOrthoPlan, T.PonticModelForOrthoPlan, T.VirtualPreparationForOrthoPlanCrown, T.VirtualPreparationForOrthoPlanVeneer));

    public static ToothPartTypeCollection RestorativeToothModelsBeforeAdaptation => Cached(() => C(T.LibraryModel, T.LibraryModelForOrthoPlan, T.PonticModelForOrthoPlan, T.ToothModelAlternative, T.VirtualTooth));

    public static ToothPartTypeCollection ToothModelToothPartTypes => Cached(() => RestorativeToothModelsBeforeAdaptation.Join(T.ProstheticTooth, T.ProstheticToothLibraryModel, T.PreManufacturedTooth));

    public static ToothPartTypeCollection PartsCreatedFromLibraryModelWithoutReduced => Cached(() => C(T.LibraryModel, T.AnatomicCrown, T.AnatomicPontic, T.AnatomicInlay, T.AnatomicWaxup, T.VirtualTooth, T.ProstheticTooth));

    /// <summary>
    /// PartsCreatedFromLibraryModelWithoutReduced already starts with LibraryModel. Join therefore
    /// adds nothing new, and the result equals that group in content and order.
    /// </summary>
    public static ToothPartTypeCollection PartsCreatedFromLibraryModelWithoutReducedLibraryModelFirst => Cached(() => C(T.LibraryModel).Join(PartsCreatedFromLibraryModelWithoutReduced));

    public static ToothPartTypeCollection ProductionBlankRelatedTypes => Cached(() => C(T.ProductionBlank, T.ProductionBlankDecoration, T.ProductionBlankSupport, T.Marker_ProductionBlankAllowedArea,
        T.AbutmentProductionBlank, T.AbutmentProductionBlankSupport, T.AbutmentProductionBlankDecoration, T.Marker_AbutmentProductionBlankAllowedArea));

    /// <summary>
    /// The two support types out of ProductionBlankRelatedTypes.
    /// </summary>
    public static ToothPartTypeCollection ProductionBlankSupportTypes => Cached(() => C(T.ProductionBlankSupport, T.AbutmentProductionBlankSupport));

    public static ToothPartTypeCollection ProstheticProductionBlankAlignmentParts => Cached(() => C(T.ProstheticProductionBlankAlignmentObject, T.ProstheticProductionBlankVisualization, T.Marker_ProstheticProductionBlankTransitionAndLimit));

    public static ToothPartTypeCollection SurgicalGuideRelatedLibraryParts => Cached(() => C(T.Sleeve, T.SleeveSupport, T.SurgicalDrill, T.SurgicalDrillHandle, T.SurgicalImplantDriver, T.SurgicalTissuePunch,
        T.Fixation, T.FixationSupport, T.FixationSleeve, T.FixationPillar, T.FixationPillarTopClearance, T.FixationSafetyDistance));

    public static ToothPartTypeCollection SurgicalGuideMergePartsProcessorRequiredToothParts => Cached(() => C(T.SurgicalGuideBottom, T.SurgicalGuideTop, T.SurgicalGuideSleevePillar, T.SurgicalGuideSleevePillarTopClearance,
        T.SleeveSupport, T.Sleeve, T.SurgicalGuideImplantRotationMarker, T.SurgicalGuideCustomImplantRotationMarker, T.SurgicalGuideTopCap, T.MasterGuideClearance));

    /// <summary>
    /// The required surgical guide parts followed by the two extracted prosthesis types from the
    /// dual scan.
    /// </summary>
    public static ToothPartTypeCollection SurgicalGuideMergePartsProcessorRequiredToothPartsWhenUsingDentureWorkflow => Cached(() => SurgicalGuideMergePartsProcessorRequiredToothParts.Join(T.DualScanExtractedProsthesisMesh, T.DualScanExtractedProsthesisBottom));

    public static ToothPartTypeCollection RequiredToothPartsForFixationGuideDesign => Cached(() => C(T.Fixation, T.FixationSupport, T.FixationSleeve, T.FixationPillar, T.FixationSafetyDistance));

    public static ToothPartTypeCollection ExtractSurgicalGuideBottomOutputTypes => Cached(() => C(T.SurgicalGuideBottom, T.FixationGuideBottom, T.BoneReductionGuideBottom));

    /// <summary>
    /// Covers the whole thimble crown chain: preparation, bottom, crown, the merged forms and the
    /// estimated substructure surface marker.
    /// </summary>
    public static ToothPartTypeCollection ThimbleCrownRelatedParts => Cached(() => C(T.ThimbleCrownPreparation, T.ThimbleCrownBottom, T.ThimbleCrown, T.MergedThimbleCrown, T.MergedThimbleSubstructure, T.Marker_ThimbleCrownEstimatedSubstructureSurface));
}
