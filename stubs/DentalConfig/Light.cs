// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Light.
namespace DentalConfig;

public partial class Light
{
}
