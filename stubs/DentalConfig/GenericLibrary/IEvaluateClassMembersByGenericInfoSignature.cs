// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IEvaluateClassMembersByGenericInfoSignature.
namespace DentalConfig.GenericLibrary;

// Marks a type whose members (those with IncludeInGenericSignature) are walked by the generic signature, instead of hashing its text.
public partial interface IEvaluateClassMembersByGenericInfoSignature
{
}
