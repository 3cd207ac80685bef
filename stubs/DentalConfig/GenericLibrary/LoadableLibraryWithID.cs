// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.LoadableLibraryWithID.
namespace DentalConfig.GenericLibrary;

public partial class LoadableLibraryWithID
{
}
