namespace EvreNor
{
    /// <summary>
    /// Inputfeld ist ausgestellt (verirgt den Wert 0).
    /// Inputfeld ist verpflichtend.
    /// Inputfeld ist Optional (Datei auch ohne entsprechende Felder gültig).
    /// </summary>
    public enum FieldInputOptions
    {
        /// <summary>
        /// Disabled is 0, so a field left at its default counts as switched off and not as
        /// Required.
        /// </summary>
        Disabled = 0,
        Required = 1,
        Optional = 2
    }
}
