using DentalConfig.GenericLibrary;

namespace EvreNor.SurgicalGuide;

/// <summary>
/// Drill protocols offered on a single level: the protocol itself.
/// </summary>
public partial class FilteredDrillProtocolLibrary : FilteredLibraryBase<DrillProtocol>
{
    public FilteredDrillProtocolLibrary(IGenericLibrary<DrillProtocol> libraryToFilter) : base(libraryToFilter)
    {
    }

    protected override KeywordAndDisplayInformation? DisplayInformationOfLevel(DrillProtocol protocol, int level)
        => level == 0 ? new KeywordAndDisplayInformation(protocol.DrillProtocolKeyword, protocol.DrillProtocolName) : null;
}
