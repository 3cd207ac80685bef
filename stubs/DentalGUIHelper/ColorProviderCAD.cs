// Part H. Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.ColorProviderCAD.
namespace DentalGUIHelper;

public partial class ColorProviderCAD
{
}
