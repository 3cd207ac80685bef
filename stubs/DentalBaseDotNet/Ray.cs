// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Ray: a half line Origin + t * Direction (t >= 0).
namespace DentalBaseDotNet;

public partial class Ray
{
    public Vec3 Origin { get; set; }
    public Vec3 Direction { get; set; }

    public Ray() { Origin = Vec3.NaN; Direction = Vec3.NaN; }
    public Ray(Vec3 origin, Vec3 direction) { Origin = origin; Direction = direction; }

    public bool isValid => !Origin.isNaN_Or_Infinity && !Direction.isNaN_Or_Infinity && !Direction.isZeroVector;
    public Vec3 PointAt(double t) => Origin + Direction * t;

    public bool Intersect(CPlane plane, ref Vec3 point)
    {
        if (!isValid || !plane.IsValid) return false;
        var n = plane.Normal.GetNormalized();
        double denom = n.Dot(Direction);
        if (Math.Abs(denom) < 1e-15) return false;
        double t = -plane.GetDistance(Origin) / denom;
        if (t < 0) return false;
        point = PointAt(t);
        return true;
    }

    // Moeller-Trumbore; returns the ray parameter t or NaN when missed.
    public double IntersectTriangle(Vec3 a, Vec3 b, Vec3 c, bool cullBackfaces = false)
    {
        var e1 = b - a; var e2 = c - a;
        var p = Direction.Cross(e2);
        double det = e1.Dot(p);
        if (cullBackfaces ? det < 1e-15 : Math.Abs(det) < 1e-15) return double.NaN;
        double inv = 1.0 / det;
        var s = Origin - a;
        double u = s.Dot(p) * inv;
        if (u < 0 || u > 1) return double.NaN;
        var q = s.Cross(e1);
        double v = Direction.Dot(q) * inv;
        if (v < 0 || u + v > 1) return double.NaN;
        double t = e2.Dot(q) * inv;
        return t >= 0 ? t : double.NaN;
    }

    public Ray GetTransformed(Matrix4 m) => new Ray(m.Mult(Origin), m.MultDirMatrix(Direction));
    public override string ToString() => $"Ray({Origin} -> {Direction})";
}
