// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.DentalConfig.
namespace DentalConfig;

public partial class DentalConfig
{
}
