// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IInfoSignature.
namespace DentalConfig.GenericLibrary;

public partial interface IInfoSignature
{
}
