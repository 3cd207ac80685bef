// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.FilteredLibraryBase`1.
namespace DentalConfig.GenericLibrary;

public partial class FilteredLibraryBase<T>
{
}
