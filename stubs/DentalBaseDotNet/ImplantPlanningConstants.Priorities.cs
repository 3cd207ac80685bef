// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ImplantPlanningConstants+Priorities.
namespace DentalBaseDotNet;

public partial class ImplantPlanningConstants
{
    public enum Priorities
    {
    }
}
