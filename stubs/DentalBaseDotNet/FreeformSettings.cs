// Part B. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.FreeformSettings.
namespace DentalBaseDotNet;

public partial class FreeformSettings
{
}
