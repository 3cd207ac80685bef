// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Matrix4: a 4x4 double matrix.
// Layout (the one src/ implies): row-vector convention, p' = [x y z 1] * M. Element _rc is row r, column c (0-based);
// rows 0..2 hold the images of the X, Y, Z axes, row 3 the translation (_30, _31, _32). So a * b applies a first, then b.
using System.Globalization;
using Newtonsoft.Json;

namespace DentalBaseDotNet;

[Serializable]
[JsonObject(MemberSerialization.Fields)]
public partial struct Matrix4 : IEquatable<Matrix4>
{
    public double _00, _01, _02, _03;
    public double _10, _11, _12, _13;
    public double _20, _21, _22, _23;
    public double _30, _31, _32, _33;

    public Matrix4(double m00, double m01, double m02, double m03,
                   double m10, double m11, double m12, double m13,
                   double m20, double m21, double m22, double m23,
                   double m30, double m31, double m32, double m33)
    {
        _00 = m00; _01 = m01; _02 = m02; _03 = m03;
        _10 = m10; _11 = m11; _12 = m12; _13 = m13;
        _20 = m20; _21 = m21; _22 = m22; _23 = m23;
        _30 = m30; _31 = m31; _32 = m32; _33 = m33;
    }
    public Matrix4(Matrix4 m) : this() { this = m; }

    public double this[int row, int col]
    {
        get => (row * 4 + col) switch
        {
            0 => _00, 1 => _01, 2 => _02, 3 => _03, 4 => _10, 5 => _11, 6 => _12, 7 => _13,
            8 => _20, 9 => _21, 10 => _22, 11 => _23, 12 => _30, 13 => _31, 14 => _32, 15 => _33,
            _ => throw new IndexOutOfRangeException()
        };
        set
        {
            switch (row * 4 + col)
            {
                case 0: _00 = value; break; case 1: _01 = value; break; case 2: _02 = value; break; case 3: _03 = value; break;
                case 4: _10 = value; break; case 5: _11 = value; break; case 6: _12 = value; break; case 7: _13 = value; break;
                case 8: _20 = value; break; case 9: _21 = value; break; case 10: _22 = value; break; case 11: _23 = value; break;
                case 12: _30 = value; break; case 13: _31 = value; break; case 14: _32 = value; break; case 15: _33 = value; break;
                default: throw new IndexOutOfRangeException();
            }
        }
    }

    public double this[int index] { get => this[index / 4, index % 4]; set => this[index / 4, index % 4] = value; }

    public double[] ToArray() { var a = new double[16]; for (int i = 0; i < 16; i++) a[i] = this[i / 4, i % 4]; return a; }

