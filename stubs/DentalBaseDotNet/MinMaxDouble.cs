// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MinMaxDouble.
namespace DentalBaseDotNet;

public partial class MinMaxDouble
{
}
