// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.BoxObject.
namespace DentalBaseDotNet;

public partial class BoxObject
{
}
