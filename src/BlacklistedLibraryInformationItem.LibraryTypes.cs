// Kind of library reported in a BlacklistedLibraryInformationItem.
namespace EvreNor;

public partial class BlacklistedLibraryInformationItem
{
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
