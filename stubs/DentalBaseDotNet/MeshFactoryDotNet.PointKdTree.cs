// Part of the stand-in for the maker's DentalBaseDotNet assembly (helper): a 3-d tree for nearest-point queries (helper of MeshFactoryDotNet and Registration3D).
namespace DentalBaseDotNet;

public partial class MeshFactoryDotNet
{
    public sealed class PointKdTree
    {
        private readonly Vec3[] _pts;
        private readonly int[] _idx;

        public PointKdTree(IReadOnlyList<Vec3> points)
        {
            _pts = points.ToArray();
            _idx = Enumerable.Range(0, _pts.Length).Where(i => !_pts[i].isNaN_Or_Infinity).ToArray();
            Build(0, _idx.Length, 0);
        }

        private void Build(int lo, int hi, int depth)
        {
            if (hi - lo <= 1) return;
            int axis = depth % 3, mid = (lo + hi) / 2;
            Array.Sort(_idx, lo, hi - lo, Comparer<int>.Create((a, b) => _pts[a][axis].CompareTo(_pts[b][axis])));
            Build(lo, mid, depth + 1);
            Build(mid + 1, hi, depth + 1);
        }

        // Index (into the constructor's list) of the point nearest to q, or -1 when empty.
        public int Nearest(Vec3 q, out double distanceSquared)
        {
            int best = -1; double bestD = double.PositiveInfinity;
            Search(0, _idx.Length, 0, q, ref best, ref bestD);
            distanceSquared = bestD;
            return best;
        }
        private void Search(int lo, int hi, int depth, Vec3 q, ref int best, ref double bestD)
        {
            if (hi <= lo) return;
            int mid = (lo + hi) / 2, axis = depth % 3;
            var p = _pts[_idx[mid]];
            double d = (p - q).LengthSquared;
            if (d < bestD) { bestD = d; best = _idx[mid]; }
            double diff = q[axis] - p[axis];
            if (diff < 0) { Search(lo, mid, depth + 1, q, ref best, ref bestD); if (diff * diff < bestD) Search(mid + 1, hi, depth + 1, q, ref best, ref bestD); }
            else { Search(mid + 1, hi, depth + 1, q, ref best, ref bestD); if (diff * diff < bestD) Search(lo, mid, depth + 1, q, ref best, ref bestD); }
        }

        // All point indices within 'radius' of q.
        public List<int> WithinRadius(Vec3 q, double radius)
        {
            var r = new List<int>();
            Range(0, _idx.Length, 0, q, radius, r);
            return r;
        }
        private void Range(int lo, int hi, int depth, Vec3 q, double radius, List<int> result)
        {
            if (hi <= lo) return;
            int mid = (lo + hi) / 2, axis = depth % 3;
            var p = _pts[_idx[mid]];
            if ((p - q).LengthSquared <= radius * radius) result.Add(_idx[mid]);
            double diff = q[axis] - p[axis];
            if (diff - radius <= 0) Range(lo, mid, depth + 1, q, radius, result);
            if (diff + radius >= 0) Range(mid + 1, hi, depth + 1, q, radius, result);
        }
    }

    // Closest point on triangle abc to p (Ericson, Real-Time Collision Detection 5.1.5).
    public static Vec3 ClosestPointOnTriangle(Vec3 p, Vec3 a, Vec3 b, Vec3 c)
    {
        Vec3 ab = b - a, ac = c - a, ap = p - a;
        double d1 = ab.Dot(ap), d2 = ac.Dot(ap);
        if (d1 <= 0 && d2 <= 0) return a;
        Vec3 bp = p - b; double d3 = ab.Dot(bp), d4 = ac.Dot(bp);
        if (d3 >= 0 && d4 <= d3) return b;
        double vc = d1 * d4 - d3 * d2;
        if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
        Vec3 cp = p - c; double d5 = ab.Dot(cp), d6 = ac.Dot(cp);
        if (d6 >= 0 && d5 <= d6) return c;
        double vb = d5 * d2 - d1 * d6;
        if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
        double va = d3 * d6 - d5 * d4;
        if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
        double denom = 1.0 / (va + vb + vc);
        return a + ab * (vb * denom) + ac * (vc * denom);
    }
}
