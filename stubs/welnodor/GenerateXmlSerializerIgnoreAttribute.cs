// Stand-in for the maker's welnodor assembly, type welnodor.GenerateXmlSerializerIgnoreAttribute.
namespace welnodor;

// Keeps a type out of the ahead-prepared XmlSerializer set.
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
public partial class GenerateXmlSerializerIgnoreAttribute : Attribute
{
}
