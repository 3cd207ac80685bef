// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ProportionGuide+Line: one guide line at Distance from the midline.
namespace DentalBaseDotNet;

public partial class ProportionGuide
{
    [Serializable]
    public partial class Line
    {
        public double Distance { get; set; }
        public Line() { }
        public Line(double distance) { Distance = distance; }
    }
}
