// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.SupplierInfo.
namespace DentalConfig;

public partial class SupplierInfo
{
}
