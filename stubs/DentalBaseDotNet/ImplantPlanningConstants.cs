// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ImplantPlanningConstants.
namespace DentalBaseDotNet;

public partial class ImplantPlanningConstants
{
}
