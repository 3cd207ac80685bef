namespace EvreNor
{
    /// <summary>
    /// No explicit values are set, so each member's number is its position; reordering or inserting
    /// changes any stored number.
    /// </summary>
    public enum DensityReferenceType
    {
        /// <summary>
        /// Typischerweise <b>Mehrere-Wurzel</b>-Zähne ziehe ich aus allen Tooth-Surfaces ab.
        /// </summary>
        Tissue,

        /// <summary>
        /// In der <b>Bone-Maske</b> bzw. im <b>Bone</b>-Bild nehme ich keine Zähne.
        /// </summary>
        Bone,

        /// <summary>
        /// Beim <b>Tooth</b>-Surface-Typ <b>Ein-Wurzel</b>-Zähne ziehe ich für die Bearbeitung der Tooth-Surface aus ihr selbst ab.
        /// <para/>
        /// Die <b>B+T-Masken</b> sind eine Kombination aus dieser <b>Tooth</b>-Maske und der prozessierten <b>Bone</b>-Maske.
        /// </summary>
        Tooth,

        /// <summary>
        /// Grenzdichtewert
        /// </summary>
        Threshold,
        
        /// <summary>
        /// Grenzdichtewert, der durch die Oberflächenberechnung verwendet wurde.
        /// </summary>
        IsoSurfaceThresholdValue,
    }
}
