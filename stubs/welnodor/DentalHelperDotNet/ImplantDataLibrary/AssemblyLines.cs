// Stand-in for the maker's welnodor assembly, type welnodor.DentalHelperDotNet.ImplantDataLibrary.AssemblyLines.
namespace welnodor.DentalHelperDotNet.ImplantDataLibrary;

public partial class AssemblyLines
{
}
