// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Triangle.
namespace DentalBaseDotNet;

public partial class Triangle
{
}
