// Part E. Stand-in for the maker's Teeth assembly, type Teeth.ToothSorter.
namespace Teeth;

public partial class ToothSorter
{
}