    public static Matrix4 Identity => new Matrix4(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
    public static Matrix4 Zero => default;

    public bool isZero { get { for (int i = 0; i < 16; i++) if (this[i / 4, i % 4] != 0) return false; return true; } }
    public bool isIdentity => isEqual(Identity);
    public bool isNaN_Or_Infinity { get { for (int i = 0; i < 16; i++) { var v = this[i / 4, i % 4]; if (double.IsNaN(v) || double.IsInfinity(v)) return true; } return false; } }

    public bool isEqual(Matrix4 m) { for (int i = 0; i < 16; i++) if (this[i / 4, i % 4] != m[i / 4, i % 4]) return false; return true; }
    public bool isEqual(Matrix4 m, double epsilon) { for (int i = 0; i < 16; i++) if (!(Math.Abs(this[i / 4, i % 4] - m[i / 4, i % 4]) <= epsilon)) return false; return true; }
    public bool isAlmostEqual(Matrix4 m) => isEqual(m, Vec3.Epsilon * Math.Max(1.0, Math.Max(MaxAbs, m.MaxAbs)));
    public bool isEqual_SinglePrecision(Matrix4 m) => isEqual(m, Vec3.EpsilonSingle * Math.Max(1.0, Math.Max(MaxAbs, m.MaxAbs)));
    public bool isAlmostEqual_SinglePrecision(Matrix4 m) => isEqual_SinglePrecision(m);
    private double MaxAbs { get { double r = 0; for (int i = 0; i < 16; i++) r = Math.Max(r, Math.Abs(this[i / 4, i % 4])); return r; } }

    public Vec3 GetRow3(int row) => new Vec3(this[row, 0], this[row, 1], this[row, 2]);
    public Vec3 GetColumn3(int col) => new Vec3(this[0, col], this[1, col], this[2, col]);
    public void SetRow(int row, Vec3 v) { this[row, 0] = v.x; this[row, 1] = v.y; this[row, 2] = v.z; }
    public void SetColumn(int col, Vec3 v) { this[0, col] = v.x; this[1, col] = v.y; this[2, col] = v.z; }
    public Vec3 TranslationPart => GetRow3(3);

    public double Det3 => _00 * (_11 * _22 - _12 * _21) - _01 * (_10 * _22 - _12 * _20) + _02 * (_10 * _21 - _11 * _20);

    // Largest deviation of the 3x3 part from orthogonality: |cos| between axis rows, and with
    // ignoreScaling false also the deviation of the row lengths from 1.
    public double EstimateNonOrthogonality3(bool ignoreScaling)
    {
        var r0 = GetRow3(0); var r1 = GetRow3(1); var r2 = GetRow3(2);
        double l0 = r0.Length, l1 = r1.Length, l2 = r2.Length;
        if (l0 == 0 || l1 == 0 || l2 == 0) return double.PositiveInfinity;
        double e = Math.Max(Math.Abs(r0.Dot(r1)) / (l0 * l1), Math.Max(Math.Abs(r0.Dot(r2)) / (l0 * l2), Math.Abs(r1.Dot(r2)) / (l1 * l2)));
        if (!ignoreScaling) e = Math.Max(e, Math.Max(Math.Abs(l0 - 1), Math.Max(Math.Abs(l1 - 1), Math.Abs(l2 - 1))));
        return e;
    }

    public Matrix4 Transposed
    {
        get { var t = new Matrix4(); for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) t[c, r] = this[r, c]; return t; }
    }

