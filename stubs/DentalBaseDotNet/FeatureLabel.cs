// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.FeatureLabel.
namespace DentalBaseDotNet;

public enum FeatureLabel
{
}
