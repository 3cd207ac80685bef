// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.LibraryFileLoadedFromDisk.
namespace DentalConfig.GenericLibrary;

public partial class LibraryFileLoadedFromDisk
{
}
