// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ArticulatorSettingsXML: articulator definitions read from XML.
using System.Xml.Serialization;

namespace DentalBaseDotNet;

[Serializable]
[XmlRoot("articulators")]
public partial class ArticulatorSettingsXML
{
}
