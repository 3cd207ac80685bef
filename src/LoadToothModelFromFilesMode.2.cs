/*
 * Chooses which tooth model files are loaded: -1 forbids loading, 0 is the default, and higher
 * values pick CAD, non-CAD or both.
 */
namespace EvreNor
{
    public enum LoadToothModelFromFilesMode
    {
        Forbidden = -1,
        Default = 0,
        LoadNonCADOnly = 1,
        LoadCADOnly = 2,
        LoadCADAndNonCADWithMessageBox = 3,
        LoadCADAndNonCADPreferCAD = 4,
        LoadCADAndNonCADPreferNonCAD = 5,
        LoadCADAndNonCADAsSituScan = 6,
    }
}
