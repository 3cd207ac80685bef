// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.FeatureLabel: per-vertex label bits of a mesh (aliases share a bit).
namespace DentalBaseDotNet;

[Flags]
public enum FeatureLabel : ulong
{
    NONE = 0, None = NONE, none = NONE,
    Layer0 = 1UL << 0,
    Outline = 1UL << 1,
    Overlay = 1UL << 2,
    MarginLine = 1UL << 3,
    areaCutOff = 1UL << 4,
    featureLabelGingivaMargin = 1UL << 5,
    featureLabelGingivaMarginWithOpenBorder = 1UL << 6,
    featureLabelMeshAboveBelow_above = 1UL << 7,
    featureLabelMeshAboveBelow_below = 1UL << 8,
    FeatureLabelCervicalBorder = 1UL << 9,
    FeatureLabelCervicalBorderEntireGingivaIntersection = 1UL << 10,
    PT_PRIMARY_TOP = 1UL << 11,
    PT_PRIMARY_TOP_REFINE_EXTAGLIO = 1UL << 12,
    PT_PRIMARY_TOP_REFINE_INTAGLIO = 1UL << 13,
    ADJUSTED_BASE_BOTTOM = 1UL << 16,
    ADJUSTED_BASE_TOP = 1UL << 17,
    DENTURE_BASE_POCKETS = 1UL << 18,
    ADJUSTED_WARNING_SURFACE = 1UL << 19,
    ADJUSTED_WARNING_EXPLORATION = 1UL << 20,
    ADJUSTED_ENTITY_PARTFLAG_VISIBLE = 1UL << 24,
    ADJUSTED_ENTITY_PARTFLAG_LOCKED = 1UL << 25,
    ADJUSTED_ENTITY_PARTFLAG_DELFLAG_SAVEPART = 1UL << 26,
    ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLE = 1UL << 28,
    ADJUSTED_OUTPUTFLAG_DENTALSUPPORT_SCREW_HOLEPARTIALNORMAL = 1UL << 29,
    CUSTOMENTITY_0_ABC_9_TEMP_INTERNALONLY_ABUTMENT_CLOSED = 1UL << 40,
    _9_TEMP_INTERNALONLY_SaveToFileForProduction = 1UL << 49,
}
