// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.KeywordAttribute.
namespace DentalConfig.GenericLibrary;

public partial class KeywordAttribute : Attribute
{
}
