namespace EvreNor
{
    /// <summary>
    /// The values run from -2 to 2 and rise with how strongly the extrusion setting wins over the
    /// ChairSide or lab setting: Forbidden, DisabledByDefault, Default, Prefer, Enforce.
    /// </summary>
    public enum DenturePresetProductionBlankAlignmentMode
    {
        /// <summary>
        /// Forbidden is the lowest value and carries no summary; only the name marks it apart from
        /// DisabledByDefault, so keep it below -1 if more members are added.
        /// </summary>
        Forbidden = -2,
        /// <summary>
        ///  Nichts von der Extrusion oder die Extrusion ist explizit ausgestellt.
        ///  Sinn: Die Bibliothekseinträge von Lab oder Chairside bwz. Standard so belassen.
        /// There is no extrusion or the entry has been completely disabled by the user.
        /// Intention: Leave the library entries of the lab or chairside as it is.
        /// </summary>
        DisabledByDefault = -1,
        /// <summary>
        /// Default: Auf Entscheidung der ChairSide- bzw. Lab-SoftwareSeite überlassen. Meistens bedeutet es,
        /// das "prefer" interpretiert wird.
        /// Default: Leave decision to the ChairSide or Lab software. In most cases it means
        /// that "prefer" will be used.
        /// </summary>
        Default = 0,
        /// <summary>
        /// Die Extrusion wird bevorzugt verwendet und überschreibt die ChairSide- bzw. Lab-Einstellungen.
        /// Hintergrund: Dies ist vor allem im ChairSide-Bereich von Bedeutung, hier soll die
        /// avorzugte Prothesenpuck-Einstellung verwendet werden können, die bei den Labor-Blocklängen
        /// nicht immer reinpasst.
        /// The extrusion should be preferred and override the ChairSide or lab settings.
        /// </summary>
        Prefer = 1,
        /// <summary>
        ///   Die Extrusion wird verwendet und überschreibt die ChairSide- bzw. Lab-Einstellungen, gilt
        /// nicht bzw. nur teilweise für die HighQualityMesh-Erstellung (Modell-Maxilla, Modell-Mandibula, Modell-AB-Wax, Modell-AB-Silikon).
        /// The extrusion should be preferred and override the ChairSide or lab settings.
        /// </summary>
        Enforce = 2,
        AutomaticOcclusalPlaneAlignmentOnIncisalEdges = 10,
        AutomaticAxisOcclusalAlignmentInDirectionOfIncisalEdges = 11,
        AutomaticAxisOcclusalAlignmentInDirectionOfLabialPlane = 12,
        ProsthesisMeshLocatorOnIncisalEdges = 13,
        ProsthesisPlatformSupportLocatorOnMedianMarginalRidge = 14,
        ProsthesisPlatformSupportLocatorOnIncisalEdges = 15,
    }
}
