// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.OBox3: an oriented box, Center plus three
// half-axis vectors (direction times half length). default(OBox3) is the empty box.
namespace DentalBaseDotNet;

[Serializable]
public partial struct OBox3
{
    public Vec3 Center;
    public Vec3 Axis0, Axis1, Axis2;
    public bool IsNonEmpty;

    public OBox3(Vec3 center, Vec3 halfAxis0, Vec3 halfAxis1, Vec3 halfAxis2)
    {
        Center = center; Axis0 = halfAxis0; Axis1 = halfAxis1; Axis2 = halfAxis2; IsNonEmpty = !center.isNaN_Or_Infinity;
    }
    // Axis-aligned box around the points.
    public OBox3(IEnumerable<Vec3> points) : this(new ABox3(points ?? Enumerable.Empty<Vec3>())) { }
    public OBox3(IEnumerable<ABox3> boxes) : this(MergeBoxes(boxes)) { }
    public OBox3(ABox3 box) : this()
    {
        if (box == null || box.IsEmpty) return;
        Center = box.Center; Axis0 = box.GetAxis(0); Axis1 = box.GetAxis(1); Axis2 = box.GetAxis(2); IsNonEmpty = true;
    }
    // Box around the points with the given (orthogonal) axis directions.
    public OBox3(IEnumerable<Vec3> points, Vec3 dir0, Vec3 dir1, Vec3 dir2) : this()
    {
        Center = Vec3.Zero; Axis0 = dir0.GetNormalized(); Axis1 = dir1.GetNormalized(); Axis2 = dir2.GetNormalized();
        IsNonEmpty = false;
        var d = new[] { dir0.GetNormalized(), dir1.GetNormalized(), dir2.GetNormalized() };
        double[] lo = { double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity };
        double[] hi = { double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity };
        foreach (var p in points)
        {
            if (p.isNaN_Or_Infinity) continue;
            for (int i = 0; i < 3; i++) { double s = p.Dot(d[i]); lo[i] = Math.Min(lo[i], s); hi[i] = Math.Max(hi[i], s); }
            IsNonEmpty = true;
        }
        if (!IsNonEmpty) return;
        Center = d[0] * ((lo[0] + hi[0]) * 0.5) + d[1] * ((lo[1] + hi[1]) * 0.5) + d[2] * ((lo[2] + hi[2]) * 0.5);
        Axis0 = d[0] * ((hi[0] - lo[0]) * 0.5); Axis1 = d[1] * ((hi[1] - lo[1]) * 0.5); Axis2 = d[2] * ((hi[2] - lo[2]) * 0.5);
    }
    private static ABox3 MergeBoxes(IEnumerable<ABox3> boxes)
    {
        var r = new ABox3();
        if (boxes != null) foreach (var b in boxes) r.ExtendBy(b);
        return r;
    }

    public static OBox3 EmptyBox => default;
    public bool IsEmpty => !IsNonEmpty;

    // Half-axis vector i (its length is half the box size along that axis).
    public Vec3 GetAxis(int i) => i switch { 0 => Axis0, 1 => Axis1, 2 => Axis2, _ => throw new ArgumentOutOfRangeException(nameof(i)) };
    // The half-axis most parallel to 'direction', pointing to the same side.
    public Vec3 GetAxis(Vec3 direction)
    {
        int best = 0; double bestV = -1;
        for (int i = 0; i < 3; i++) { var a = GetAxis(i); double l = a.Length; double v = l > 0 ? Math.Abs(a.Dot(direction)) / l : -1; if (v > bestV) { bestV = v; best = i; } }
        var r = GetAxis(best);
        return r.Dot(direction) < 0 ? -r : r;
    }
    // Half lengths along Axis0, Axis1, Axis2 (x, y, z; also by index 0..2).
    public Vec3 AxisLengths => new Vec3(Axis0.Length, Axis1.Length, Axis2.Length);

