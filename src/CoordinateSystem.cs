/*
 * Five coordinate system tags, implicitly numbered 0 through 4 in declaration order.
 */
namespace EvreNor
{
    public enum CoordinateSystem
    {
        OpticalModelScan,
        ImplantMeasurement,
        IntraoralScan,
        DICOM,
        IntraoralImplantMeasurement,
    }
}
