// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ColorUtil.
namespace DentalConfig.Utils;

public partial class ColorUtil
{
}
