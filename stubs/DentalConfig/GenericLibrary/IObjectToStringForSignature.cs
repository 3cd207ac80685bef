// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IObjectToStringForSignature.
namespace DentalConfig.GenericLibrary;

public partial interface IObjectToStringForSignature
{
}
