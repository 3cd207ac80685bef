/*
 * Callback passing the original and saved parts, the file name and an integer state.
 */
using System;

namespace EvreNor
{
    [Serializable]
    public delegate void OnSaveToFileForProductionEventHandler(ToothPart origPart, ToothPart savePart, string fileName, int state);
}
