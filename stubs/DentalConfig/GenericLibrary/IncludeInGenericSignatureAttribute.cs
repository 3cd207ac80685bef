// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IncludeInGenericSignatureAttribute.
namespace DentalConfig.GenericLibrary;

public partial class IncludeInGenericSignatureAttribute : Attribute
{
}
