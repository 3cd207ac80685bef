// Part H. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ApplicationSettingsProviderBase.
namespace DentalConfig;

public partial class ApplicationSettingsProviderBase
{
}
