// Part F. Stand-in for the maker's EnumerableExtensions assembly, type EnumerableExtensions.IJawMovementControl.
namespace EnumerableExtensions;

public partial class IJawMovementControl
{
}
