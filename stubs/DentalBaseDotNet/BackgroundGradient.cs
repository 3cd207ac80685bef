// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.BackgroundGradient: the two colours and layout of the viewer's background gradient.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DentalBaseDotNet;

[Serializable]
public partial class BackgroundGradient
{
    public BackgroundGradient(Color colorTop, Color colorBottom, double angle, double beginTop, double beginBottom)
    {
        ColorTop = colorTop; ColorBottom = colorBottom; Angle = angle; BeginTop = beginTop; BeginBottom = beginBottom;
    }

    public Color ColorTop { get; set; }
    public Color ColorBottom { get; set; }
    // Angle of the gradient in degrees (0 = top to bottom).
    public double Angle { get; set; }
    // Where the gradient starts and ends, as fractions (0..1) of the control height from the top and from the bottom.
    public double BeginTop { get; set; }
    public double BeginBottom { get; set; }

    public void Fill(Graphics g, Rectangle area)
    {
        if (area.Width <= 0 || area.Height <= 0) return;
        using var brush = new LinearGradientBrush(area, ColorTop, ColorBottom, (float)(90 + Angle));
        float a = (float)Math.Max(0, Math.Min(1, BeginTop)), b = (float)Math.Max(0, Math.Min(1, 1 - BeginBottom));
        if (a > 0 && b < 1 && b > a) brush.Blend = new Blend { Factors = new[] { 0f, 0f, 1f, 1f }, Positions = new[] { 0f, a, b, 1f } };
        g.FillRectangle(brush, area);
    }
}
