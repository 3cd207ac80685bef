using System;

namespace EvreNor
{
    /// <summary>
    /// On save to file for production event handler
    /// </summary>
    /// <param name="origPart">The original part.</param>
    /// <param name="savePart">The part to save.</param>
    /// <param name="fileName">Name of the file.</param>
    /// <param name="state">The state.</param>
    [Serializable]
    public delegate void OnSaveToFileForProductionEventHandler(ToothPart origPart, ToothPart savePart, string fileName, int /*SaveToothState*/ state);
}
