// Part F. Stand-in for the maker's welnodor assembly, type welnodor.GenerateXmlSerializerIgnoreAttribute.
namespace welnodor;

public partial class GenerateXmlSerializerIgnoreAttribute : Attribute
{
}
