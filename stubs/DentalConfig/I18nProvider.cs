// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.I18nProvider.
namespace DentalConfig;

public partial class I18nProvider
{
}
