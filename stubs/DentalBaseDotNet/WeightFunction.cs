// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.WeightFunction.
namespace DentalBaseDotNet;

public partial struct WeightFunction
{
}
