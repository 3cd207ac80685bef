// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.DataExchange (data handed over by other programs).
namespace DentalConfig.Utils;

public static partial class DataExchange
{
}
