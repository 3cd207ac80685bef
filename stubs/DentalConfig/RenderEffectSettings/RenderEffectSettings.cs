// Stand-in for the maker's DentalConfig assembly, type DentalConfig.RenderEffectSettings.RenderEffectSettings: a render effect file (.renderEffect, XML)
// with named colour parameters. The shading itself belongs to the renderer, which is a stand-in.
using System.Drawing;
using System.Xml.Serialization;

namespace DentalConfig.RenderEffectSettings;

[XmlRoot("RenderEffectSettings")]
public partial class RenderEffectSettings
{
    public class ColorParameter
    {
        [XmlAttribute]
        public string ShortName { get; set; }

        // "#RRGGBB", "#AARRGGBB" or a colour name.
        [XmlAttribute]
        public string Value { get; set; }

        [XmlIgnore]
        public Color TypedValue
        {
            get => string.IsNullOrWhiteSpace(Value) ? Color.Empty : ColorTranslator.FromHtml(Value.Trim());
            set => Value = ColorProvider.GetColorHTML(value);
        }
    }

    [XmlArrayItem("ColorParameter")]
    public List<ColorParameter> ColorParameters { get; set; } = new();

    [XmlIgnore]
    public string FileName { get; private set; }

    // Null when the file is missing or is not a render effect file.
    public static RenderEffectSettings Load(string fileName)
    {
        if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
        {
            ErrorReporting.AddSessionEvent("RenderEffectSettings.LoadFileMissing(FileName=" + fileName + ")");
            return null;
        }
        try
        {
            using var stream = File.OpenRead(fileName);
            var settings = (RenderEffectSettings)new XmlSerializer(typeof(RenderEffectSettings)).Deserialize(stream);
            settings.FileName = fileName;
            settings.ColorParameters ??= new List<ColorParameter>();
            return settings;
        }
        catch (Exception ex)
        {
            ErrorReporting.AddSessionEvent("RenderEffectSettings.LoadFailed(FileName=" + fileName + ", Exception=" + ex.Message + ")");
            return null;
        }
    }
}
