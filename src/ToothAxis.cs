/*
 * Names for the axes kept for each tooth: segmentation, insertion, telescope, occlusal, abutment,
 * implant and thimble crown directions, plus averaged insertion and abutment axes.
 */
namespace EvreNor
{
    public enum ToothAxis
    {
        OcclusalForSegmentation = 0,
        AxisInsertion = 1,
        AxisTelescopeInsertion = 2,
        AxisTelescope = 3,
        AxisOcclusal = 4,
        AxisAbutmentTop = 5,
        AxisImplant = 6,
        AxisPrimaryInsertion = 7,
        AxisThimbleCrown = 8,
        AxisAverageInsertion = 9,
        AxisAverageAbutment = 10,
    }
}
