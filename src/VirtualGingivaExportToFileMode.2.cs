/*
 * Three-state export setting in which the zero value is Default.
 */
namespace EvreNor
{
    public enum VirtualGingivaExportToFileMode
    {
        Forbidden = -1,
        Default = 0,
        Enabled = 1
    }
}
