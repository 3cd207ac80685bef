// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ArrowObject: an arrow from Start to End (world); its mesh is a shaft cylinder and a head cone.
namespace DentalBaseDotNet;

[Serializable]
public partial class ArrowObject : ViewerObject
{
    private Vec3 _start, _end;
    private double _bodyHeadLengthRatio = 0.8, _bodyRadiusToLengthRatio = 0.02;

    public ArrowObject(Viewer viewer, LineSegment segment) : this(viewer, segment?.Start ?? Vec3.Zero, segment?.End ?? Vec3.Zero) { }
    public ArrowObject(Viewer viewer, Vec3 start, Vec3 end) : base(viewer) { Type = ViewerObjectType.Arrow; _start = start; _end = end; Rebuild(); }

    public Vec3 Start { get => _start; set { _start = value; Rebuild(); } }
    public Vec3 End { get => _end; set { _end = value; Rebuild(); } }
    // Share of the length taken by the shaft.
    public double BodyHeadLengthRatio { get => _bodyHeadLengthRatio; set { _bodyHeadLengthRatio = value; Rebuild(); } }
    public double BodyRadiusToLengthRatio { get => _bodyRadiusToLengthRatio; set { _bodyRadiusToLengthRatio = value; Rebuild(); } }
    public bool DepthBufferEnabled { get; set; } = true;

    private void Rebuild()
    {
        MatrixToWorld = Matrix4.Identity;
        var dir = _end - _start; double len = dir.Length;
        if (len <= 0 || dir.isNaN_Or_Infinity) { ClearMesh(); return; }
        SetMesh(Array.Empty<Vec3>(), Array.Empty<int>());
        AppendArrow(this, _start, _end, len * _bodyRadiusToLengthRatio, _bodyHeadLengthRatio);
    }

    // Appends shaft (cylinder) and head (cone) from start to end to the object's mesh (local coordinates).
    internal static void AppendArrow(ViewerObject vo, Vec3 start, Vec3 end, double shaftRadius, double shaftShare, int slices = 16)
    {
        var dir = end - start; double len = dir.Length;
        if (len <= 0) return;
        var a = dir / len;
        double shaftLen = len * Math.Max(0, Math.Min(1, shaftShare));
        if (shaftLen > 0)
        {
            var cyl = MeshFactoryDotNet.CylinderMesh(start + a * (shaftLen / 2), a, shaftRadius, shaftLen, slices);
            vo.AppendMesh(cyl.Vertices, cyl.Triangles);
        }
        var plane = new CPlane(a, 0.0);
        Vec3 u = plane.BasisVector0, v = a.Cross(u);
        var head = new List<Vec3>(); var tris = new List<int>();
        var baseC = start + a * shaftLen; double r = shaftRadius * 2.5;
        head.Add(end); head.Add(baseC);
        for (int i = 0; i < slices; i++) { double phi = 2 * Math.PI * i / slices; head.Add(baseC + (u * Math.Cos(phi) + v * Math.Sin(phi)) * r); }
        for (int i = 0; i < slices; i++)
        {
            int p = 2 + i, q = 2 + (i + 1) % slices;
            tris.AddRange(new[] { 0, p, q }); tris.AddRange(new[] { 1, q, p });
        }
        vo.AppendMesh(head, tris);
    }
}
