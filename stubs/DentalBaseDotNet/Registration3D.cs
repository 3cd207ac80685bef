// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Registration3D: rigid best fit of meshes / point sets
// (ICP with a closed-form Horn quaternion step), 2D point-pair registration, and marking of vertices near or above/below other meshes.
// Matrices follow Matrix4's row-vector convention: the returned matrix is appended to the moving objects' MatrixToWorld.
namespace DentalBaseDotNet;

public static partial class Registration3D
{
    // ---------------- ICP ----------------

    public static double BestFitRegistration(ViewerObject staticObject, ViewerObject movingObject, ref Matrix4 matrixInOut, Registration3DSettings settings, AsyncOperationWatchDog watchDog)
        => BestFitRegistrationMultipleObjects(new List<ViewerObject> { staticObject }, new List<ViewerObject> { movingObject }, ref matrixInOut, settings, watchDog);

    // Finds M (world -> world) so that the moving objects' world points times M fit the static objects; matrixInOut is the start value and the result.
    // Returns the RMS distance of the used point pairs, NaN when it failed or was cancelled.
    public static double BestFitRegistrationMultipleObjects(List<ViewerObject> staticObjects, List<ViewerObject> movingObjects, ref Matrix4 matrixInOut, Registration3DSettings settings, AsyncOperationWatchDog watchDog)
    {
        settings ??= new Registration3DSettings();
        var target = WorldPoints(staticObjects, settings.disable_model_sampling_static ? int.MaxValue : settings.MaxSamplePoints);
        var source = WorldPoints(movingObjects, settings.disable_model_sampling_moving ? int.MaxValue : settings.MaxSamplePoints);
        var m = matrixInOut.isZero || matrixInOut.isNaN_Or_Infinity ? Matrix4.Identity : matrixInOut;
        double rms = IterativeClosestPoint(target, source, ref m, settings, watchDog);
        if (!double.IsNaN(rms)) matrixInOut = m;
        return rms;
    }

    private static double IterativeClosestPoint(IReadOnlyList<Vec3> target, IReadOnlyList<Vec3> source, ref Matrix4 matrix, Registration3DSettings settings, AsyncOperationWatchDog watchDog = null)
    {
        if (target.Count < 3 || source.Count < 3) return double.NaN;
        var tree = new MeshFactoryDotNet.PointKdTree(target);
        double lastRms = double.PositiveInfinity, rms = double.NaN;
        int minPairs = Math.Max(3, (int)(Math.Max(0.01, settings.OverlapFactor) * source.Count));
        for (int it = 0; it < Math.Max(1, settings.NIterations); it++)
        {
            if (watchDog != null && watchDog.CancellationPending) return double.NaN;
            var pairs = new List<(Vec3 src, Vec3 dst, double d2)>(source.Count);
            foreach (var p in source)
            {
                var q = matrix.Mult(p);
                int j = tree.Nearest(q, out var d2);
                if (j >= 0) pairs.Add((q, target[j], d2));
            }
            double max2 = settings.MaxDistance * settings.MaxDistance;
            var used = pairs.Where(x => x.d2 <= max2).ToList();
            if (used.Count < minPairs) used = pairs.OrderBy(x => x.d2).Take(minPairs).ToList();
            if (used.Count < 3) return double.NaN;
            rms = Math.Sqrt(used.Average(x => x.d2));
            var step = RigidTransform(used.Select(x => x.src).ToList(), used.Select(x => x.dst).ToList());
            if (step.isNaN_Or_Infinity) return double.NaN;
            matrix = matrix * step;
            if (Math.Abs(lastRms - rms) < settings.StopError) break;
            lastRms = rms;
        }
        // Error after the last step.
        var mFinal = matrix;
        var final = source.Select(p => { var q = mFinal.Mult(p); tree.Nearest(q, out var d2); return d2; }).OrderBy(d => d).ToList();
        var inl = final.Where(d => d <= settings.MaxDistance * settings.MaxDistance).ToList();
        if (inl.Count < minPairs) inl = final.Take(minPairs).ToList();
        return inl.Count == 0 ? double.NaN : Math.Sqrt(inl.Average());
    }