    public List<Vec3> Corners
    {
        get
        {
            var r = new List<Vec3>(8);
            if (IsEmpty) return r;
            for (int i = 0; i < 8; i++)
                r.Add(GetCorner(i));
            return r;
        }
    }

    // Corner i: Center -/+ Axis0 (bit 2), -/+ Axis1 (bit 1), -/+ Axis2 (bit 0); same order as Corners. Corners 2k and 2k+1 differ along Axis2
    // only (the view direction of GetBoundingBoxO_XY): 0, 2, 4, 6 are an image's top left, lower left, top right and lower right.
    public Vec3 GetCorner(int i) => Center + ((i & 4) == 0 ? -Axis0 : Axis0) + ((i & 2) == 0 ? -Axis1 : Axis1) + ((i & 1) == 0 ? -Axis2 : Axis2);

    // Supporting plane of the box on the side 'direction' points to; its normal is 'direction'.
    public CPlane GetPlane(Vec3 direction)
    {
        var n = direction.GetNormalized();
        if (IsEmpty) return CPlane.NaN;
        var p = Center + (Axis0.Dot(n) >= 0 ? Axis0 : -Axis0) + (Axis1.Dot(n) >= 0 ? Axis1 : -Axis1) + (Axis2.Dot(n) >= 0 ? Axis2 : -Axis2);
        return new CPlane(n, p);
    }

    public OBox3 GetTransformed(Matrix4 m)
    {
        if (IsEmpty) return this;
        return new OBox3(m.Mult(Center), m.MultDirMatrix(Axis0), m.MultDirMatrix(Axis1), m.MultDirMatrix(Axis2));
    }

    private Vec3[] Directions()
    {
        var d = new[] { Axis0, Axis1, Axis2 };
        for (int i = 0; i < 3; i++) d[i] = d[i].GetNormalized();
        // Complete degenerate (zero length) axes to an orthonormal frame.
        if (d[0].isZeroVector || d[0].isNaN) d[0] = d[1].isZeroVector || d[1].isNaN ? Vec3.AxisX : d[1].Cross(d[2].isZeroVector || d[2].isNaN ? Vec3.AxisZ : d[2]).GetNormalized();
        if (d[0].isZeroVector || d[0].isNaN) d[0] = Vec3.AxisX;
        if (d[1].isZeroVector || d[1].isNaN) { d[1] = (d[2].isZeroVector || d[2].isNaN ? (Math.Abs(d[0].z) < 0.9 ? Vec3.AxisZ : Vec3.AxisX) : d[2]).Cross(d[0]).GetNormalized(); }
        if (d[2].isZeroVector || d[2].isNaN) d[2] = d[0].Cross(d[1]).GetNormalized();
        return d;
    }

    // Grows the box to hold 'p', keeping its orientation (world axes when still empty).
    public void ExtendBy(Vec3 p, bool unused)
    {
        if (p.isNaN_Or_Infinity) return;
        if (IsEmpty) { this = new OBox3(p, Vec3.Zero, Vec3.Zero, Vec3.Zero); return; }
        var d = Directions();
        var pts = Corners; pts.Add(p);
        this = new OBox3(pts, d[0], d[1], d[2]);
    }
    // Grows the box to hold 'box'; with useOrientationOfOther the result takes the other box's axes.
    public void ExtendBy(OBox3 box) => ExtendBy(box, false);
    public void ExtendBy(OBox3 box, bool useOrientationOfOther)
    {
        if (box.IsEmpty) return;
        if (IsEmpty) { this = box; return; }
        var d = useOrientationOfOther ? box.Directions() : Directions();
        var pts = Corners; pts.AddRange(box.Corners);
        this = new OBox3(pts, d[0], d[1], d[2]);
    }

    public static implicit operator OBox3(ABox3 box) => new OBox3(box);
    public override string ToString() => IsEmpty ? "OBox3(empty)" : $"OBox3(c={Center}, a0={Axis0}, a1={Axis1}, a2={Axis2})";
}
