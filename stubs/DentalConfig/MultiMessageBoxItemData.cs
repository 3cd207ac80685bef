// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.MultiMessageBoxItemData.
namespace DentalConfig;

public partial class MultiMessageBoxItemData
{
}
