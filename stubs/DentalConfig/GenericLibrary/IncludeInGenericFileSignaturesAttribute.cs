// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IncludeInGenericFileSignaturesAttribute.
namespace DentalConfig.GenericLibrary;

public partial class IncludeInGenericFileSignaturesAttribute : Attribute
{
}
