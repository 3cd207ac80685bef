// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.PositionProperty.
namespace DentalConfig;

public partial class PositionProperty
{
}
