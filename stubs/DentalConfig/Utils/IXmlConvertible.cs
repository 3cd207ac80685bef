// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.IXmlConvertible.
namespace DentalConfig.Utils;

// A setting value that writes itself as XML.
public partial interface IXmlConvertible
{
    bool IsConvertible { get; }
    XmlConvertibleWriteType WriteType { get; }
    string GetObjectAsXML();
    void WriteObjectInNode(System.Xml.XmlElement xmlElement);
}
