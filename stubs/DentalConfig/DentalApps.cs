// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.DentalApps.
namespace DentalConfig;

public partial struct DentalApps
{
}
