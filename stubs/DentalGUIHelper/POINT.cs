// Part H. Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.POINT.
namespace DentalGUIHelper;

public partial class POINT
{
}
