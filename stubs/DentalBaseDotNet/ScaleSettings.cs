// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ScaleSettings: layout and colours of the millimetre scale and grid the viewer draws.
using System.Drawing;

namespace DentalBaseDotNet;

[Serializable]
public partial class ScaleSettings
{
    public ScaleSettings() { }
    public ScaleSettings(ScaleSettings other) { if (other != null) CopyFrom(other); }

    public bool Enabled { get; set; }
    public bool GridEnabled { get; set; }
    public bool DrawInForeground { get; set; }
    public bool AutoLayout { get; set; } = true;
    public int VerticalAutoLayoutOffset { get; set; }
    // Pixel position of the scale on the screen (x from the left, y from the top).
    public Vec3 ScalePosition { get; set; } = new Vec3(20, 20, 0);
    // Pixel position the grid lines start from.
    public Vec3 GridOrigin { get; set; } = Vec3.Zero;
    // 0 = derive from the current zoom.
    public double HorizontalPixelPerMm { get; set; }
    public double VerticalPixelPerMm { get; set; }
    public double MaxScaleWidth { get; set; } = 200;
    public double MaxScaleHeight { get; set; } = 200;
    public double CmTickHeightInPixel { get; set; } = 12;
    public double HalfCmTickHeightInPixel { get; set; } = 9;
    public double MmTickHeightInPixel { get; set; } = 5;
    public double MinSpacingBetweenMmLinesInPixel { get; set; } = 4;
    public double GridLineThickness { get; set; } = 1;
    public double GridCMLineThickness { get; set; } = 2;
    public double ScaleLineBorderWidth { get; set; } = 1;
    public double ScaleLineThickness { get; set; } = 2;
    public double FontSize { get; set; } = 10;
    public Color ScaleForegroundColor { get; set; } = Color.White;
    public Color ScaleBackgroundColor { get; set; } = Color.Black;
    public Color GridColor { get; set; } = Color.White;
    public Color GridCMColor { get; set; } = Color.White;

    private void CopyFrom(ScaleSettings o)
    {
        foreach (var p in typeof(ScaleSettings).GetProperties())
            if (p.CanRead && p.CanWrite) p.SetValue(this, p.GetValue(o));
    }
}