    private static List<Vec3> WorldPoints(IEnumerable<ViewerObject> objects, int maxPoints)
    {
        var all = new List<Vec3>();
        foreach (var vo in objects ?? Enumerable.Empty<ViewerObject>())
        {
            if (vo == null) continue;
            var m = MeshFactoryDotNet.VO.MatrixToWorld(vo);
            all.AddRange(MeshFactoryDotNet.VO.Positions(vo).Select(m.Mult));
        }
        if (all.Count <= maxPoints) return all;
        double stride = (double)all.Count / maxPoints;
        return Enumerable.Range(0, maxPoints).Select(i => all[(int)(i * stride)]).ToList();
    }

    // Least-squares rigid transform (rotation + translation) mapping src[i] onto dst[i] (Horn 1987, unit quaternion).
    private static Matrix4 RigidTransform(IReadOnlyList<Vec3> src, IReadOnlyList<Vec3> dst)
    {
        int n = Math.Min(src.Count, dst.Count);
        if (n == 0) return Matrix4.Identity;
        var cs = Vec3.Zero; var cd = Vec3.Zero;
        for (int i = 0; i < n; i++) { cs += src[i]; cd += dst[i]; }
        cs /= n; cd /= n;
        double sxx = 0, sxy = 0, sxz = 0, syx = 0, syy = 0, syz = 0, szx = 0, szy = 0, szz = 0;
        for (int i = 0; i < n; i++)
        {
            var a = src[i] - cs; var b = dst[i] - cd;
            sxx += a.x * b.x; sxy += a.x * b.y; sxz += a.x * b.z;
            syx += a.y * b.x; syy += a.y * b.y; syz += a.y * b.z;
            szx += a.z * b.x; szy += a.z * b.y; szz += a.z * b.z;
        }
        var N = new double[4, 4]
        {
            { sxx + syy + szz, syz - szy, szx - sxz, sxy - syx },
            { syz - szy, sxx - syy - szz, sxy + syx, szx + sxz },
            { szx - sxz, sxy + syx, -sxx + syy - szz, syz + szy },
            { sxy - syx, szx + sxz, syz + szy, -sxx - syy + szz },
        };
        var q = LargestEigenvector(N);
        double w = q[0], x = q[1], y = q[2], z = q[3];
        // Column-vector rotation R, stored transposed for the row-vector convention.
        double r00 = w * w + x * x - y * y - z * z, r01 = 2 * (x * y - w * z), r02 = 2 * (x * z + w * y);
        double r10 = 2 * (x * y + w * z), r11 = w * w - x * x + y * y - z * z, r12 = 2 * (y * z - w * x);
        double r20 = 2 * (x * z - w * y), r21 = 2 * (y * z + w * x), r22 = w * w - x * x - y * y + z * z;
        var rot = new Matrix4(r00, r10, r20, 0, r01, r11, r21, 0, r02, r12, r22, 0, 0, 0, 0, 1);
        var t = cd - rot.MultDirMatrix(cs);
        rot._30 = t.x; rot._31 = t.y; rot._32 = t.z;
        return rot;
    }

    // Eigenvector of the largest eigenvalue of a symmetric 4x4 matrix (cyclic Jacobi rotations).
    private static double[] LargestEigenvector(double[,] a)
    {
        const int n = 4;
        var v = new double[n, n];
        for (int i = 0; i < n; i++) v[i, i] = 1;
        for (int sweep = 0; sweep < 50; sweep++)
        {
            double off = 0;
            for (int p = 0; p < n; p++) for (int q = p + 1; q < n; q++) off += a[p, q] * a[p, q];
            if (off < 1e-24) break;
            for (int p = 0; p < n; p++)
                for (int q = p + 1; q < n; q++)
                {
                    if (Math.Abs(a[p, q]) < 1e-300) continue;
                    double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                    double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                    if (theta == 0) t = 1;
                    double c = 1 / Math.Sqrt(t * t + 1), s = t * c;
                    for (int k = 0; k < n; k++)
                    {
                        double akp = a[k, p], akq = a[k, q];
                        a[k, p] = c * akp - s * akq; a[k, q] = s * akp + c * akq;
                    }
                    for (int k = 0; k < n; k++)
                    {
                        double apk = a[p, k], aqk = a[q, k];
                        a[p, k] = c * apk - s * aqk; a[q, k] = s * apk + c * aqk;
                    }
                    for (int k = 0; k < n; k++)
                    {
                        double vkp = v[k, p], vkq = v[k, q];
                        v[k, p] = c * vkp - s * vkq; v[k, q] = s * vkp + c * vkq;
                    }
                }
        }
        int best = 0;
        for (int i = 1; i < n; i++) if (a[i, i] > a[best, best]) best = i;
        var r = new double[n];
        double len = 0;
        for (int i = 0; i < n; i++) { r[i] = v[i, best]; len += r[i] * r[i]; }
        len = Math.Sqrt(len);
        for (int i = 0; i < n; i++) r[i] /= len;
        return r;
    }

