// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Vec3: a 3D double vector (value type, public fields x, y, z).
using System.Globalization;
using Newtonsoft.Json;

namespace DentalBaseDotNet;

[Serializable]
[JsonObject(MemberSerialization.Fields)]
public partial struct Vec3 : IEquatable<Vec3>
{
    public const double Epsilon = 1e-9;
    public const double EpsilonSingle = 1e-5;

    public double x;
    public double y;
    public double z;

    public Vec3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

    public static Vec3 Zero => new Vec3(0, 0, 0);
    public static Vec3 NaN => new Vec3(double.NaN, double.NaN, double.NaN);
    public static Vec3 NegativeInfinity => new Vec3(double.NegativeInfinity, double.NegativeInfinity, double.NegativeInfinity);
    public static Vec3 PositiveInfinity => new Vec3(double.PositiveInfinity, double.PositiveInfinity, double.PositiveInfinity);
    public static Vec3 AxisX => new Vec3(1, 0, 0);
    public static Vec3 AxisY => new Vec3(0, 1, 0);
    public static Vec3 AxisZ => new Vec3(0, 0, 1);
    public static Vec3 Axis(int index) => index switch { 0 => AxisX, 1 => AxisY, 2 => AxisZ, _ => throw new ArgumentOutOfRangeException(nameof(index)) };

