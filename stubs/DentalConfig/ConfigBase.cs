// Part H. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ConfigBase.
namespace DentalConfig;

public partial class ConfigBase
{
}
