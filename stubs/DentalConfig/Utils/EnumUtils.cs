// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.EnumUtils.
namespace DentalConfig.Utils;

public partial class EnumUtils
{
}
