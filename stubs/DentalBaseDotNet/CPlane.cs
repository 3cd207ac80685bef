// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.CPlane.
namespace DentalBaseDotNet;

public partial struct CPlane
{
}
