// Stand-in for the maker's DentalConfig assembly, type DentalConfig.SphereObject: a sphere marker at Location with Radius (optionally sized
// relative to the view, clamped between RadiusRelativeToViewMinimum/Maximum) and an optional caption; its mesh is a UV sphere.
using DentalBaseDotNet;

namespace DentalConfig;

[Serializable]
public partial class SphereObject : ViewerObject
{
    private double _radius;
    public SphereObject(Viewer viewer, Vec3 location, double radius, bool radiusRelativeToView) : base(viewer)
    {
        Type = ViewerObjectType.Sphere;
        RadiusRelativeToView = radiusRelativeToView;
        _radius = radius;
        Rebuild();
        Location = location;
    }
    public bool RadiusRelativeToView { get; set; }
    public double RadiusRelativeToViewMinimum { get; set; }
    public double RadiusRelativeToViewMaximum { get; set; } = double.MaxValue;
    public double Radius { get => _radius; set { if (_radius == value) return; _radius = value; Rebuild(); } }
    public string Text { get; set; }
    public double FontSize { get; set; } = 1;

    private void Rebuild()
    {
        double r = RadiusRelativeToView ? Math.Max(RadiusRelativeToViewMinimum, Math.Min(RadiusRelativeToViewMaximum, _radius)) : _radius;
        var (v, t) = SphereMesh(Math.Max(0, r), 12, 24);
        SetMesh(v, t);
    }

    // UV sphere around the origin (outward winding).
    private static (List<Vec3> vertices, List<int> triangles) SphereMesh(double radius, int stacks, int slices)
    {
        var v = new List<Vec3> { new Vec3(0, 0, radius) }; var t = new List<int>();
        for (int i = 1; i < stacks; i++)
        {
            double th = Math.PI * i / stacks;
            for (int j = 0; j < slices; j++) { double ph = 2 * Math.PI * j / slices; v.Add(new Vec3(radius * Math.Sin(th) * Math.Cos(ph), radius * Math.Sin(th) * Math.Sin(ph), radius * Math.Cos(th))); }
        }
        v.Add(new Vec3(0, 0, -radius));
        int south = v.Count - 1;
        int Ring(int i, int j) => 1 + (i - 1) * slices + (j % slices);
        for (int j = 0; j < slices; j++) t.AddRange(new[] { 0, Ring(1, j), Ring(1, j + 1) });
        for (int i = 1; i + 1 < stacks; i++)
            for (int j = 0; j < slices; j++)
            {
                t.AddRange(new[] { Ring(i, j), Ring(i + 1, j), Ring(i + 1, j + 1) });
                t.AddRange(new[] { Ring(i, j), Ring(i + 1, j + 1), Ring(i, j + 1) });
            }
        for (int j = 0; j < slices; j++) t.AddRange(new[] { south, Ring(stacks - 1, j + 1), Ring(stacks - 1, j) });
        return (v, t);
    }
}
