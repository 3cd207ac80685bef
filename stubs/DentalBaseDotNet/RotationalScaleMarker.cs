// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.RotationalScaleMarker.
namespace DentalBaseDotNet;

public partial class RotationalScaleMarker
{
}
