// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.FeatureLabelBackup.
namespace DentalBaseDotNet;

public partial class FeatureLabelBackup
{
}
