// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.PolyLine.
namespace DentalBaseDotNet;

public partial class PolyLine
{
}
