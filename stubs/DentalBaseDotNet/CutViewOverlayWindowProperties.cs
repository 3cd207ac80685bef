// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.CutViewOverlayWindowProperties.
namespace DentalBaseDotNet;

public partial class CutViewOverlayWindowProperties
{
}
