// Part A. Stand-in for the maker's DentalConfig assembly, type DentalConfig.BoundingBox.
namespace DentalConfig;

public partial class BoundingBox
{
}
