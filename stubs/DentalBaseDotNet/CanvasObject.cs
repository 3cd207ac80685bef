// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.CanvasObject: a drawing list of 3D lines and balls (kept, not drawn).
using System.Drawing;

namespace DentalBaseDotNet;

[Serializable]
public partial class CanvasObject : ViewerObject
{
    [Serializable] public sealed class CanvasLine { public Vec3 From, To; public Color Color; public double Thickness; }
    [Serializable] public sealed class CanvasBall { public Vec3 Center; public double Radius; public Color Color; }

    private readonly List<CanvasLine> _lines = new();
    private readonly List<CanvasBall> _balls = new();
    public CanvasObject(Viewer viewer) : base(viewer) { Type = ViewerObjectType.Canvas; }

    private bool DrawZTop { get; set; }
    public void AddLine(Vec3 from, Vec3 to, Color color, double thickness) => _lines.Add(new CanvasLine { From = from, To = to, Color = color, Thickness = thickness });
    public void AddBall(Vec3 center, double radius, Color color) => _balls.Add(new CanvasBall { Center = center, Radius = radius, Color = color });
    public void Clear() { _lines.Clear(); _balls.Clear(); }
    public void SetDrawZTop(bool onTop) => DrawZTop = onTop;
}
