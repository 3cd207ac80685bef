// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Ioc.solverenScanManager.
namespace DentalConfig.Ioc;

public partial class solverenScanManager
{
}
