// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Vec3.
namespace DentalBaseDotNet;

public partial struct Vec3
{
}
