// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.BuildInfo.
namespace DentalConfig;

public partial class BuildInfo
{
}
