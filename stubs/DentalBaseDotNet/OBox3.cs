// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OBox3.
namespace DentalBaseDotNet;

public partial class OBox3
{
}
