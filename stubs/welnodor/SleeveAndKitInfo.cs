// Stand-in for the maker's welnodor assembly, type welnodor.SleeveAndKitInfo.
namespace welnodor;

public partial class SleeveAndKitInfo
{
}
