// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.FilteredLibrary`1.
namespace DentalConfig.Utils;

public partial class FilteredLibrary<T>
{
}
