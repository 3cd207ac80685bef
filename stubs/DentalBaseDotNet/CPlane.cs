// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.CPlane: an oriented plane Normal . p = DistanceToOrigin (unit normal).
namespace DentalBaseDotNet;

[Serializable]
public partial struct CPlane
{
    private Vec3 _normal;
    private double _distance;
    private bool _valid;

    public CPlane(Vec3 normal, double distanceToOrigin)
    {
        double l = normal.Length;
        _valid = l > 0 && !normal.isNaN_Or_Infinity && !double.IsNaN(distanceToOrigin) && !double.IsInfinity(distanceToOrigin);
        _normal = l > 0 ? normal / l : normal;
        _distance = l > 0 ? distanceToOrigin / l : distanceToOrigin;
    }
    // Plane through the origin.
    public CPlane(Vec3 normal) : this(normal, 0.0) { }
    public CPlane(Vec3 normal, Vec3 pointOnPlane) : this(normal.GetNormalized(), normal.GetNormalized().Dot(pointOnPlane))
    {
        _valid = _valid && !pointOnPlane.isNaN_Or_Infinity;
    }

    // The same plane facing the other way (normal and distance negated).
    public static CPlane operator -(CPlane p) => new CPlane { _normal = -p._normal, _distance = -p._distance, _valid = p._valid };

    public static CPlane NaN => new CPlane { _normal = Vec3.NaN, _distance = double.NaN, _valid = false };

    // Settable so that XmlSerializer can store and restore the plane.
    public Vec3 Normal
    {
        get => _normal;
        set { _normal = value; _valid = !value.isNaN_Or_Infinity && !value.isZeroVector && !double.IsNaN(_distance) && !double.IsInfinity(_distance); }
    }
    public double DistanceToOrigin
    {
        get => _distance;
        set { _distance = value; _valid = !_normal.isNaN_Or_Infinity && !_normal.isZeroVector && !double.IsNaN(value) && !double.IsInfinity(value); }
    }
    [System.Xml.Serialization.XmlIgnore]
    public Vec3 Point => _normal * (_distance / Math.Max(_normal.LengthSquared, double.Epsilon));

    public bool IsValid => _valid && !_normal.isNaN_Or_Infinity && !_normal.isZeroVector;
    public bool isValid() => IsValid;
    public void invalidate() { _valid = false; _normal = Vec3.NaN; _distance = double.NaN; }

    private Vec3 UnitNormal => _normal.GetNormalized();
    public Vec3 BasisVector0
    {
        get
        {
            var n = UnitNormal;
            var helper = Math.Abs(n.x) <= Math.Abs(n.y) && Math.Abs(n.x) <= Math.Abs(n.z) ? Vec3.AxisX : (Math.Abs(n.y) <= Math.Abs(n.z) ? Vec3.AxisY : Vec3.AxisZ);
            return helper.GetOrthogonalized(n).GetNormalized();
        }
    }
    public Vec3 BasisVector1 => UnitNormal.Cross(BasisVector0);

    // Signed distance, positive on the side the normal points to.
    public double GetDistance(Vec3 p) => (UnitNormal.Dot(p) - _distance / Math.Max(_normal.Length, double.Epsilon));
    public double distanceTo(Vec3 p) => GetDistance(p);
    public Vec3 projectPoint(Vec3 p) => p - UnitNormal * GetDistance(p);
    public Vec3 projectVector(Vec3 v) => v.GetOrthogonalized(UnitNormal);

    public CPlane GetTranslated(Vec3 t) => new CPlane(_normal, Point + t) { _valid = _valid };
    public CPlane GetTransformed(Matrix4 m)
    {
        if (!IsValid) return this;
        var p = Point;
        var q = m.Mult(p);
        var n = m.MultDirMatrix(BasisVector0).Cross(m.MultDirMatrix(BasisVector1));
        if (n.Dot(m.Mult(p + UnitNormal) - q) < 0) n = -n;
        return new CPlane(n, q);
    }

    // Intersection point of this plane with two others; false when they do not meet in one point.
    public bool intersect(CPlane b, CPlane c, ref Vec3 point)
    {
        if (!IsValid || !b.IsValid || !c.IsValid) return false;
        Vec3 n1 = UnitNormal, n2 = b.UnitNormal, n3 = c.UnitNormal;
        double d1 = GetDistance(Vec3.Zero) * -1, d2 = -b.GetDistance(Vec3.Zero), d3 = -c.GetDistance(Vec3.Zero);
        double det = n1.Dot(n2.Cross(n3));
        if (Math.Abs(det) < 1e-12) return false;
        point = (n2.Cross(n3) * d1 + n3.Cross(n1) * d2 + n1.Cross(n2) * d3) / det;
        return true;
    }

    public override string ToString() => $"CPlane(n={_normal}, d={_distance})";
}
