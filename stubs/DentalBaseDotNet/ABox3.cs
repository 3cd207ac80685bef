// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ABox3: an axis-aligned box (Min/Max corners; empty when Min > Max).
namespace DentalBaseDotNet;

[Serializable]
public partial class ABox3
{
    public Vec3 Min { get; set; } = Vec3.PositiveInfinity;
    public Vec3 Max { get; set; } = Vec3.NegativeInfinity;

    public ABox3() { }
    public ABox3(IEnumerable<Vec3> points) { foreach (var p in points) ExtendBy(p); }

    public static ABox3 EmptyBox => new ABox3();

    public bool IsEmpty => !(Min.x <= Max.x && Min.y <= Max.y && Min.z <= Max.z);
    public Vec3 Center => IsEmpty ? Vec3.NaN : (Min + Max) * 0.5;
    public Vec3 Size => IsEmpty ? Vec3.Zero : Max - Min;
    // Half extent along coordinate axis i, as a vector.
    public Vec3 GetAxis(int i) { var a = Vec3.Zero; a[i] = IsEmpty ? 0 : (Max[i] - Min[i]) * 0.5; return a; }

    public void ExtendBy(Vec3 p)
    {
        if (p.isNaN_Or_Infinity) return;
        Min = new Vec3(Math.Min(Min.x, p.x), Math.Min(Min.y, p.y), Math.Min(Min.z, p.z));
        Max = new Vec3(Math.Max(Max.x, p.x), Math.Max(Max.y, p.y), Math.Max(Max.z, p.z));
    }
    public void ExtendBy(ABox3 box)
    {
        if (box == null || box.IsEmpty) return;
        ExtendBy(box.Min); ExtendBy(box.Max);
    }
    public void ExtendBy(OBox3 box) { foreach (var c in box.Corners) ExtendBy(c); }

    public List<Vec3> Corners
    {
        get
        {
            var r = new List<Vec3>(8);
            if (IsEmpty) return r;
            for (int i = 0; i < 8; i++) r.Add(new Vec3((i & 1) == 0 ? Min.x : Max.x, (i & 2) == 0 ? Min.y : Max.y, (i & 4) == 0 ? Min.z : Max.z));
            return r;
        }
    }
    public override string ToString() => IsEmpty ? "ABox3(empty)" : $"ABox3({Min} .. {Max})";
}
