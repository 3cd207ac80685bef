// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.ILibraryEntryWithPartInfo.
namespace DentalConfig.TypeExtensions;

public partial interface ILibraryEntryWithPartInfo
{
}
