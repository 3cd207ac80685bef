// Part H. Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.SaveFileDialog.
namespace DentalGUIHelper;

public partial class SaveFileDialog
{
}
