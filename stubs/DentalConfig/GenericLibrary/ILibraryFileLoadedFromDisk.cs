// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ILibraryFileLoadedFromDisk.
namespace DentalConfig.GenericLibrary;

// An object built from a library file; keeps the file as it was read.
public partial interface ILibraryFileLoadedFromDisk
{
    LibraryFileLoadedFromDisk LoadedFromFileInfo { get; }
}
