// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IGenericLibraryBase.
namespace DentalConfig.GenericLibrary;

public partial interface IGenericLibraryBase
{
}
