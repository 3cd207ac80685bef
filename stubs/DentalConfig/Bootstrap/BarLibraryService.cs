// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Bootstrap.BarLibraryService.
namespace DentalConfig.Bootstrap;

public partial class BarLibraryService
{
}
