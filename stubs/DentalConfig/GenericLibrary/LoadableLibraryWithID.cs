// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.LoadableLibraryWithID.
namespace DentalConfig.GenericLibrary;

// A library that is loaded from one file and identified by an ID.
public abstract partial class LoadableLibraryWithID : ILibraryFileLoadedFromDisk
{
    public LibraryFileLoadedFromDisk LoadedFromFileInfo { get; set; }
}
