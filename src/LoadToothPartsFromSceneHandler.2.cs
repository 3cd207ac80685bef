using System.Collections.Generic;

namespace EvreNor
{
    /// <summary>
    /// Method to load tooth parts.
    /// </summary>
    /// <param name="filename">Name of the file.</param>
    /// <returns>List&lt;ToothPart&gt;.</returns>
    public delegate List<ToothPart> LoadToothPartsFromSceneHandler(string filename);
    
}
