// Part D. Stand-in for the maker's DentalConfig assembly, type DentalConfig.SphereObject.
namespace DentalConfig;

public partial class SphereObject
{
}
