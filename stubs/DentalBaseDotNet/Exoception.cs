// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Exoception.
namespace DentalBaseDotNet;

public partial class Exoception
{
}
