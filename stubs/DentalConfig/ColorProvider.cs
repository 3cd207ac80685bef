// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ColorProvider.
namespace DentalConfig;

public partial class ColorProvider
{
}
