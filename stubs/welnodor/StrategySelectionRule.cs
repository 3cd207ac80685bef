// Stand-in for the maker's welnodor assembly, type welnodor.StrategySelectionRule.
namespace welnodor;

public partial class StrategySelectionRule
{
}
