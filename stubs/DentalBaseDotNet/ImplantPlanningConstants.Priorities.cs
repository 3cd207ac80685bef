// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ImplantPlanningConstants+Priorities: priority of a colour rule.
namespace DentalBaseDotNet;

public partial class ImplantPlanningConstants
{
    public enum Priorities
    {
        Default = 1,
        Minor = 100,
        Low = 200,
        Medium = 300,
        High = 400,
        VeryHigh = 500,
        RidiculousHigh = 600,
        LudicrousHigh = 700,
    }
}
