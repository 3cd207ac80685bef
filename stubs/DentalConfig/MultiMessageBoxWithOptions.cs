// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.MultiMessageBoxWithOptions.
namespace DentalConfig;

public partial class MultiMessageBoxWithOptions
{
}
