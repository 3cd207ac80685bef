// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ProportionGuide: a named set of guide lines at distances from the midline.
namespace DentalBaseDotNet;

[Serializable]
public partial class ProportionGuide
{
    public string Name { get; set; }
    public List<Line> Lines { get; set; } = new List<Line>();
}
