// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.IProstheticComponentTypeService.
namespace DentalConfig.Utils;

public partial interface IProstheticComponentTypeService
{
}