    // ---------------- 2D point pairs ----------------

    // Best 2D similarity in the plane perpendicular to 'planeNormal' (default Z) mapping each Key onto its Value: rotation, translation,
    // uniform scale when allowScaling (a mirrored fit is taken when it is clearly better), plus the mean offset along the normal.
    // Returns the RMS residual; NaN when underconstrained (fewer than 2 distinct pairs).
    public static double PointToPointRegistration2D(List<KeyValuePair<Vec3, Vec3>> pairs, ref Matrix4 matrix, bool allowScaling)
        => PointToPointRegistration2D(pairs, ref matrix, allowScaling, Vec3.AxisZ);
    public static double PointToPointRegistration2D(List<KeyValuePair<Vec3, Vec3>> pairs, ref Matrix4 matrix, bool allowScaling, Vec3 planeNormal)
    {
        var valid = pairs?.Where(p => !p.Key.isNaN_Or_Infinity && !p.Value.isNaN_Or_Infinity).ToList() ?? new List<KeyValuePair<Vec3, Vec3>>();
        if (valid.Count < 2 || planeNormal.isNaN_Or_Infinity || planeNormal.isZeroVector) return double.NaN;
        var n = planeNormal.GetNormalized();
        var pl = new CPlane(n, 0.0);
        Vec3 e1 = pl.BasisVector0, e2 = pl.BasisVector1;
        var s = valid.Select(p => (u: p.Key.Dot(e1), v: p.Key.Dot(e2), h: p.Key.Dot(n))).ToList();
        var d = valid.Select(p => (u: p.Value.Dot(e1), v: p.Value.Dot(e2), h: p.Value.Dot(n))).ToList();
        double su = s.Average(x => x.u), sv = s.Average(x => x.v), du = d.Average(x => x.u), dv = d.Average(x => x.v);
        double th = d.Average(x => x.h) - s.Average(x => x.h);
        double ss = s.Sum(x => (x.u - su) * (x.u - su) + (x.v - sv) * (x.v - sv));
        if (ss < 1e-24) return double.NaN;

        (double A, double B, double C, double D, double err) Fit(bool mirror)
        {
            // w = a * z (or a * conj(z)) with complex a = ar + i ai.
            double ar = 0, ai = 0;
            for (int i = 0; i < s.Count; i++)
            {
                double zu = s[i].u - su, zv = (s[i].v - sv) * (mirror ? -1 : 1), wu = d[i].u - du, wv = d[i].v - dv;
                ar += zu * wu + zv * wv; ai += zu * wv - zv * wu;
            }
            ar /= ss; ai /= ss;
            if (!allowScaling) { double l = Math.Sqrt(ar * ar + ai * ai); if (l > 0) { ar /= l; ai /= l; } else ar = 1; }
            double A = ar, B = mirror ? ai : -ai, C = ai, D = mirror ? -ar : ar;
            double err = 0;
            for (int i = 0; i < s.Count; i++)
            {
                double pu = A * (s[i].u - su) + B * (s[i].v - sv) + du - d[i].u, pv = C * (s[i].u - su) + D * (s[i].v - sv) + dv - d[i].v;
                double ph = s[i].h + th - d[i].h;
                err += pu * pu + pv * pv + ph * ph;
            }
            return (A, B, C, D, Math.Sqrt(err / s.Count));
        }
        var proper = Fit(false);
        var mirrored = Fit(true);
        var f = mirrored.err < 0.5 * proper.err ? mirrored : proper;
        double tx = du - (f.A * su + f.B * sv), ty = dv - (f.C * su + f.D * sv);
        var img1 = e1 * f.A + e2 * f.C;   // image of e1
        var img2 = e1 * f.B + e2 * f.D;   // image of e2
        var m = Matrix4.Identity;
        for (int k = 0; k < 3; k++) m.SetRow(k, img1 * e1[k] + img2 * e2[k] + n * n[k]);
        m.SetRow(3, e1 * tx + e2 * ty + n * th);
        matrix = m;
        return f.err;
    }