    public double this[int index]
    {
        get => index switch { 0 => x, 1 => y, 2 => z, _ => throw new IndexOutOfRangeException() };
        set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new IndexOutOfRangeException(); } }
    }

    public double Length => Math.Sqrt(x * x + y * y + z * z);
    public double LengthSquared => x * x + y * y + z * z;
    public double SquareLength => LengthSquared;
    public double GetLength() => Length;
    public Vec3 Abs => new Vec3(Math.Abs(x), Math.Abs(y), Math.Abs(z));
    public double Max => Math.Max(x, Math.Max(y, z));
    public double Min => Math.Min(x, Math.Min(y, z));
    public int MaxCoord => x >= y ? (x >= z ? 0 : 2) : (y >= z ? 1 : 2);
    public int MinCoord => x <= y ? (x <= z ? 0 : 2) : (y <= z ? 1 : 2);

    public bool isNaN => double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(z);
    public bool isNaN_Or_Infinity => isNaN || double.IsInfinity(x) || double.IsInfinity(y) || double.IsInfinity(z);
    public bool isZeroVector => x == 0 && y == 0 && z == 0;
    public bool isAlmostZero() => isAlmostZero(Epsilon);
    public bool isAlmostZero(double epsilon) => Math.Abs(x) <= epsilon && Math.Abs(y) <= epsilon && Math.Abs(z) <= epsilon;
    public bool isAlmostZero_SinglePrecision() => isAlmostZero(EpsilonSingle);

    public double Dot(Vec3 v) => x * v.x + y * v.y + z * v.z;
    public Vec3 Cross(Vec3 v) => new Vec3(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
    public double distanceTo(Vec3 v) => (this - v).Length;

    // Scales to unit length; false (vector left as it is) when the length is zero, NaN or infinite.
    public bool Normalize()
    {
        double l = Length;
        if (!(l > 0) || double.IsInfinity(l)) return false;
        x /= l; y /= l; z /= l;
        return true;
    }
    public Vec3 GetNormalized() { var v = this; v.Normalize(); return v; }
    public Vec3 GetNormalized(out double length) { length = Length; return GetNormalized(); }
    public Vec3 GetNormalizedOrDefault(Vec3 defaultValue)
    {
        double l = Length;
        return l > 0 && !double.IsNaN(l) && !double.IsInfinity(l) ? this / l : defaultValue;
    }
    // Removes the component along 'direction' (Gram-Schmidt step).
    public Vec3 GetOrthogonalized(Vec3 direction)
    {
        double dd = direction.Dot(direction);
        return dd == 0 ? this : this - direction * (Dot(direction) / dd);
    }
    public Vec3 ProjectThisVectorOnPlaneWithGivenNormal(Vec3 normal) => GetOrthogonalized(normal);

    public Vec3 GetRoundedVectorToNearestSignedStandardAxisIfItIsVeryClose()
    {
        var n = GetNormalized();
        for (int i = 0; i < 3; i++)
        {
            if (Math.Abs(Math.Abs(n[i]) - 1) < EpsilonSingle)
            {
                var r = Zero;
                r[i] = Math.Sign(n[i]) * Length;
                return r;
            }
        }
        return this;
    }

    public double CalculateInnerAngle(Vec3 v)
    {
        double l = Length * v.Length;
        if (l == 0) return double.NaN;
        return Math.Acos(Math.Max(-1.0, Math.Min(1.0, Dot(v) / l)));
    }
    public double CalculateInnerAngleInDegree(Vec3 v) => CalculateInnerAngle(v) * 180.0 / Math.PI;
    // Angle turning this vector onto v about 'axis', positive when right-handed about the axis; in (-pi, pi].
    public double CalculateInnerAngleRightHandedSigned(Vec3 v, Vec3 axis)
    {
        var n = axis.GetNormalized();
        var a = GetOrthogonalized(n);
        var b = v.GetOrthogonalized(n);
        return Math.Atan2(a.Cross(b).Dot(n), a.Dot(b));
    }

    public static Vec3 Lerp(Vec3 a, Vec3 b, double t) => a + (b - a) * t;

    public bool isEqual(Vec3 v) => x == v.x && y == v.y && z == v.z;
    public bool isEqual(Vec3 v, double epsilon) => Math.Abs(x - v.x) <= epsilon && Math.Abs(y - v.y) <= epsilon && Math.Abs(z - v.z) <= epsilon;
    public bool isAlmostEqual(Vec3 v) => isEqual(v, Epsilon * Math.Max(1.0, Math.Max(Abs.Max, v.Abs.Max)));
    public bool isEqual_SinglePrecision(Vec3 v) => isEqual(v, EpsilonSingle * Math.Max(1.0, Math.Max(Abs.Max, v.Abs.Max)));
    public bool isAlmostEqual_SinglePrecision(Vec3 v) => isEqual_SinglePrecision(v);
    public bool Equal_Or_Both_NaN_Or_Infinity(Vec3 v) => isEqual(v) || (isNaN_Or_Infinity && v.isNaN_Or_Infinity);

    public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vec3 operator -(Vec3 a, Vec3 b) => new Vec3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vec3 operator -(Vec3 a) => new Vec3(-a.x, -a.y, -a.z);
    public static Vec3 operator *(Vec3 a, double s) => new Vec3(a.x * s, a.y * s, a.z * s);
    public static Vec3 operator *(double s, Vec3 a) => new Vec3(a.x * s, a.y * s, a.z * s);
    public static Vec3 operator /(Vec3 a, double s) => new Vec3(a.x / s, a.y / s, a.z / s);
    public static bool operator ==(Vec3 a, Vec3 b) => a.isEqual(b);
    public static bool operator !=(Vec3 a, Vec3 b) => !a.isEqual(b);

    public bool Equals(Vec3 other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
    public override bool Equals(object obj) => obj is Vec3 v && Equals(v);
    public override int GetHashCode() => ((x + 0.0).GetHashCode() * 397 ^ (y + 0.0).GetHashCode()) * 397 ^ (z + 0.0).GetHashCode();

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:R}; {1:R}; {2:R})", x, y, z);
    public static Vec3 FromString(string s, Vec3 defaultValue) => TryParse(s, out var v) ? v : defaultValue;
    private static bool TryParse(string s, out Vec3 v)
    {
        v = NaN;
        if (string.IsNullOrWhiteSpace(s)) return false;
        var parts = s.Trim().Trim('(', ')', '[', ']', '{', '}').Split(new[] { ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 3) parts = s.Trim().Trim('(', ')').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 3) return false;
        var c = new double[3];
        for (int i = 0; i < 3; i++)
            if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out c[i])) return false;
        v = new Vec3(c[0], c[1], c[2]);
        return true;
    }
}
