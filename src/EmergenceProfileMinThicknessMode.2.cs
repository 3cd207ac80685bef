namespace EvreNor
{
    /// <summary>
    /// Default is 0 and leaves the library entry unchanged, so an unset field changes nothing.
    /// </summary>
    public enum EmergenceProfileMinThicknessMode
    {
        /// <summary>
        ///  0 = keine Änderungen am Blockset/Library-Eintrag, der verwendet wird implizite Einstellungen
        /// des Projekts usw ... bleiben wie sie sind.
        /// </summary>
        Default = 0,
        /// <summary>
        ///  1 = (Wert 0-100, default 80) Wert wird übernommen, wenn kein 0,8-Wert schon vorher gesetzt wurde,
        /// dann wird eine Message-Box erzeugt-
        /// </summary>
        Normal = 1,
        /// <summary>
        ///  2 = (Wert 0-100, default 99) Wert wird übernommen, wenn kein 0,99-Wert schon vorher gesetzt wurde,
        /// dann wird eine Message-Box erzeugt.
        /// </summary>
        Strong = 2
    }
}
