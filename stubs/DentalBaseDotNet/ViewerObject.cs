// Part D. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewerObject.
namespace DentalBaseDotNet;

public partial class ViewerObject
{
}
