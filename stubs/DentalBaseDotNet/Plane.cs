// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Plane.
namespace DentalBaseDotNet;

public partial class Plane
{
}
