// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ColorUtil.
using System.Drawing;

namespace DentalConfig.Utils;

public static partial class ColorUtil
{
    // WCAG relative luminance of an sRGB colour.
    private static double RelativeLuminance(Color color)
    {
        static double Channel(int c)
        {
            var v = c / 255.0;
            return v <= 0.03928 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
        }
        return 0.2126 * Channel(color.R) + 0.7152 * Channel(color.G) + 0.0722 * Channel(color.B);
    }

    private static double ContrastRatio(Color a, Color b)
    {
        var la = RelativeLuminance(a);
        var lb = RelativeLuminance(b);
        return (Math.Max(la, lb) + 0.05) / (Math.Min(la, lb) + 0.05);
    }

    // The colour, moved towards white (dark background) or black (light background) just far enough to reach the contrast ratio
    // to the background; unchanged when it has it already. Alpha is kept.
    public static Color GetLuminanceAdjustedColorForBackground(Color background, Color color, double targetContrastRatio)
    {
        if (ContrastRatio(background, color) >= targetContrastRatio)
            return color;
        var towards = RelativeLuminance(background) < 0.18 ? Color.White : Color.Black;
        Color Mix(double t) => Color.FromArgb(color.A,
            (int)Math.Round(color.R + (towards.R - color.R) * t),
            (int)Math.Round(color.G + (towards.G - color.G) * t),
            (int)Math.Round(color.B + (towards.B - color.B) * t));
        if (ContrastRatio(background, Mix(1)) < targetContrastRatio)
            return Mix(1);
        double low = 0, high = 1;
        for (int i = 0; i < 20; i++)
        {
            var mid = (low + high) / 2;
            if (ContrastRatio(background, Mix(mid)) >= targetContrastRatio)
                high = mid;
            else
                low = mid;
        }
        return Mix(high);
    }
}
