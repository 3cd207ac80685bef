// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Light: a viewer light (direction and material).
using DentalBaseDotNet;

namespace DentalConfig;

public partial class Light
{
    public Vec3 Direction { get; set; }
    public RenderMaterial Material { get; set; }

    // A grey of the given intensity (0..1, clamped).
    public static System.Drawing.Color LightColorFromDouble(double intensity)
    {
        var v = (int)Math.Round(Math.Max(0.0, Math.Min(1.0, intensity)) * 255.0);
        return System.Drawing.Color.FromArgb(255, v, v, v);
    }
}
