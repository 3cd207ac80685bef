// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IGenericLibraryBase.
namespace DentalConfig.GenericLibrary;

// A loaded library that can look up one of its items by identifier (null when it has none).
public partial interface IGenericLibraryBase
{
    object GetLibraryItemFromIdentifier(string identifier);
}
