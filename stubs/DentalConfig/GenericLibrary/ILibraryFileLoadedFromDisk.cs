// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ILibraryFileLoadedFromDisk.
namespace DentalConfig.GenericLibrary;

public partial interface ILibraryFileLoadedFromDisk
{
}
