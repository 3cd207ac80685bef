// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ArticulatorItemOpen.
namespace DentalConfig;

public partial class ArticulatorItemOpen
{
}
