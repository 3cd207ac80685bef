// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.CloseHoleType.
namespace DentalConfig.Utils;

public partial class CloseHoleType
{
}
