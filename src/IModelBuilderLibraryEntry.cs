/*
 * Contract for model builder library entries, exposing a keyword that XML serialization skips.
 */
using System.Xml.Serialization;

namespace EvreNor
{
    [welnodor.GenerateXmlSerializerIncludeAttribute]
    public interface IModelBuilderLibraryEntry
    {
        [XmlIgnore]
        string Keyword { get; }
    }
}
