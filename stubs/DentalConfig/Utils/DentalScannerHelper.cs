// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.DentalScannerHelper.
namespace DentalConfig.Utils;

public partial class DentalScannerHelper
{
}
