// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewerMouseButtons: mouse buttons (combinable) bound to viewer actions.
namespace DentalBaseDotNet;

[Flags]
public enum ViewerMouseButtons
{
    NoButtonsUsed = 0,
    Left = 1,
    Right = 2,
    Center = 4,
    Shift = 8,
}
