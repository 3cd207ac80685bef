// Part ?. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Viewer.
namespace DentalBaseDotNet;

public partial class Viewer
{
}
