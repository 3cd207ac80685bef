// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ApplicationMonitoring.
namespace DentalConfig;

public partial class ApplicationMonitoring
{
}
