// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IObjectToStringForSignature.
namespace DentalConfig.GenericLibrary;

// A type that gives the text the generic signature hashes for it.
public partial interface IObjectToStringForSignature
{
    string ObjectToStringForSignature();
}
