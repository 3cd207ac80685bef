// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Services.UI.IIconProvider.
namespace DentalConfig.Services.UI;

public partial interface IIconProvider
{
}