    // ---------------- marking ----------------

    // Removes from 'objectsToCut' every triangle with a vertex closer than 'distance' to the surface of 'referenceObjects' (world).
    // Vertices on the new borders get 'labelForNewBorder' (when not default). Returns the number of near vertices found.
    public static int MarkNearVertices(List<ViewerObject> objectsToCut, List<ViewerObject> referenceObjects, double distance, FeatureLabel labelForNewBorder = default)
    {
        var refMeshes = (referenceObjects ?? new List<ViewerObject>()).Where(r => r != null).Select(r => { var mm = MeshFactoryDotNet.GetMesh(r); mm.Transform(MeshFactoryDotNet.VO.MatrixToWorld(r)); return mm; }).ToList();
        var refPts = refMeshes.SelectMany(m => m.Vertices).ToList();
        if (refPts.Count == 0 || !(distance > 0)) return 0;
        var tree = new MeshFactoryDotNet.PointKdTree(refPts);
        // Triangles of the reference around each reference vertex, for exact point-surface distances.
        var triOf = new List<(Vec3 a, Vec3 b, Vec3 c)>[refPts.Count];
        int off = 0;
        foreach (var rm in refMeshes)
        {
            for (int t = 0; t < rm.TriangleCount; t++)
                for (int k = 0; k < 3; k++) (triOf[off + rm.Triangles[t * 3 + k]] ??= new List<(Vec3, Vec3, Vec3)>()).Add((rm.TriangleVertex(t, 0), rm.TriangleVertex(t, 1), rm.TriangleVertex(t, 2)));
            off += rm.VertexCount;
        }
        double maxEdge = refMeshes.SelectMany(m => Enumerable.Range(0, m.TriangleCount).Select(t => Math.Max(m.TriangleVertex(t, 0).distanceTo(m.TriangleVertex(t, 1)), Math.Max(m.TriangleVertex(t, 1).distanceTo(m.TriangleVertex(t, 2)), m.TriangleVertex(t, 2).distanceTo(m.TriangleVertex(t, 0)))))).DefaultIfEmpty(0).Max();
        int total = 0;
        foreach (var vo in objectsToCut ?? new List<ViewerObject>())
        {
            if (vo == null) continue;
            var mesh = MeshFactoryDotNet.GetMesh(vo);
            var toWorld = MeshFactoryDotNet.VO.MatrixToWorld(vo);
            var near = new bool[mesh.VertexCount];
            int count = 0;
            for (int i = 0; i < mesh.VertexCount; i++)
            {
                var p = toWorld.Mult(mesh.Vertices[i]);
                bool isNear = false;
                foreach (int j in tree.WithinRadius(p, distance + maxEdge))
                {
                    if (refPts[j].distanceTo(p) < distance) { isNear = true; break; }
                    if (triOf[j] != null && triOf[j].Any(t => MeshFactoryDotNet.ClosestPointOnTriangle(p, t.a, t.b, t.c).distanceTo(p) < distance)) { isNear = true; break; }
                }
                if (isNear) { near[i] = true; count++; }
            }
            if (count == 0) continue;
            total += count;
            var drop = Enumerable.Range(0, mesh.TriangleCount).Where(t => near[mesh.Triangles[t * 3]] || near[mesh.Triangles[t * 3 + 1]] || near[mesh.Triangles[t * 3 + 2]]).ToList();
            mesh.RemoveTriangles(drop);
            if (!EqualityComparer<FeatureLabel>.Default.Equals(labelForNewBorder, default))
                foreach (var loop in mesh.BoundaryLoops()) foreach (var i in loop) mesh.SetFeatureLabel(i, labelForNewBorder);
            MeshFactoryDotNet.SetMesh(vo, mesh);
        }
        return total;
    }

