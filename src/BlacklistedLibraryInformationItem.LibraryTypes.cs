namespace EvreNor;

public partial class BlacklistedLibraryInformationItem
{
    /// <summary>
    /// Kind of library reported in a BlacklistedLibraryInformationItem.
    /// </summary>
    public enum LibraryTypes
    {
        Abutment,
        Implant,
        StockAbutment,
        ModelAnalog,
        PostAndCore,
        Sleeve,
        Fixation,
        SurgicalKit,
        DrillProtocol,
    }
}
