// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ProportionGuide+Line.
namespace DentalBaseDotNet;

public partial class ProportionGuide
{
    public partial class Line
    {
    }
}