    // Labels each vertex of 'targets' as above or below the surface of 'surfaces' along 'direction' (world): the line through the vertex along
    // the direction (bent towards the inverted vertex normal by normalWeightOrNaN) is intersected with the surface; a vertex whose nearest hit
    // lies ahead (along direction) is above, one whose nearest hit lies behind is below. Hits are only counted for distances in
    // [minDistance, maxDistance]; vertices without a hit count as above when missesCountAsAbove, else they stay unlabelled. Only vertices
    // carrying onlyVerticesWithLabel are processed when it is given. Afterwards the below region grows (dilationOrErosionSteps > 0) or shrinks
    // (< 0) by that many edge rings, but not farther than dilationOrErosionDistance when that is positive. Returns the number of below vertices.
    public static int MarkAboveOrBelowVertices(List<ViewerObject> surfaces, List<ViewerObject> targets, Vec3 direction, double minDistance, double maxDistance,
        bool onlyFirstHitAlongDirection, FeatureLabel aboveLabel, int belowLabel, double normalWeightOrNaN, double dilationOrErosionSteps,
        double dilationOrErosionDistance, FeatureLabel? onlyVerticesWithLabel, bool missesCountAsAbove, AsyncOperationWatchDog watchDog)
    {
        var below = (FeatureLabel)belowLabel;
        var surf = new MeshFactoryDotNet.Mesh();
        foreach (var s in surfaces ?? new List<ViewerObject>()) if (s != null) surf.Append(MeshFactoryDotNet.GetMesh(s), MeshFactoryDotNet.VO.MatrixToWorld(s));
        if (surf.TriangleCount == 0 || direction.isNaN_Or_Infinity || direction.isZeroVector) return 0;
        var dir = direction.GetNormalized();
        var grid = new TriangleGrid(surf);
        int totalBelow = 0;
        foreach (var vo in targets ?? new List<ViewerObject>())
        {
            if (vo == null) continue;
            var mesh = MeshFactoryDotNet.GetMesh(vo);
            var toWorld = MeshFactoryDotNet.VO.MatrixToWorld(vo);
            var normals = mesh.ComputeVertexNormals();
            var state = new int[mesh.VertexCount]; // 0 none, 1 above, 2 below
            for (int i = 0; i < mesh.VertexCount; i++)
            {
                if (watchDog != null && watchDog.CancellationPending) return totalBelow;
                if (onlyVerticesWithLabel.HasValue && !mesh.HasFeatureLabel(i, onlyVerticesWithLabel.Value)) continue;
                var p = toWorld.Mult(mesh.Vertices[i]);
                var d = dir;
                if (!double.IsNaN(normalWeightOrNaN)) { var nw = toWorld.MultDirMatrix(normals[i]).GetNormalized(); if (!nw.isNaN) d = (dir - nw * normalWeightOrNaN).GetNormalizedOrDefault(dir); }
                double best = double.NaN;
                foreach (var t in grid.Hits(p, d))
                {
                    if (Math.Abs(t) < minDistance || Math.Abs(t) > maxDistance) continue;
                    if (onlyFirstHitAlongDirection && t < 0) continue;
                    if (double.IsNaN(best) || Math.Abs(t) < Math.Abs(best)) best = t;
                }
                state[i] = double.IsNaN(best) ? (missesCountAsAbove ? 1 : 0) : (best >= 0 ? 1 : 2);
            }
            int steps = (int)Math.Round(dilationOrErosionSteps);
            if (steps != 0) GrowOrShrink(mesh, state, steps, dilationOrErosionDistance);
            for (int i = 0; i < mesh.VertexCount; i++)
            {
                if (state[i] == 1) MeshFactoryDotNet.VO.SetLabel(vo, i, MeshFactoryDotNet.VO.Label(vo, i) | aboveLabel);
                else if (state[i] == 2) { MeshFactoryDotNet.VO.SetLabel(vo, i, MeshFactoryDotNet.VO.Label(vo, i) | below); totalBelow++; }
            }
        }
        return totalBelow;
    }

    private static void GrowOrShrink(MeshFactoryDotNet.Mesh m, int[] state, int steps, double maxDistance)
    {
        var nb = new List<int>[m.VertexCount];
        for (int t = 0; t < m.TriangleCount; t++)
            for (int k = 0; k < 3; k++) (nb[m.Triangles[t * 3 + k]] ??= new List<int>()).AddRange(new[] { m.Triangles[t * 3 + (k + 1) % 3], m.Triangles[t * 3 + (k + 2) % 3] });
        int from = steps > 0 ? 1 : 2, to = steps > 0 ? 2 : 1;
        var origin = Enumerable.Range(0, m.VertexCount).Where(i => state[i] == to).Select(i => m.Vertices[i]).ToList();
        var tree = origin.Count > 0 ? new MeshFactoryDotNet.PointKdTree(origin) : null;
        for (int s = 0; s < Math.Abs(steps); s++)
        {
            var change = new List<int>();
            for (int i = 0; i < m.VertexCount; i++)
                if (state[i] == from && nb[i] != null && nb[i].Any(j => state[j] == to))
                {
                    if (maxDistance > 0 && tree != null) { tree.Nearest(m.Vertices[i], out var d2); if (Math.Sqrt(d2) > maxDistance) continue; }
                    change.Add(i);
                }
            if (change.Count == 0) break;
            foreach (var i in change) state[i] = to;
        }
    }

