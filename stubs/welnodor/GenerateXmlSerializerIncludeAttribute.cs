// Stand-in for the maker's welnodor assembly, type welnodor.GenerateXmlSerializerIncludeAttribute.
namespace welnodor;

// Marks a type for which an XmlSerializer is prepared ahead (the serializer set is built from the marked types).
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
public partial class GenerateXmlSerializerIncludeAttribute : Attribute
{
}
