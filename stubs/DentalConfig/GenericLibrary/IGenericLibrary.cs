// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IGenericLibrary`1.
namespace DentalConfig.GenericLibrary;

public partial interface IGenericLibrary<T>
{
}
