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

    [XmlAttribute]
    public string Language { get; set; }

    [XmlElement("Entry")]
    public List<Entry> Entries { get; set; } = new();

    public static TranslationContainer Load(string fileName)
    {
        using var stream = File.OpenRead(fileName);
        return (TranslationContainer)new XmlSerializer(typeof(TranslationContainer)).Deserialize(stream);
    }

    public int ApplyTo(I18nProvider provider)
    {
        int count = 0;
        foreach (var entry in Entries.Where(e => !string.IsNullOrEmpty(e.Key)))
        {
            provider.Set(entry.Key, entry.Text ?? string.Empty);
            count++;
        }
        return count;
    }
}
