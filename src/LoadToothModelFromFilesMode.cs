namespace EvreNor
{
    public enum LoadToothModelFromFilesMode
    {
        Forbidden = -1,
        Default = 0,//usually LoadNonCADOnly, in customer project maybe other setting to show
        LoadNonCADOnly = 1,
        LoadCADOnly = 2,
        /// <summary>
        /// Values 3 to 6 load CAD and non-CAD data together, differing in how they are combined.
        /// </summary>
        LoadCADAndNonCADWithMessageBox = 3,
        LoadCADAndNonCADPreferCAD = 4,
        LoadCADAndNonCADPreferNonCAD = 5,
        LoadCADAndNonCADAsSituScan = 6,
    }
}
