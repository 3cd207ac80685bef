// Part F. Stand-in for the maker's welnodor assembly, type welnodor.GenerateXmlSerializerIncludeAttribute.
namespace welnodor;

// Marks a type for which an XmlSerializer is prepared ahead (the serializer set is built from the marked types).
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
public partial class GenerateXmlSerializerIncludeAttribute : Attribute
{
    // The marked types of the given assemblies.
    public static IEnumerable<Type> MarkedTypes(params System.Reflection.Assembly[] assemblies)
        => (assemblies ?? new System.Reflection.Assembly[0]).SelectMany(SafeTypes)
            .Where(t => t.IsDefined(typeof(GenerateXmlSerializerIncludeAttribute), false) && !t.IsDefined(typeof(GenerateXmlSerializerIgnoreAttribute), false));

    private static IEnumerable<Type> SafeTypes(System.Reflection.Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (System.Reflection.ReflectionTypeLoadException ex)
        {
            return ex.Types.Where(t => t != null);
        }
    }
}
