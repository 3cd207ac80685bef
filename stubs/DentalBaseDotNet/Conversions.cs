// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Conversions.
namespace DentalBaseDotNet;

public partial class Conversions
{
}
