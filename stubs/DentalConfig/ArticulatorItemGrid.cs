// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ArticulatorItemGrid.
namespace DentalConfig;

public partial class ArticulatorItemGrid
{
}
