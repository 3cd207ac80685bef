// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.RenderMaterial: the lighting material of a viewer object or light (a value type).
using System.Drawing;

namespace DentalBaseDotNet;

[Serializable]
public partial struct RenderMaterial : IEquatable<RenderMaterial>
{
    public Color ColorAmbient { get; set; }
    public Color ColorDiffuse { get; set; }
    public Color ColorSpecular { get; set; }
    public Color ColorSceneAmbient { get; set; }
    public double ColorShininess { get; set; }
    public double BackSideColorScaling { get; set; }
    public bool WhiteWithVertexColoring { get; set; }

    public static RenderMaterial Default => new()
    {
        ColorAmbient = Color.FromArgb(51, 51, 51),
        ColorDiffuse = Color.FromArgb(204, 204, 204),
        ColorSpecular = Color.FromArgb(77, 77, 77),
        ColorSceneAmbient = Color.FromArgb(51, 51, 51),
        ColorShininess = 20,
        BackSideColorScaling = 0.5,
    };

    // Linear blend: t = 0 gives a, t = 1 gives b.
    public static RenderMaterial interpolate(RenderMaterial a, RenderMaterial b, double t) => new()
    {
        ColorAmbient = Lerp(a.ColorAmbient, b.ColorAmbient, t),
        ColorDiffuse = Lerp(a.ColorDiffuse, b.ColorDiffuse, t),
        ColorSpecular = Lerp(a.ColorSpecular, b.ColorSpecular, t),
        ColorSceneAmbient = Lerp(a.ColorSceneAmbient, b.ColorSceneAmbient, t),
        ColorShininess = a.ColorShininess + (b.ColorShininess - a.ColorShininess) * t,
        BackSideColorScaling = a.BackSideColorScaling + (b.BackSideColorScaling - a.BackSideColorScaling) * t,
        WhiteWithVertexColoring = t < 0.5 ? a.WhiteWithVertexColoring : b.WhiteWithVertexColoring,
    };

    private static Color Lerp(Color a, Color b, double t)
    {
        int L(int x, int y) => Math.Max(0, Math.Min(255, (int)Math.Round(x + (y - x) * t)));
        return Color.FromArgb(L(a.A, b.A), L(a.R, b.R), L(a.G, b.G), L(a.B, b.B));
    }

    public bool Equals(RenderMaterial o) => ColorAmbient.ToArgb() == o.ColorAmbient.ToArgb() && ColorDiffuse.ToArgb() == o.ColorDiffuse.ToArgb()
        && ColorSpecular.ToArgb() == o.ColorSpecular.ToArgb() && ColorSceneAmbient.ToArgb() == o.ColorSceneAmbient.ToArgb()
        && ColorShininess == o.ColorShininess && BackSideColorScaling == o.BackSideColorScaling && WhiteWithVertexColoring == o.WhiteWithVertexColoring;
    public override bool Equals(object obj) => obj is RenderMaterial m && Equals(m);
    public override int GetHashCode() => (ColorDiffuse.ToArgb() * 397) ^ ColorAmbient.ToArgb() ^ ColorShininess.GetHashCode();
    public static bool operator ==(RenderMaterial a, RenderMaterial b) => a.Equals(b);
    public static bool operator !=(RenderMaterial a, RenderMaterial b) => !a.Equals(b);
}
