// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Config.ColorParams.
namespace DentalConfig.Config;

public partial class ColorParams
{
}
