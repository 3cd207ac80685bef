// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Ray.
namespace DentalBaseDotNet;

public partial class Ray
{
}
