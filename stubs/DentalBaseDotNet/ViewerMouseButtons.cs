// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewerMouseButtons.
namespace DentalBaseDotNet;

public enum ViewerMouseButtons
{
}
