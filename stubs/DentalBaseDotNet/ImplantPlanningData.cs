// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ImplantPlanningData.
namespace DentalBaseDotNet;

public partial class ImplantPlanningData
{
}
