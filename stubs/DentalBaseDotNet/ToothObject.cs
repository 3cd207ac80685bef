// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ToothObject.
namespace DentalBaseDotNet;

public partial class ToothObject
{
}
