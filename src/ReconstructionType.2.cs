using System;

namespace EvreNor
{
    /// <summary>
    /// After Undefined the values are implicit, so the position of each member is its stored
    /// number; add new members only at the end.
    /// </summary>
    [Serializable]
    public enum ReconstructionType
    {
        /// <summary>
        /// Only a failed import gives this value; it is never a valid type.
        /// </summary>
        UnknownDueToParseError = -1,//if import fails!

        Undefined = 0,

        /// <summary>
        /// HealthyTooth
        /// </summary>
        HealthyTooth,
        Antagonist,

        AnatomicCrown,
        Coping,
        OffsetCoping,

        AnatomicPontic,
        ReducedPontic,

        AnatomicInlay,
        ReducedInlay,
        PrimaryTelescope,

        MissingTooth,

        /// <summary>
        /// NestingOnly, only manipulated in crib
        /// </summary>
        NestingOnly,

        LibraryTooth,

        /// <summary>
        /// Note: this is the old value name (but not the int value anymore), because old documents have it
        /// </summary>
        AnatomicWaxup,
        /// <summary>
        /// Note: this is the old value name (but not the int value anymore), because old documents have it
        /// </summary>
        ReducedWaxup,

        GenericConstructionObject,

        CustomAbutmentOnly,

        // Combination of the ConnectionInformation with teeth ("Attachment") or
        // a single ConnectionInformation (this means no ScanData, ScanOrigin, etc.) ("AttachmentSystem")
        Attachment,

        // BarAttachment CAD part; each BarAttachment that is in the TeethGroup 
        // tree (because it can't be masked or something) / has a normal CAD part procedure ParentTooth gets value 6 und BarSegment
        BarSegment,
        //9.4 compatible Bar (new attachments 5.1)
        Bar = BarSegment,

        /// <summary>
        /// Because Bar does not take a new number, BarPillar directly follows BarSegment.
        /// </summary>
        BarPillar,

        OverpressCrown,
        OverpressPontic,
        OverpressInlay,

        OffsetInlay,

        PrettauBridge,


        /// <summary>
        /// ImplantGuide
        /// </summary>
        ImplantGuide,

        PreManufacturedCrown,
        PreManufacturedPontic,
        PreManufacturedCrownFramework,
        PreManufacturedPonticFramework,
        PreManufacturedBridge,
        /// <summary>
        /// These placeholders hold numbers in reserve; renaming them keeps later values, but
        /// removing them shifts every later value.
        /// </summary>
        PreManufactured_INTERNAL_PLACEHOLDER1,
        PreManufactured_INTERNAL_PLACEHOLDER2,
        PreManufactured_INTERNAL_PLACEHOLDER3,
        PreManufactured_INTERNAL_PLACEHOLDER4,

        HybridCrown,
        HybridPontic,
        HybridInlay,
        /// <summary>
        /// These are reserved in the same way as the PreManufactured placeholders.
        /// </summary>
        Hybrid_INTERNAL_PLACEHOLDER1,
        Hybrid_INTERNAL_PLACEHOLDER2,
        Hybrid_INTERNAL_PLACEHOLDER3,
        Hybrid_INTERNAL_PLACEHOLDER4,

        TorontoBridge,

        WaxupPontic,
        Veneer,
        BiteSplint,

        BiteSplintGap,
        ProstheticTooth,
        ProvisionalCrown,
        ProvisionalPontic,

        /// <summary>
        /// ModelHealthy
        /// Ther is no other CAD part procedure producing this models 
        /// so -the CAD part procedure association to this part is only stored for consistency
        /// </summary>
        ModelHealthy_Legacy,
        /// <summary>
        /// ModelStump
        /// </summary>
        ModelStump_Legacy,
        /// <summary>
        /// ModelMissing
        /// </summary>
        ModelMissing_Legacy,
        /// <summary>
        /// WaxupSecondary
        /// </summary>
        WaxupSecondary,
        PartialFramework,
        /// <summary>
        /// TeethBiteSplint
        /// </summary>
        BiteSplintTooth,
        ImplantPlanningTooth,
        PreManufacturedDenture,

        OffsetSubstructure,
        SecondaryTelescope,
        MockupTooth,

        OverlayCrown,
        Preparation,
        BrokenTooth,
        DecayedTooth,
        ProstheticToothDuplicateDenture,

        OnlayPreparation,
        OverlayPreparation
    }
}
