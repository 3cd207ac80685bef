using System.Drawing;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using EvreNor;

namespace DentalGUIHelper
{
    /// <summary>
    /// The host's colour provider for the CAD program (DentalGUIHelper.ColorProviderCAD), kept in this assembly because it implements
    /// this assembly's IColorProviderCAD: colour definitions and render materials by type string (usually a ToothPartType name).
    /// The table is filled by the host (SetColorDefinition / SetRenderMaterial / SetOpacity) or read from an XML file (Load).
    /// </summary>
    public class ColorProviderCAD : IColorProviderCAD
    {
        /// <summary>
        /// Suffixes of the keys that hold the selected and the freeform variant of a type.
        /// </summary>
        public const string SelectedSuffix = ".Selected";
        public const string FreeformSuffix = ".Freeform";
        /// <summary>
        /// Key of the definition whose colour marks selection for types without their own selected variant.
        /// </summary>
        public const string SelectedKey = "Selected";

        private readonly Dictionary<string, ColorDefinition> _definitions = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, RenderMaterial> _materials = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, float> _opacities = new(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new();

        /// <summary>
        /// One entry of a colour file.
        /// </summary>
        public class Entry
        {
            [XmlAttribute] public string Type { get; set; }
            public ColorDefinition Definition { get; set; }
            public RenderMaterial? Material { get; set; }
            public float? Opacity { get; set; }
        }

        [XmlRoot("ColorDefinitions")]
        public class EntryList
        {
            [XmlElement("Entry")] public List<Entry> Entries { get; set; } = new();
        }

        /// <summary>
        /// Adds the entries of an XML colour file (root ColorDefinitions, elements Entry); existing entries of the same type are replaced.
        /// </summary>
        public void Load(string fileName)
        {
            EntryList list;
            using (var stream = File.OpenRead(fileName))
                list = (EntryList)ConfigBase.GetXmlSerializer(typeof(EntryList)).Deserialize(stream);
            foreach (var e in list.Entries.Where(e => !string.IsNullOrEmpty(e.Type)))
            {
                if (e.Definition != null)
                    SetColorDefinition(e.Type, e.Definition);
                if (e.Material.HasValue)
                    SetRenderMaterial(e.Type, e.Material.Value);
                if (e.Opacity.HasValue)
                    SetOpacity(e.Type, e.Opacity.Value);
            }
        }

        public void SetColorDefinition(string typeString, ColorDefinition definition)
        {
            lock (_lock)
            {
                if (definition == null)
                    _definitions.Remove(typeString);
                else
                    _definitions[typeString] = definition;
            }
        }

        public void SetRenderMaterial(string typeString, RenderMaterial material)
        {
            lock (_lock)
                _materials[typeString] = material;
        }

        public void SetOpacity(string typeString, float opacity)
        {
            lock (_lock)
                _opacities[typeString] = opacity;
        }

        /// <summary>
        /// null when the type has no definition.
        /// </summary>
        public ColorDefinition GetColorDefinition(string typeString)
        {
            if (typeString == null)
                return null;
            lock (_lock)
                return _definitions.TryGetValue(typeString, out var d) ? d : null;
        }

        public bool TryGetColor(string typeString, ref Color color)
        {
            var d = GetColorDefinition(typeString);
            if (d == null)
                return false;
            color = d.TypeColor;
            return true;
        }

        /// <summary>
        /// Color.Empty when the type has no definition.
        /// </summary>
        public Color GetColor(string typeString) => GetColor(typeString, Color.Empty);

        public Color GetColor(string typeString, Color defaultColor)
        {
            var c = defaultColor;
            TryGetColor(typeString, ref c);
            return c;
        }

        public System.Windows.Media.Color GetColorWPF(string typeString)
        {
            var c = GetColor(typeString);
            return System.Windows.Media.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        /// <summary>
        /// The application's XAML resource of that key (a Color or SolidColorBrush) wins over the colour definition of the same key.
        /// </summary>
        public Color GetColorFromXamlOrConfig(string key, Color defaultColor)
            => TryGetXamlColor(key, out var c) ? c : GetColor(key, defaultColor);

        public Color GetColorFromXamlOrConfig(string xamlKey, string configKey)
            => TryGetXamlColor(xamlKey, out var c) ? c : GetColor(configKey);

        private static bool TryGetXamlColor(string key, out Color color)
        {
            color = Color.Empty;
            var app = System.Windows.Application.Current;
            if (app == null || key == null || !app.Dispatcher.CheckAccess())
                return false;
            System.Windows.Media.Color? wpf = app.TryFindResource(key) switch
            {
                System.Windows.Media.Color c => c,
                System.Windows.Media.SolidColorBrush b => b.Color,
                _ => null,
            };
            if (wpf == null)
                return false;
            color = Color.FromArgb(wpf.Value.A, wpf.Value.R, wpf.Value.G, wpf.Value.B);
            return true;
        }

        /// <summary>
        /// The opacity set for the type, else the alpha of its colour when that is not opaque; NaN when neither is set.
        /// </summary>
        private float GetDefinedOpacity(string typeString)
        {
            if (typeString == null)
                return float.NaN;
            lock (_lock)
            {
                if (_opacities.TryGetValue(typeString, out var o))
                    return o;
                if (_definitions.TryGetValue(typeString, out var d) && d.TypeColor.A < 255)
                    return d.TypeColor.A / 255f;
            }
            return float.NaN;
        }

        public float GetOpacity(string typeString, float defaultOpacity)
        {
            var o = GetDefinedOpacity(typeString);
            return float.IsNaN(o) ? defaultOpacity : o;
        }

        public float GetOpacity(string typeString) => GetOpacity(typeString, 1f);

        public float GetOpacity(ToothPartType type) => GetOpacity(type.ToString());

        public Color GetColorWithOpacity(string typeString, Color defaultColor)
        {
            var c = GetColor(typeString, defaultColor);
            var o = GetDefinedOpacity(typeString);
            return float.IsNaN(o) ? c : Color.FromArgb((int)Math.Round(Math.Max(0, Math.Min(1, o)) * 255), c.R, c.G, c.B);
        }

        /// <summary>
        /// Material of a colour: the default material with that colour as diffuse and a quarter of it as ambient.
        /// </summary>
        public RenderMaterial GetRenderMaterialForColor(Color color)
        {
            var m = RenderMaterial.Default;
            m.ColorDiffuse = Color.FromArgb(255, color.R, color.G, color.B);
            m.ColorAmbient = Color.FromArgb(255, color.R / 4, color.G / 4, color.B / 4);
            return m;
        }

        public RenderMaterial GetRenderMaterial(ColorDefinition colorDef)
            => colorDef == null ? RenderMaterial.Default : GetRenderMaterialForColor(colorDef.TypeColor);

        public bool TryGetRenderMaterial(string typeString, ref RenderMaterial rm)
        {
            if (typeString == null)
                return false;
            lock (_lock)
            {
                if (_materials.TryGetValue(typeString, out var m))
                {
                    rm = m;
                    return true;
                }
            }
            var d = GetColorDefinition(typeString);
            if (d == null)
                return false;
            rm = GetRenderMaterial(d);
            return true;
        }

        public bool TryGetRenderMaterial(string typeString, ref RenderMaterial rm, ref double opacity)
        {
            if (!TryGetRenderMaterial(typeString, ref rm))
                return false;
            var o = GetDefinedOpacity(typeString);
            if (!float.IsNaN(o))
                opacity = o;
            return true;
        }

        /// <summary>
        /// The type's material; the default material when the type is unknown.
        /// </summary>
        public RenderMaterial GetRenderMaterial(string typeString)
        {
            var rm = RenderMaterial.Default;
            TryGetRenderMaterial(typeString, ref rm);
            return rm;
        }

        public RenderMaterial GetRenderMaterial(ToothPartType type) => GetRenderMaterial(type.ToString());

        public RenderMaterial GetRenderMaterialAndOpacity(string typeString, out double out_opacityOrNaNIfUndefined)
        {
            out_opacityOrNaNIfUndefined = GetDefinedOpacity(typeString);
            return GetRenderMaterial(typeString);
        }

        /// <summary>
        /// Colour of the type's selected variant, else of the general selection definition; null when neither exists.
        /// </summary>
        public Color? GetSelectedRenderColor(string typeString)
        {
            var d = GetColorDefinition(typeString + SelectedSuffix) ?? GetColorDefinition(SelectedKey);
            return d?.TypeColor;
        }

        /// <summary>
        /// The type's selected variant when defined, else its material blended halfway to the selection colour, else its material.
        /// </summary>
        public RenderMaterial GetSelectedRenderMaterial(string type)
        {
            var rm = RenderMaterial.Default;
            if (TryGetRenderMaterial(type + SelectedSuffix, ref rm))
                return rm;
            var material = GetRenderMaterial(type);
            var selected = GetColorDefinition(SelectedKey);
            return selected == null ? material : RenderMaterial.interpolate(material, GetRenderMaterial(selected), 0.5);
        }

        public RenderMaterial GetSelectedRenderMaterial(ToothPartType type) => GetSelectedRenderMaterial(type.ToString());

        public RenderMaterial GetFreeformRenderMaterial(ToothPartType type) => GetFreeformRenderMaterial(type, null);

        /// <summary>
        /// The type's freeform variant when defined, else the current material, else the type's material.
        /// </summary>
        public RenderMaterial GetFreeformRenderMaterial(ToothPartType type, RenderMaterial? currentMaterialOrNull)
        {
            var rm = RenderMaterial.Default;
            if (TryGetRenderMaterial(type + FreeformSuffix, ref rm))
                return rm;
            return currentMaterialOrNull ?? GetRenderMaterial(type);
        }

        public float GetShine(string typeString) => (float)GetRenderMaterial(typeString).ColorShininess;

        public float GetShine(ToothPartType type) => GetShine(type.ToString());
    }
}

namespace EvreNor
{
    /// <summary>
    /// Callers in this assembly use out where IColorProviderCAD has ref; these forward to the ref forms (unset values start at the default).
    /// </summary>
    public static class ColorProviderCADOutExtensions
    {
        public static bool TryGetColor(this DentalGUIHelper.ColorProviderCAD provider, string typeString, out Color color)
        {
            color = Color.Empty;
            return provider.TryGetColor(typeString, ref color);
        }

        public static bool TryGetRenderMaterial(this DentalGUIHelper.ColorProviderCAD provider, string typeString, out RenderMaterial rm)
        {
            rm = RenderMaterial.Default;
            return provider.TryGetRenderMaterial(typeString, ref rm);
        }
    }
}
