/*
 * Visualization modes with explicit values 0 through 12, in declaration order.
 */
namespace EvreNor
{
    public enum IDistanceToAntagonistVisualizationMode
    {
        /// <summary>
        /// Because None is the zero value, a field of this type that was never set reads as None.
        /// </summary>
        None = 0,
        Free = 1,
        IntersectionsOnly = 2,
        Proximity = 3,
        Thicknesses = 4,
        ReducedParts = 5,
        AnglesToAxis = 6,
        SituPreOp = 7,
        BarDistanceToAnatomic = 8,
        DistanceToScanData = 9,
        DistanceToAbutment = 10,
        OrthoToothReductionVisualization = 11,
        VirtualPreparationToothReductionVisualization = 12,
    }
}
