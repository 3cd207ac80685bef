// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ArticulatorSettingsXML: articulator definitions read from XML.
using System.Xml.Serialization;

namespace DentalBaseDotNet;

[Serializable]
[XmlRoot("articulators")]
public partial class ArticulatorSettingsXML
{
    [XmlElement("articulator")]
    public List<articulator> articulators { get; set; } = new List<articulator>();

    public static ArticulatorSettingsXML Load(string fileName)
    {
        using var s = File.OpenRead(fileName);
        return (ArticulatorSettingsXML)new XmlSerializer(typeof(ArticulatorSettingsXML)).Deserialize(s);
    }
}