    // Uniform grid over the triangles' bounding boxes for line queries.
    private sealed class TriangleGrid
    {
        private readonly MeshFactoryDotNet.Mesh _m;
        private readonly ABox3 _box;
        private readonly double _cell;
        private readonly Dictionary<(int, int, int), List<int>> _cells = new Dictionary<(int, int, int), List<int>>();

        public TriangleGrid(MeshFactoryDotNet.Mesh m)
        {
            _m = m; _box = m.GetBoundingBox();
            var size = _box.Size;
            _cell = Math.Max(1e-6, Math.Max(size.x, Math.Max(size.y, size.z)) / Math.Max(1, Math.Pow(m.TriangleCount, 1.0 / 3.0)));
            for (int t = 0; t < m.TriangleCount; t++)
            {
                var tb = new ABox3(new[] { m.TriangleVertex(t, 0), m.TriangleVertex(t, 1), m.TriangleVertex(t, 2) });
                var lo = Cell(tb.Min); var hi = Cell(tb.Max);
                for (int x = lo.Item1; x <= hi.Item1; x++) for (int y = lo.Item2; y <= hi.Item2; y++) for (int z = lo.Item3; z <= hi.Item3; z++)
                    { if (!_cells.TryGetValue((x, y, z), out var l)) _cells[(x, y, z)] = l = new List<int>(); l.Add(t); }
            }
        }
        private (int, int, int) Cell(Vec3 p) => ((int)Math.Floor((p.x - _box.Min.x) / _cell), (int)Math.Floor((p.y - _box.Min.y) / _cell), (int)Math.Floor((p.z - _box.Min.z) / _cell));

        // Signed line parameters t (p + t d) of all intersections of the whole line with the mesh.
        public IEnumerable<double> Hits(Vec3 p, Vec3 d)
        {
            // Clip the line to the (slightly enlarged) bounding box, then walk it in half-cell steps.
            double t0 = double.NegativeInfinity, t1 = double.PositiveInfinity;
            for (int k = 0; k < 3; k++)
            {
                double lo = _box.Min[k] - _cell, hi = _box.Max[k] + _cell;
                if (Math.Abs(d[k]) < 1e-15) { if (p[k] < lo || p[k] > hi) yield break; continue; }
                double a = (lo - p[k]) / d[k], b = (hi - p[k]) / d[k];
                t0 = Math.Max(t0, Math.Min(a, b)); t1 = Math.Min(t1, Math.Max(a, b));
            }
            if (t0 > t1) yield break;
            var seen = new HashSet<int>();
            var fwd = new Ray(p, d); var bwd = new Ray(p, -d);
            for (double t = t0; t <= t1 + _cell; t += _cell * 0.5)
            {
                var c = Cell(p + d * t);
                for (int x = c.Item1 - 1; x <= c.Item1 + 1; x++) for (int y = c.Item2 - 1; y <= c.Item2 + 1; y++) for (int z = c.Item3 - 1; z <= c.Item3 + 1; z++)
                {
                    if (!_cells.TryGetValue((x, y, z), out var l)) continue;
                    foreach (var tri in l)
                    {
                        if (!seen.Add(tri)) continue;
                        Vec3 a = _m.TriangleVertex(tri, 0), b = _m.TriangleVertex(tri, 1), cc = _m.TriangleVertex(tri, 2);
                        double tf = fwd.IntersectTriangle(a, b, cc);
                        if (!double.IsNaN(tf)) { yield return tf; continue; }
                        double tb = bwd.IntersectTriangle(a, b, cc);
                        if (!double.IsNaN(tb)) yield return -tb;
                    }
                }
            }
        }
    }
}
