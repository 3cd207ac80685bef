// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.MultiMessageBox.
namespace DentalConfig;

public partial class MultiMessageBox
{
}
