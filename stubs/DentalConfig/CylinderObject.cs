// Part D. Stand-in for the maker's DentalConfig assembly, type DentalConfig.CylinderObject.
namespace DentalConfig;

public partial class CylinderObject
{
}
