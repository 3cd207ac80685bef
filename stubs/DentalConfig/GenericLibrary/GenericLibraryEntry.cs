// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.GenericLibraryEntry`1.
namespace DentalConfig.GenericLibrary;

public partial class GenericLibraryEntry<T>
{
}
