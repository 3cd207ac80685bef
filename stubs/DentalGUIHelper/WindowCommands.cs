// Part H. Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.WindowCommands.
namespace DentalGUIHelper;

public partial class WindowCommands
{
}
