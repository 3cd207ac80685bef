// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.DentalBaseNatives.
namespace DentalBaseDotNet;

public partial class DentalBaseNatives
{
}
