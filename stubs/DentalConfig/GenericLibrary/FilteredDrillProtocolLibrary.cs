// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.FilteredDrillProtocolLibrary.
namespace DentalConfig.GenericLibrary;

public partial class FilteredDrillProtocolLibrary
{
}
