// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.RangeImageObject.
namespace DentalBaseDotNet;

public partial class RangeImageObject
{
}
