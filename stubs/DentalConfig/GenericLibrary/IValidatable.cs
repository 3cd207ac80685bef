// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IValidatable.
namespace DentalConfig.GenericLibrary;

public partial interface IValidatable
{
}
