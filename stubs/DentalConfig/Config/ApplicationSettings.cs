// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Config.ApplicationSettings.
namespace DentalConfig.Config;

public partial class ApplicationSettings
{
}
