// Part B. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.BackgroundGradient.
namespace DentalBaseDotNet;

public partial class BackgroundGradient
{
}
