// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IEvaluateClassMembersByGenericInfoSignature.
namespace DentalConfig.GenericLibrary;

public partial interface IEvaluateClassMembersByGenericInfoSignature
{
}
