// Stand-in for the maker's welnodor assembly, type welnodor.DentalHelperDotNet.ImplantDataLibrary.AssemblyLine.
namespace welnodor.DentalHelperDotNet.ImplantDataLibrary;

public partial class AssemblyLine
{
}
