// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.SolverenMessageBox.
namespace DentalConfig;

public partial class SolverenMessageBox
{
}
