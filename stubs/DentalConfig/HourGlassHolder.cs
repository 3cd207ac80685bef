// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.HourGlassHolder.
namespace DentalConfig;

public partial class HourGlassHolder
{
}
