// Part H. Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.ICADWindow.
namespace DentalGUIHelper;

public partial interface ICADWindow
{
}
