// Stand-in for the maker's DentalConfig assembly, type DentalConfig.DentalConfig (src calls DentalConfig.DentalConfig.I18nProvider.GetToothNumberForDisplay).
namespace DentalConfig;

public partial class DentalConfig
{
    // Static members of I18nProvider reach callers through this nested type.
    public class I18nProvider : global::DentalConfig.I18nProvider
    {
    }
}
