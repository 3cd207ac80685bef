// Part B. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.SplineCurveDrawingInterface.
namespace DentalBaseDotNet;

public partial class SplineCurveDrawingInterface
{
}