    public Matrix4 Inverse()
    {
        var a = new double[4, 8];
        for (int r = 0; r < 4; r++) { for (int c = 0; c < 4; c++) a[r, c] = this[r, c]; a[r, 4 + r] = 1; }
        for (int col = 0; col < 4; col++)
        {
            int piv = col;
            for (int r = col + 1; r < 4; r++) if (Math.Abs(a[r, col]) > Math.Abs(a[piv, col])) piv = r;
            if (a[piv, col] == 0 || double.IsNaN(a[piv, col]))
            {
                var nan = new Matrix4(); for (int i = 0; i < 16; i++) nan[i / 4, i % 4] = double.NaN; return nan;
            }
            if (piv != col) for (int c = 0; c < 8; c++) (a[col, c], a[piv, c]) = (a[piv, c], a[col, c]);
            double p = a[col, col];
            for (int c = 0; c < 8; c++) a[col, c] /= p;
            for (int r = 0; r < 4; r++)
            {
                if (r == col || a[r, col] == 0) continue;
                double f = a[r, col];
                for (int c = 0; c < 8; c++) a[r, c] -= f * a[col, c];
            }
        }
        var inv = new Matrix4();
        for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) inv[r, c] = a[r, 4 + c];
        return inv;
    }

    // Transforms a point (with homogeneous divide when the matrix is projective).
    public Vec3 Mult(Vec3 p)
    {
        double x = p.x * _00 + p.y * _10 + p.z * _20 + _30;
        double y = p.x * _01 + p.y * _11 + p.z * _21 + _31;
        double z = p.x * _02 + p.y * _12 + p.z * _22 + _32;
        double w = p.x * _03 + p.y * _13 + p.z * _23 + _33;
        return (w == 1 || w == 0) ? new Vec3(x, y, z) : new Vec3(x / w, y / w, z / w);
    }
    // Transforms a direction (3x3 part only, no translation).
    public Vec3 MultDirMatrix(Vec3 d) => new Vec3(d.x * _00 + d.y * _10 + d.z * _20, d.x * _01 + d.y * _11 + d.z * _21, d.x * _02 + d.y * _12 + d.z * _22);

    public void TransformPoints(IList<Vec3> points)
    {
        if (points == null) return;
        for (int i = 0; i < points.Count; i++) points[i] = Mult(points[i]);
    }

    // The 3x3 part (translation and projective parts removed).
    public Matrix4 GetDirMatrix()
    {
        var m = Identity;
        for (int r = 0; r < 3; r++) for (int c = 0; c < 3; c++) m[r, c] = this[r, c];
        return m;
    }
    // The rotation of the 3x3 part: axis rows with scaling removed (orthonormalised, handedness kept).
    public Matrix4 GetRotationMatrix3()
    {
        var x = GetRow3(0).GetNormalized();
        var y = GetRow3(1).GetOrthogonalized(x).GetNormalized();
        var z = x.Cross(y);
        if (Det3 < 0) z = -z;
        var m = Identity;
        m.SetRow(0, x); m.SetRow(1, y); m.SetRow(2, z);
        return m;
    }

    // The 3x3 part replaced by the nearest orthogonal matrix (polar factor by Newton iteration, handedness kept, scaling and
    // shear removed); the translation is kept or set to zero. A singular 3x3 part falls back to GetRotationMatrix3.
    public Matrix4 GetNearestOrthogonalMatrix3(bool keepTranslation)
    {
        var q = GetDirMatrix();
        for (int i = 0; i < 100; i++)
        {
            var inv = q.Inverse();
            if (inv.isNaN_Or_Infinity) { q = GetRotationMatrix3(); break; }
            var next = q;
            for (int r = 0; r < 3; r++) for (int c = 0; c < 3; c++) next[r, c] = 0.5 * (q[r, c] + inv[c, r]);
            bool converged = next.isEqual(q, 1e-14);
            q = next;
            if (converged) break;
        }
        if (keepTranslation) q.SetRow(3, TranslationPart);
        return q;
    }

    public static Matrix4 Translation(Vec3 t) { var m = Identity; m._30 = t.x; m._31 = t.y; m._32 = t.z; return m; }
    public static Matrix4 Scaling(double s) => Scaling(new Vec3(s, s, s));
    public static Matrix4 Scaling(Vec3 s) { var m = Identity; m._00 = s.x; m._11 = s.y; m._22 = s.z; return m; }
    public static Matrix4 Scaling(double s, Vec3 center) => Scaling(new Vec3(s, s, s), center);
    public static Matrix4 Scaling(Vec3 s, Vec3 center) => Translation(-center) * Scaling(s) * Translation(center);

    // Right-handed rotation by 'angle' (radians) about 'axis' through the origin.
    public static Matrix4 Rotation(Vec3 axis, double angle)
    {
        var k = axis.GetNormalized();
        double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
        // Column-vector matrix R; stored transposed for the row-vector convention.
        double r00 = t * k.x * k.x + c, r01 = t * k.x * k.y - s * k.z, r02 = t * k.x * k.z + s * k.y;
        double r10 = t * k.x * k.y + s * k.z, r11 = t * k.y * k.y + c, r12 = t * k.y * k.z - s * k.x;
        double r20 = t * k.x * k.z - s * k.y, r21 = t * k.y * k.z + s * k.x, r22 = t * k.z * k.z + c;
        return new Matrix4(r00, r10, r20, 0, r01, r11, r21, 0, r02, r12, r22, 0, 0, 0, 0, 1);
    }
    public static Matrix4 Rotation(Vec3 axis, double angle, Vec3 center) => Translation(-center) * Rotation(axis, angle) * Translation(center);

    // Shortest rotation turning direction 'from' onto direction 'to'.
    public static Matrix4 Rotation(Vec3 from, Vec3 to)
    {
        var a = from.GetNormalized(); var b = to.GetNormalized();
        if (a.isNaN_Or_Infinity || b.isNaN_Or_Infinity || a.isZeroVector || b.isZeroVector) return Identity;
        var axis = a.Cross(b);
        double sin = axis.Length, cos = Math.Max(-1.0, Math.Min(1.0, a.Dot(b)));
        if (sin < 1e-12)
        {
            if (cos > 0) return Identity;
            axis = a.Cross(Math.Abs(a.x) < 0.9 ? Vec3.AxisX : Vec3.AxisY);
            return Rotation(axis, Math.PI);
        }
        return Rotation(axis, Math.Atan2(sin, cos));
    }
    public static Matrix4 Rotation(Vec3 from, Vec3 to, Vec3 center) => Translation(-center) * Rotation(from, to) * Translation(center);

    // Rotation turning 'from' onto 'to', using rotation about 'preferredAxis' as far as possible:
    // first the turn about the preferred axis that aligns the projections, then the remaining shortest turn.
    public static Matrix4 RotationWithPreferredAxis(Vec3 from, Vec3 to, Vec3 preferredAxis)
    {
        var n = preferredAxis.GetNormalized();
        var pf = from.GetOrthogonalized(n); var pt = to.GetOrthogonalized(n);
        var r = Identity;
        if (!n.isNaN_Or_Infinity && !n.isZeroVector && pf.Length > 1e-12 && pt.Length > 1e-12)
            r = Rotation(n, pf.CalculateInnerAngleRightHandedSigned(pt, n));
        return r * Rotation(r.MultDirMatrix(from), to);
    }

    // Maps standard coordinates into the frame (x, y, z, origin): X -> x, Y -> y, Z -> z, 0 -> origin.
    // An axis given as zero vector is completed from the other two by the right-handed cross product.
    public static Matrix4 TransformationToCoordinateSystem(Vec3 xDir, Vec3 yDir, Vec3 zDir) => TransformationToCoordinateSystem(xDir, yDir, zDir, Vec3.Zero);
    public static Matrix4 TransformationToCoordinateSystem(Vec3 xDir, Vec3 yDir, Vec3 zDir, Vec3 globalTranslation)
    {
        if (xDir.isZeroVector) xDir = yDir.Cross(zDir).GetNormalized();
        else if (yDir.isZeroVector) yDir = zDir.Cross(xDir).GetNormalized();
        else if (zDir.isZeroVector) zDir = xDir.Cross(yDir).GetNormalized();
        var m = Identity;
        m.SetRow(0, xDir); m.SetRow(1, yDir); m.SetRow(2, zDir); m.SetRow(3, globalTranslation);
        return m;
    }
    // Inverse of TransformationToCoordinateSystem: coordinates of world points in the frame.
    public static Matrix4 TransformationFromCoordinateSystem(Vec3 xDir, Vec3 yDir, Vec3 zDir) => TransformationToCoordinateSystem(xDir, yDir, zDir, Vec3.Zero).Inverse();
    public static Matrix4 TransformationFromCoordinateSystem(Vec3 xDir, Vec3 yDir, Vec3 zDir, Vec3 globalTranslation) => TransformationToCoordinateSystem(xDir, yDir, zDir, globalTranslation).Inverse();

    public static Matrix4 operator *(Matrix4 a, Matrix4 b)
    {
        var r = new Matrix4();
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
                r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
        return r;
    }
    public static Vec3 operator *(Matrix4 m, Vec3 p) => m.Mult(p);
    public static Matrix4 operator *(Matrix4 m, double s) { var r = new Matrix4(); for (int i = 0; i < 16; i++) r[i / 4, i % 4] = m[i / 4, i % 4] * s; return r; }
    public static Matrix4 operator /(Matrix4 m, double s) => m * (1.0 / s);
    public static Matrix4 operator +(Matrix4 a, Matrix4 b) { var r = new Matrix4(); for (int i = 0; i < 16; i++) r[i / 4, i % 4] = a[i / 4, i % 4] + b[i / 4, i % 4]; return r; }
    public static Matrix4 operator -(Matrix4 a, Matrix4 b) { var r = new Matrix4(); for (int i = 0; i < 16; i++) r[i / 4, i % 4] = a[i / 4, i % 4] - b[i / 4, i % 4]; return r; }
    public static bool operator ==(Matrix4 a, Matrix4 b) => a.isEqual(b);
    public static bool operator !=(Matrix4 a, Matrix4 b) => !a.isEqual(b);

    public bool Equals(Matrix4 other) { for (int i = 0; i < 16; i++) if (!this[i / 4, i % 4].Equals(other[i / 4, i % 4])) return false; return true; }
    public override bool Equals(object obj) => obj is Matrix4 m && Equals(m);
    public override int GetHashCode() { int h = 17; for (int i = 0; i < 16; i++) h = h * 31 + this[i / 4, i % 4].GetHashCode(); return h; }
    public override string ToString() => string.Join(" ", ToArray().Select(v => v.ToString("R", CultureInfo.InvariantCulture)));
    // The 16 elements row by row with the given number of significant digits, in the invariant or the current culture.
    public string ToString(int digits, bool invariantCulture) => string.Join(" ", ToArray().Select(v => v.ToString("G" + digits, invariantCulture ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture)));
}
