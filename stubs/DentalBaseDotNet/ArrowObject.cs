// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ArrowObject.
namespace DentalBaseDotNet;

public partial class ArrowObject
{
}
