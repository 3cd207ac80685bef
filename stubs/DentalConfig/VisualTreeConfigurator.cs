// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.VisualTreeConfigurator.
namespace DentalConfig;

public partial class VisualTreeConfigurator
{
}
