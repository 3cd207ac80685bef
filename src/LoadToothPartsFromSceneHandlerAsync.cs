using DentalConfig;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvreNor
{
    /// <summary>
    /// Method to load tooth parts.
    /// </summary>
    /// <param name="filename">Name of the file.</param>
    /// <returns>List&lt;ToothPart&gt;.</returns>
    public delegate Task<List<ToothPart>> LoadToothPartsFromSceneHandlerAsync(string filename, bool useAwait, AsyncAwaitHelperBase _asyncAwaitHelperBase);
}
