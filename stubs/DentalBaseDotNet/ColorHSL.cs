// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ColorHSL.
namespace DentalBaseDotNet;

public partial class ColorHSL
{
}
