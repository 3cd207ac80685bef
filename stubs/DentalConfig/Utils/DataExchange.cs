// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.DataExchange.
namespace DentalConfig.Utils;

public partial class DataExchange
{
}
