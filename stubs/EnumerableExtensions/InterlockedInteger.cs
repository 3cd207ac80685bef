// Part F. Stand-in for the maker's EnumerableExtensions assembly, type EnumerableExtensions.InterlockedInteger.
namespace EnumerableExtensions;

public partial class InterlockedInteger
{
}
