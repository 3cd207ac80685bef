// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ObjectPartInfo.
namespace DentalBaseDotNet;

public partial class ObjectPartInfo
{
}
