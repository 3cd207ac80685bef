/*
 * Five density reference kinds, implicitly numbered 0 to 4 in declaration order.
 */
namespace EvreNor
{
    public enum DensityReferenceType
    {
        Tissue,
        Bone,
        Tooth,
        Threshold,
        IsoSurfaceThresholdValue,
    }
}
