/*
 * Kinds of tooth reconstruction a part can represent. The enum is serializable by number, so each
 * member's explicit value must stay fixed.
 */
using System;

namespace EvreNor
{
    [Serializable]
    public enum ReconstructionType
    {
        /// <summary>
        /// Negative values are special states: -1 marks a failed parse, and -2, -3 and -4 are
        /// declared at the end of the list.
        /// </summary>
        UnknownDueToParseError = -1,
        /// <summary>
        /// Zero is the default of an unset field, so an unset field reads as Undefined.
        /// </summary>
        Undefined = 0,
        HealthyTooth = 1,
        Antagonist = 2,
        AnatomicCrown = 3,
        Coping = 4,
        OffsetCoping = 5,
        AnatomicPontic = 6,
        ReducedPontic = 7,
        AnatomicInlay = 8,
        ReducedInlay = 9,
        PrimaryTelescope = 10,
        MissingTooth = 11,
        NestingOnly = 12, // important only in GetWorkingPart(), in all other reconstructions resolved
        LibraryTooth = 13, // only for calibration tooth
        AnatomicWaxup = 14,
        ReducedWaxup = 15,
        GenericConstructionObject = 16,
        CustomAbutmentOnly = 17, // only with abutment
        Attachment = 18, // only with abutment
        /// <summary>
        /// Bar aliases BarSegment with the same value 19, so both names are one state and a stored
        /// 19 cannot show which name was used.
        /// </summary>
        BarSegment = 19,
        Bar = 19, // deprecated
        BarPillar = 20, // deprecated
        OverpressCrown = 21,
        OverpressPontic = 22,
        OverpressInlay = 23,
        OffsetInlay = 24,
        PrettauBridge = 25,
        ImplantGuide = 26,
        PreManufacturedCrown = 27,
        PreManufacturedPontic = 28,
        PreManufacturedCrownFramework = 29,
        PreManufacturedPonticFramework = 30,
        PreManufacturedBridge = 31,
        /// <summary>
        /// Four placeholder members hold values 32 to 35, between the premanufactured and hybrid
        /// entries.
        /// </summary>
        PreManufactured_INTERNAL_PLACEHOLDER1 = 32, 
        PreManufactured_INTERNAL_PLACEHOLDER2 = 33, 
        PreManufactured_INTERNAL_PLACEHOLDER3 = 34, 
        PreManufactured_INTERNAL_PLACEHOLDER4 = 35,
        HybridCrown = 36,
        HybridPontic = 37,
        HybridInlay = 38,
        /// <summary>
        /// Four more placeholders hold values 39 to 42, after the hybrid entries.
        /// </summary>
        Hybrid_INTERNAL_PLACEHOLDER1 = 39,
        Hybrid_INTERNAL_PLACEHOLDER2 = 40,
        Hybrid_INTERNAL_PLACEHOLDER3 = 41,
        Hybrid_INTERNAL_PLACEHOLDER4 = 42,
        TorontoBridge = 43,
        WaxupPontic = 44,
        Veneer = 45,
        BiteSplint = 46,
        BiteSplintGap = 47,
        ProstheticTooth = 48,
        ProvisionalCrown = 49,
        ProvisionalPontic = 50,
        /// <summary>
        /// The three legacy model entries keep values 51 to 53.
        /// </summary>
        ModelHealthy_Legacy = 51,   
        ModelStump_Legacy = 52,
        ModelMissing_Legacy = 53,
        WaxupSecondary = 54,
        PartialFramework = 55,
        BiteSplintTooth = 56,
        ImplantPlanningTooth = 57,
        PreManufacturedDenture = 58,
        OffsetSubstructure = 59,
        SecondaryTelescope = 60,
        MockupTooth = 61,
        OverlayCrown = 62,
        Preparation = 63,
        BrokenTooth = 64,
        DecayedTooth = 65,
        ProstheticToothDuplicateDenture = 66,
        DataLabelingOnlayPreparation = 67,
        DataLabelingOverlayPreparation = 68,
        DataLabelingInlayPreparation = 69,
        DataLabelingOnlay = 70,
        DataLabelingVeneerPreparation = 71,
        ProstheticBiteTemplate = 72,
        SmilePlanningTooth = 73,
        DataLabelingImplant = 74,
        SmilePlanningPontic = 75,
        PreviouslyReconstructedTooth = 76,
        /// <summary>
        /// These special values are negative, so they never collide with the positive
        /// reconstruction kinds.
        /// </summary>
        Invalid = -2,
        None = -3,
        Normal = -4,
    }
}
