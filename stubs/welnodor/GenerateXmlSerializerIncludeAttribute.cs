// Part F. Stand-in for the maker's welnodor assembly, type welnodor.GenerateXmlSerializerIncludeAttribute.
namespace welnodor;

public partial class GenerateXmlSerializerIncludeAttribute : Attribute
{
}
