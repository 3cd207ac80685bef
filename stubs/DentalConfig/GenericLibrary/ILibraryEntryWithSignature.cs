// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ILibraryEntryWithSignature.
namespace DentalConfig.GenericLibrary;

public partial interface ILibraryEntryWithSignature
{
}
