// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ListUtils.
namespace DentalConfig;

public partial class ListUtils
{
}
