// Part B. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ScaleSettings.
namespace DentalBaseDotNet;

public partial class ScaleSettings
{
}
