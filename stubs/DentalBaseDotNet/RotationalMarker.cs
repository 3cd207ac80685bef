// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.RotationalMarker.
namespace DentalBaseDotNet;

public partial class RotationalMarker
{
}
