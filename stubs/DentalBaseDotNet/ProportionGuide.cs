// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ProportionGuide.
namespace DentalBaseDotNet;

public partial class ProportionGuide
{
}
