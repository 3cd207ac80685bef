namespace EvreNor;

public enum VirtualGingivaExportToFileMode
{
    /// <summary>
    /// An unset field holds Default, a value distinct from both Forbidden and Enabled.
    /// </summary>
    Forbidden = -1,

    /// <summary>Compatible with ToothModelBuilder versions before 3.5.3</summary>
    Default = 0,

    Enabled = 1,
}
