// Part H. Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.SolverenNotification.
namespace DentalGUIHelper;

public partial class SolverenNotification
{
}
