// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ColorHSL: a colour as hue (degrees), saturation, luminosity (0..1) and alpha.
namespace DentalBaseDotNet;

public partial class ColorHSL
{
    public double Hue { get; set; }
    public double Saturation { get; set; }
    public double Luminosity { get; set; }
    public byte Alpha { get; set; } = 255;

    public ColorHSL() : this(System.Drawing.Color.White) { }
    public ColorHSL(double hue, double saturation, double luminosity, byte alpha = 255) { Hue = hue; Saturation = saturation; Luminosity = luminosity; Alpha = alpha; }
    public ColorHSL(System.Drawing.Color c)
    {
        double r = c.R / 255.0, g = c.G / 255.0, b = c.B / 255.0;
        double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min;
        Luminosity = (max + min) / 2;
        Saturation = d == 0 ? 0 : d / (1 - Math.Abs(2 * Luminosity - 1));
        double h = d == 0 ? 0 : max == r ? ((g - b) / d) % 6 : max == g ? (b - r) / d + 2 : (r - g) / d + 4;
        Hue = (h * 60 + 360) % 360;
        Alpha = c.A;
    }

    public System.Drawing.Color ToColor()
    {
        double l = Math.Max(0, Math.Min(1, Luminosity)), s = Math.Max(0, Math.Min(1, Saturation));
        double c = (1 - Math.Abs(2 * l - 1)) * s, hp = ((Hue % 360) + 360) % 360 / 60.0, x = c * (1 - Math.Abs(hp % 2 - 1)), m = l - c / 2;
        double r, g, b;
        if (hp < 1) (r, g, b) = (c, x, 0); else if (hp < 2) (r, g, b) = (x, c, 0); else if (hp < 3) (r, g, b) = (0, c, x);
        else if (hp < 4) (r, g, b) = (0, x, c); else if (hp < 5) (r, g, b) = (x, 0, c); else (r, g, b) = (c, 0, x);
        int B(double v) => Math.Max(0, Math.Min(255, (int)Math.Round((v + m) * 255)));
        return System.Drawing.Color.FromArgb(Alpha, B(r), B(g), B(b));
    }

    public static implicit operator System.Drawing.Color(ColorHSL c) => c?.ToColor() ?? System.Drawing.Color.Empty;
    public static implicit operator ColorHSL(System.Drawing.Color c) => new ColorHSL(c);
}
