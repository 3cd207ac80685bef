// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IFilteredLibrary.
namespace DentalConfig.GenericLibrary;

public partial interface IFilteredLibrary
{
}
