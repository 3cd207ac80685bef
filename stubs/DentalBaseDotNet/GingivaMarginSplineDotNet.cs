// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.GingivaMarginSplineDotNet.
namespace DentalBaseDotNet;

public partial class GingivaMarginSplineDotNet
{
}
