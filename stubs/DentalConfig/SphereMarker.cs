// Part D. Stand-in for the maker's DentalConfig assembly, type DentalConfig.SphereMarker.
namespace DentalConfig;

public partial class SphereMarker
{
}
