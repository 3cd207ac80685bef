// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ABox3.
namespace DentalBaseDotNet;

public partial class ABox3
{
}
