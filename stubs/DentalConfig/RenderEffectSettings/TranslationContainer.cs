// Stand-in for the maker's DentalConfig assembly, type DentalConfig.RenderEffectSettings.TranslationContainer: a translation file (XML) of key/text entries.
using System.Xml.Serialization;

namespace DentalConfig.RenderEffectSettings;

[XmlRoot("TranslationContainer")]
public partial class TranslationContainer
{
    public class Entry
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlText]
        public string Text { get; set; }
    }

    [XmlElement("Entry")]
    public List<Entry> Entries { get; set; } = new();

}
