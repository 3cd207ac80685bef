// Part H. Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.HourGlassHolder.
namespace DentalGUIHelper;

public partial class HourGlassHolder
{
}
