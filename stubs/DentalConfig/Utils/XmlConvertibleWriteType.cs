// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.XmlConvertibleWriteType.
namespace DentalConfig.Utils;

// How an IXmlConvertible setting is written: as an XML string node, into a given node, or by the settings' own XML serialization.
public enum XmlConvertibleWriteType
{
    Node,
    InNode,
    SaveToXML,
}
