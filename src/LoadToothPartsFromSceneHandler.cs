/*
 * Signatures for loading tooth parts from a scene file, one synchronous and one task-based with an
 * await flag and helper.
 */
using DentalConfig;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvreNor
{
    public delegate List<ToothPart> LoadToothPartsFromSceneHandler(string filename);
    public delegate Task<List<ToothPart>> LoadToothPartsFromSceneHandlerAsync(string filename, bool useAwait, AsyncAwaitHelperBase _asyncAwaitHelperBase);
}
