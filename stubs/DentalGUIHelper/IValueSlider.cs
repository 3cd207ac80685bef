// Part H. Stand-in for the maker's DentalGUIHelper assembly, type DentalGUIHelper.IValueSlider.
namespace DentalGUIHelper;

public partial interface IValueSlider
{
}
