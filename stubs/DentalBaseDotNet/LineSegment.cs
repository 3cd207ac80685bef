// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.LineSegment.
namespace DentalBaseDotNet;

public partial class LineSegment
{
}
