// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.FeatureEnabledCheckDelegate.
namespace DentalConfig;

public partial class FeatureEnabledCheckDelegate
{
}
