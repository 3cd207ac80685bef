// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.XmlHelper.
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace DentalConfig.Utils;

public static partial class XmlHelper
{
    private static readonly ConcurrentDictionary<Type, XmlSerializer> _serializers = new ConcurrentDictionary<Type, XmlSerializer>();

    private static XmlSerializer SerializerFor(Type type) => _serializers.GetOrAdd(type, t => new XmlSerializer(t));

    public static OpResult<T> DeserializeFromXml<T>(string filename)
    {
        try
        {
            using (var stream = File.OpenRead(filename))
                return OpResult.FromSuccess((T)SerializerFor(typeof(T)).Deserialize(stream));
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException || ex is XmlException || ex is ArgumentException || ex is NotSupportedException)
        {
            return OpResult.FromError<T>(ex);
        }
    }

    // The object's XML element alone: no declaration, no namespace declarations.
    public static string SerializeToPlainXmlStringWithoutAnyHeader(object value)
    {
        if (value == null)
            return "";
        var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = false };
        var namespaces = new XmlSerializerNamespaces();
        namespaces.Add("", "");
        using (var text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
        {
            using (var writer = XmlWriter.Create(text, settings))
                SerializerFor(value.GetType()).Serialize(writer, value, namespaces);
            return text.ToString();
        }
    }

    // The items as one element named after the collection (its XmlRoot, else its type name), leaving out those skip is true for.
    public static string SerializeEnumerableToXml<T>(IEnumerable<T> items, Func<T, bool> skip = null)
    {
        var collectionType = items?.GetType() ?? typeof(List<T>);
        var rootName = collectionType.GetCustomAttribute<XmlRootAttribute>()?.ElementName;
        if (string.IsNullOrEmpty(rootName))
            rootName = collectionType.IsGenericType ? "ArrayOf" + typeof(T).Name : collectionType.Name;
        var root = new XElement(rootName);
        if (items != null)
        {
            foreach (var item in items)
            {
                if (skip != null && skip(item))
                    continue;
                if (item == null)
                    continue;
                root.Add(XElement.Parse(SerializeToPlainXmlStringWithoutAnyHeader(item)));
            }
        }
        return root.ToString(SaveOptions.DisableFormatting);
    }
}
