namespace EvreNor
{
    /// <summary>
    /// Members carry explicit values from 0 to 12, so a stored or logged number keeps its meaning;
    /// append new modes at the end.
    /// </summary>
    public enum IDistanceToAntagonistVisualizationMode // Achtung und Eigenschaften wird eventuell im About.LogConfigSummary oder im ScreenshotAboutInfo.cs Summary verwendet.
    {
        /// <summary>
        /// None is 0, so an unset mode shows no distance visualization.
        /// </summary>
        None = 0,
        Free = 1,
        IntersectionsOnly = 2,
        Proximity = 3,
        Thicknesses = 4,
        ReducedParts = 5,
        AnglesToAxis = 6,

        /// <summary>
        /// Nutzt <br/>(EV x EVX, AC, GK. Warum nur diese Artikulatoren und nicht SAM und ALL-IN-ONE?) 
        /// <br/>--> ArticulatorAutomation. Die SitPreOp-Scandaten aus Welnodor sollen zur Biss/Kiefer-Bewegungbestimmung mit verwendet werden.
        /// </summary>
        SituPreOp = 7,
        /// <summary>
        /// The values continue after SituPreOp at 7 without a gap; a new member must take 13 or
        /// higher.
        /// </summary>
        BarDistanceToAnatomic = 8,
        DistanceToScanData = 9,
        DistanceToAbutment = 10,
        OrthoToothReductionVisualization = 11,
        VirtualPreparationToothReductionVisualization = 12,
    }
}
