// Part C. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ViewerMouseEventArgs.
namespace DentalBaseDotNet;

public partial class ViewerMouseEventArgs
{
}
