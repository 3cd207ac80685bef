// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ColorDefinition: a named colour with optional lighting override settings (HTML colour strings, factors 0..1).
using System.Drawing;
using System.Xml.Serialization;

namespace DentalConfig;

[Serializable]
public partial class ColorDefinition
{
    public ColorDefinition() { }

    [XmlIgnore] public Color TypeColor { get; set; }
    [XmlAttribute("Color")] public string TypeColorHtml { get => ColorTranslator.ToHtml(TypeColor); set => TypeColor = string.IsNullOrEmpty(value) ? Color.Empty : ColorTranslator.FromHtml(value); }
    // 0: no override, 1: override for textured/2D coloured meshes only, 2: always.
    public int LigthingOverrideMode { get; set; }
    public string LightingOverrideColorDiffuse { get; set; }
    public string LightingOverrideColorSpecular { get; set; }
    public string LightingOverrideColorAmbient { get; set; }
    public double LightingOverrideDiffuse { get; set; } = -1;
    public double LightingOverrideSpecular { get; set; } = -1;
    public double LightingOverrideAmbient { get; set; } = -1;
    public double LightingOverrideShine { get; set; } = -1;
    public string ColorSceneAmbient { get; set; }
    public string TextureLightingOverrideSettingsBaseType { get; set; }
    public bool? TextureWhiteMode { get; set; }
}
