// Stand-in for the maker's DentalConfig assembly, type DentalConfig.RenderEffectSettings.TranslationContainer: a translation file (XML) of key/text entries.
using System.Xml.Serialization;

namespace DentalConfig.RenderEffectSettings;

[XmlRoot("TranslationContainer")]
public partial class TranslationContainer
{
}
