// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshFactoryDotNet: mesh operations of the native geometry kernel, computed here in C#.
//
// Mesh data and the load/save entry points, as ViewerObject uses them:
//  * The mesh lives in ViewerObject (local coordinates). The operations here work on a copy, MeshFactoryDotNet.Mesh
//    (file MeshFactoryDotNet.Mesh.cs: List<Vec3> Vertices, List<int> Triangles (3 per triangle, counter-clockwise = outward),
//    optional VertexLabels / VertexColors / TextureCoordinates / TriangleFlags, helpers Clone/Append/Transform/BoundaryLoops/...):
//    MeshFactoryDotNet.GetMesh(vo) copies vo's mesh out (GetVertexPositions, GetTriangleIndices, GetVertexFeatureLabel,
//    GetVertexColor when UseVertexColoring), MeshFactoryDotNet.SetMesh(vo, mesh) writes it back with vo.SetMesh(...).
//    Texture coordinates (ViewerObject keeps none) are kept here per object: GetTextureCoordinates(vo) / SetTextureCoordinates(vo, list).
//  * Load: MeshFactoryDotNet.MeshFiles.Load(fileName, out Mesh mesh, format = MeshFileFormat.Auto_Detect_By_Extension) -> RetVal,
//    or MeshFactoryDotNet.LoadMeshFromFile(vo, fileName, format) which also puts the mesh into vo.
//  * Save: MeshFactoryDotNet.MeshFiles.Save(mesh, fileName, format, Matrix4? transform = null) -> RetVal writes the vertices
//    multiplied by 'transform'; MeshFactoryDotNet.SaveMeshToFile(vo, fileName, format, transform) does it for vo's mesh, with its per-triangle output flags
//    (SetTriangleFeaturesByVertexFeatureLabels) in binary STL's attribute word (low 16 bits).
//    Formats: Stl/STLBinary/Default (binary STL), StlAscii, PLY (binary), POLYGON_VERTEX_FORMATTED_FILE_FORMAT_ASCII (ASCII PLY),
//    OFF/EOFF, OBJ; the encrypted formats return RetVal.UNKNOWN_FEATURE.
//  * Handles: new Vertex(vo, index), new Triangle(vo, index), MeshWay (vertex index loop of vo); positions are local coordinates.
using System.Runtime.CompilerServices;

namespace DentalBaseDotNet;

public partial class MeshFactoryDotNet
{
    private static readonly ConditionalWeakTable<ViewerObject, List<Vec3>> _texCoords = new ConditionalWeakTable<ViewerObject, List<Vec3>>();

    // Copy of the object's mesh (local coordinates).
    public static Mesh GetMesh(ViewerObject vo)
    {
        if (vo == null) return null;
        var m = new Mesh(VO.Positions(vo), VO.Triangles(vo));
        int n = m.VertexCount;
        m.VertexLabels = new List<FeatureLabel>(n);
        for (int i = 0; i < n; i++) m.VertexLabels.Add(VO.Label(vo, i));
        if (VO.UsesVertexColors(vo))
        {
            m.VertexColors = new List<System.Drawing.Color>(n);
            for (int i = 0; i < n; i++) m.VertexColors.Add(VO.Color(vo, i));
        }
        var tc = GetTextureCoordinates(vo);
        if (tc != null && tc.Count == n) m.TextureCoordinates = new List<Vec3>(tc);
        return m;
    }
    // Replaces the object's mesh by 'mesh' (local coordinates).
    public static void SetMesh(ViewerObject vo, Mesh mesh)
    {
        if (vo == null) throw new ArgumentNullException(nameof(vo));
        mesh ??= new Mesh();
        VO.SetMesh(vo, mesh.Vertices, mesh.Triangles, mesh.VertexLabels, mesh.VertexColors);
        SetTextureCoordinates(vo, mesh.TextureCoordinates);
    }

    public static List<Vec3> GetTextureCoordinates(ViewerObject vo)
    {
        if (vo == null) return null;
        lock (_texCoords) return _texCoords.TryGetValue(vo, out var l) ? l : null;
    }
    public static void SetTextureCoordinates(ViewerObject vo, IEnumerable<Vec3> textureCoordinates)
    {
        if (vo == null) return;
        lock (_texCoords)
        {
            _texCoords.Remove(vo);
            if (textureCoordinates != null) _texCoords.Add(vo, new List<Vec3>(textureCoordinates));
        }
    }

    public static RetVal LoadMeshFromFile(ViewerObject vo, string fileName, MeshFileFormat format = MeshFileFormat.Auto_Detect_By_Extension)
    {
        var rv = MeshFiles.Load(fileName, out var mesh, format);
        if (rv == RetVal.OK) { SetMesh(vo, mesh); vo.TextureFileNamePending = null; MeshFiles.StoreHeaderText(vo, fileName, format); }
        return rv;
    }
    public static RetVal SaveMeshToFile(ViewerObject vo, string fileName, MeshFileFormat format, Matrix4? transform = null)
    {
        if (vo == null) return RetVal.INVALID_PARAMS;
        var m = GetMesh(vo);
        m.TriangleFlags = new List<int>(VO.TriangleFeatures(vo));
        return MeshFiles.Save(m, fileName, format, transform);
    }

    private static Matrix4 ToWorld(ViewerObject vo) => VO.MatrixToWorld(vo);
    private static Matrix4 FromWorld(ViewerObject vo) => VO.MatrixToWorld(vo).Inverse();

    // ---------------- topology queries ----------------

    // All open boundary loops of the mesh; returns their number.
    public static int find_all_boundaries(ViewerObject vo, List<MeshWay> boundaries, bool sortForLongestFirst = false, int minimumNumberOfVertices = 0)
    {
        if (vo == null || boundaries == null) throw new ArgumentNullException(vo == null ? nameof(vo) : nameof(boundaries));
        var found = MeshWay.GetAllBoundaries(vo, sortForLongestFirst).Where(w => w.Count >= minimumNumberOfVertices).ToList();
        boundaries.AddRange(found);
        return found.Count;
    }

    // Open edges, vertices on them, boundary loops, closed shells (connected components without boundary) and V - E + F.
    public static void Get_OpenEdges_BoundaryPoints_And_EulerCharateristic(ViewerObject vo, out int numberOfOpenEdges, out int numberOfBoundaryVertices,
        out int numberOfBoundaries, out int numberOfClosedShells, out int eulerCharacteristic)
    {
        var m = GetMesh(vo);
        var edgeCount = new Dictionary<long, int>();
        var used = new HashSet<int>(m.Triangles);
        for (int t = 0; t < m.TriangleCount; t++)
            for (int k = 0; k < 3; k++)
            {
                long e = Mesh.EdgeKey(m.Triangles[t * 3 + k], m.Triangles[t * 3 + (k + 1) % 3]);
                edgeCount[e] = edgeCount.TryGetValue(e, out var c) ? c + 1 : 1;
            }
        var open = edgeCount.Where(kv => kv.Value == 1).Select(kv => kv.Key).ToList();
        numberOfOpenEdges = open.Count;
        var bverts = new HashSet<int>();
        foreach (var e in open) { bverts.Add((int)(e >> 32)); bverts.Add((int)(e & 0xffffffff)); }
        numberOfBoundaryVertices = bverts.Count;
        numberOfBoundaries = m.BoundaryLoops().Count;
        eulerCharacteristic = used.Count - edgeCount.Count + m.TriangleCount;
        var comp = ComponentsOfVertices(m);
        numberOfClosedShells = comp.Where(kv => used.Contains(kv.Key)).Select(kv => kv.Value).Distinct().Count(c => !bverts.Any(b => comp[b] == c));
    }

    // Connected components (union-find over triangle edges): vertex -> component id.
    private static Dictionary<int, int> ComponentsOfVertices(Mesh m)
    {
        var parent = Enumerable.Range(0, m.VertexCount).ToArray();
        int Find(int x) { while (parent[x] != x) { parent[x] = parent[parent[x]]; x = parent[x]; } return x; }
        for (int t = 0; t < m.TriangleCount; t++)
        {
            int a = Find(m.Triangles[t * 3]), b = Find(m.Triangles[t * 3 + 1]), c = Find(m.Triangles[t * 3 + 2]);
            parent[b] = a; parent[Find(c)] = a;
        }
        var r = new Dictionary<int, int>();
        for (int i = 0; i < m.VertexCount; i++) r[i] = Find(i);
        return r;
    }

    // Checks the requested MeshErrorFlags; 'errorFlags' receives the problems found. True when none of the requested problems exists.
    public static bool check_validity(ViewerObject vo, ref int errorFlags, int flagsToCheck)
    {
        var found = CheckMesh(GetMesh(vo), (MeshErrorFlags)flagsToCheck);
        errorFlags = (int)found;
        return found == MeshErrorFlags.None;
    }
    private static MeshErrorFlags CheckMesh(Mesh m, MeshErrorFlags check = MeshErrorFlags.All)
    {
        var f = MeshErrorFlags.None;
        if (m.Triangles.Any(i => i < 0 || i >= m.VertexCount)) return (MeshErrorFlags.InvalidIndices & check);
        if ((check & MeshErrorFlags.NaNVertices) != 0 && m.Vertices.Any(v => v.isNaN_Or_Infinity)) f |= MeshErrorFlags.NaNVertices;
        var directed = new Dictionary<long, int>();
        var undirected = new Dictionary<long, int>();
        bool inconsistent = false;
        for (int t = 0; t < m.TriangleCount; t++)
        {
            if ((check & MeshErrorFlags.DegenerateTriangles) != 0 && !(m.TriangleArea(t) > 0)) f |= MeshErrorFlags.DegenerateTriangles;
            for (int k = 0; k < 3; k++)
            {
                int a = m.Triangles[t * 3 + k], b = m.Triangles[t * 3 + (k + 1) % 3];
                long d = ((long)a << 32) | (uint)b;
                if (directed.ContainsKey(d)) inconsistent = true; else directed[d] = t;
                long u = Mesh.EdgeKey(a, b);
                undirected[u] = undirected.TryGetValue(u, out var c) ? c + 1 : 1;
            }
        }
        if (inconsistent) f |= MeshErrorFlags.UnconsistentNormals;
        bool open = undirected.Values.Any(c => c == 1);
        if (open) f |= MeshErrorFlags.OpenBoundaries;
        if (undirected.Values.Any(c => c > 2)) f |= MeshErrorFlags.NonManifoldEdges;
        if (!inconsistent && !open && m.TriangleCount > 0 && m.SignedVolume() < 0) f |= MeshErrorFlags.FlippedNormals;
        if ((check & MeshErrorFlags.UnusedVertices) != 0) { var used = new HashSet<int>(m.Triangles); if (used.Count < m.VertexCount) f |= MeshErrorFlags.UnusedVertices; }
        return f & check;
    }

    // ---------------- hole closing / extrusion ----------------

    // Closes open boundary loops with triangle fans: around a new centre vertex (useCentroidVertex) or from the first loop vertex.
    // Only loops with at most maxNumberOfBoundaryVertices vertices and a diameter up to maxHoleDiameter are closed. Returns the number closed.
    public static int closeHolesByFans(ViewerObject vo, int maxNumberOfBoundaryVertices = int.MaxValue, float maxHoleDiameter = float.MaxValue, FeatureLabel labelForNewVertices = default, bool useCentroidVertex = true)
    {
        var m = GetMesh(vo);
        int closed = CloseHolesByFans(m, maxNumberOfBoundaryVertices, maxHoleDiameter, labelForNewVertices, useCentroidVertex);
        if (closed > 0) SetMesh(vo, m);
        return closed;
    }
    private static int CloseHolesByFans(Mesh m, int maxNumberOfBoundaryVertices = int.MaxValue, double maxHoleDiameter = double.MaxValue, FeatureLabel labelForNewVertices = default, bool useCentroidVertex = true)
    {
        int closed = 0;
        foreach (var loop in m.BoundaryLoops())
        {
            if (loop.Count < 3 || loop.Count > maxNumberOfBoundaryVertices) continue;
            var pts = loop.Select(i => m.Vertices[i]).ToList();
            double diam = 0;
            for (int i = 0; i < pts.Count; i++) for (int j = i + 1; j < pts.Count; j++) diam = Math.Max(diam, pts[i].distanceTo(pts[j]));
            if (diam > maxHoleDiameter) continue;
            // The loop runs along its triangles' winding (a -> b), so each closing triangle uses b -> a.
            if (useCentroidVertex)
            {
                var c = pts.Aggregate(Vec3.Zero, (s, p) => s + p) / pts.Count;
                int ci = m.AddVertex(c);
                if (!EqualityComparer<FeatureLabel>.Default.Equals(labelForNewVertices, default)) m.SetFeatureLabel(ci, labelForNewVertices);
                if (m.VertexColors != null) m.VertexColors[ci] = m.VertexColors[loop[0]];
                for (int i = 0; i < loop.Count; i++) m.AddTriangle(loop[(i + 1) % loop.Count], loop[i], ci);
            }
            else
                for (int i = 1; i + 1 < loop.Count; i++) m.AddTriangle(loop[0], loop[i + 1], loop[i]);
            closed++;
        }
        return closed;
    }

    // Extrudes an open boundary loop by 'length' along 'direction' (world) in 'slices' rings of new side triangles. With flattenEnd the last ring
    // is put into one plane perpendicular to the direction (at the farthest extruded point). New vertices get labelForNewVertices; the new open
    // boundary is returned in resultingBoundary (when given).
    public static RetVal extrudeBoundary(ViewerObject vo, MeshWay boundary, Vec3 direction, double length, int slices, bool flattenEnd,
        FeatureLabel? labelForNewVertices = null, MeshWay resultingBoundary = null)
    {
        if (vo == null || boundary == null || boundary.Count < 2 || direction.isNaN_Or_Infinity || direction.isZeroVector || slices < 1) return RetVal.INVALID_PARAMS;
        var m = GetMesh(vo);
        var localDisp = FromWorld(vo).MultDirMatrix(direction.GetNormalized() * length);
        var ring = boundary.VertexIndices.ToList();
        var next = m.BoundaryEdges();
        // Follow the winding of the adjacent triangles (edge a -> b must be a boundary edge).
        if (!(next.TryGetValue(ring[0], out var o) && o.Contains(ring[1]))) ring.Reverse();
        var start = ring.Select(i => m.Vertices[i]).ToList();
        var dn = localDisp.GetNormalized();
        double far = start.Max(p => p.Dot(dn)) + localDisp.Length;
        for (int s = 1; s <= slices; s++)
        {
            var newRing = new List<int>(ring.Count);
            for (int i = 0; i < ring.Count; i++)
            {
                var p = start[i] + localDisp * ((double)s / slices);
                if (flattenEnd && s == slices) p += dn * (far - p.Dot(dn));
                int vi = m.AddVertex(p);
                if (labelForNewVertices.HasValue) m.SetFeatureLabel(vi, labelForNewVertices.Value);
                if (m.VertexColors != null) m.VertexColors[vi] = m.VertexColors[ring[i]];
                newRing.Add(vi);
            }
            int n = ring.Count;
            for (int i = 0; i < n; i++)
            {
                int a = ring[i], b = ring[(i + 1) % n], a2 = newRing[i], b2 = newRing[(i + 1) % n];
                if (!boundary.IsClosed && i == n - 1) break;
                m.AddTriangle(b, a, a2);
                m.AddTriangle(b, a2, b2);
            }
            ring = newRing;
        }
        SetMesh(vo, m);
        if (resultingBoundary != null)
        {
            resultingBoundary.Owner = vo; resultingBoundary.IsClosed = boundary.IsClosed;
            resultingBoundary.VertexIndices.Clear(); resultingBoundary.VertexIndices.AddRange(ring);
        }
        return RetVal.OK;
    }

    // ---------------- cutting / refinement / texture ----------------

    // Cuts the mesh at a plane (world) and removes the part on the side the normal points to (removePositiveSide) or the other side.
    // Vertices created on the cut get labelForCutVertices. The opening is left open (callers close it).
    public static RetVal CutMeshByPlane(ViewerObject vo, CPlane plane, bool removePositiveSide, FeatureLabel labelForCutVertices)
    {
        if (vo == null || !plane.IsValid) return RetVal.INVALID_PARAMS;
        var m = GetMesh(vo);
        var local = plane.GetTransformed(FromWorld(vo));
        CutMesh(m, local, removePositiveSide, labelForCutVertices);
        SetMesh(vo, m);
        return RetVal.OK;
    }
    public static void CutMesh(Mesh m, CPlane plane, bool removePositiveSide, FeatureLabel labelForCutVertices)
    {
        double sign = removePositiveSide ? 1 : -1;
        var d = m.Vertices.Select(p => sign * plane.GetDistance(p)).ToArray();   // > 0: removed side
        var cut = new Dictionary<long, int>();
        int CutVertex(int a, int b)
        {
            long key = Mesh.EdgeKey(a, b);
            if (cut.TryGetValue(key, out var v)) return v;
            double t = d[a] / (d[a] - d[b]);
            v = m.AddVertex(m.Vertices[a] + (m.Vertices[b] - m.Vertices[a]) * t);
            if (!EqualityComparer<FeatureLabel>.Default.Equals(labelForCutVertices, default)) m.SetFeatureLabel(v, labelForCutVertices);
            if (m.VertexColors != null) m.VertexColors[v] = m.VertexColors[a];
            cut[key] = v;
            return v;
        }
        var result = new List<int>(m.Triangles.Count);
        int tc = m.TriangleCount;
        for (int t = 0; t < tc; t++)
        {
            int[] tri = { m.Triangles[t * 3], m.Triangles[t * 3 + 1], m.Triangles[t * 3 + 2] };
            int keep = tri.Count(i => d[i] <= 0);
            if (keep == 3) { result.AddRange(tri); continue; }
            if (keep == 0) continue;
            var poly = new List<int>(4);
            for (int k = 0; k < 3; k++)
            {
                int a = tri[k], b = tri[(k + 1) % 3];
                if (d[a] <= 0) poly.Add(a);
                if ((d[a] <= 0) != (d[b] <= 0) && d[a] != 0 && d[b] != 0) poly.Add(CutVertex(a, b));
            }
            for (int k = 1; k + 1 < poly.Count; k++) { result.Add(poly[0]); result.Add(poly[k]); result.Add(poly[k + 1]); }
        }
        m.Triangles = result;
        m.RemoveDegenerateTriangles();
        m.RemoveUnusedVertices();
    }

    // Splits every edge longer than maxEdgeLength at its midpoint (shared by both neighbours, so the mesh stays consistent) until none is longer.
    public static void MidPointSubdivisionConsistent(ViewerObject vo, float maxEdgeLength)
    {
        var m = GetMesh(vo);
        if (SubdivideLongEdges(m, maxEdgeLength) > 0) SetMesh(vo, m);
    }
    private static int SubdivideLongEdges(Mesh m, double maxEdgeLength, int maxIterations = 20)
    {
        if (!(maxEdgeLength > 0)) return 0;
        int total = 0;
        for (int it = 0; it < maxIterations; it++)
        {
            var mid = new Dictionary<long, int>();
            int Mid(int a, int b)
            {
                long key = Mesh.EdgeKey(a, b);
                if (mid.TryGetValue(key, out var v)) return v;
                if (m.Vertices[a].distanceTo(m.Vertices[b]) <= maxEdgeLength) return -1;
                v = m.AddVertex((m.Vertices[a] + m.Vertices[b]) * 0.5);
                if (m.VertexLabels != null) m.VertexLabels[v] = m.VertexLabels[a] & m.VertexLabels[b];
                if (m.VertexColors != null) { var ca = m.VertexColors[a]; var cb = m.VertexColors[b]; m.VertexColors[v] = System.Drawing.Color.FromArgb((ca.A + cb.A) / 2, (ca.R + cb.R) / 2, (ca.G + cb.G) / 2, (ca.B + cb.B) / 2); }
                if (m.TextureCoordinates != null) m.TextureCoordinates[v] = (m.TextureCoordinates[a] + m.TextureCoordinates[b]) * 0.5;
                mid[key] = v;
                return v;
            }
            var result = new List<int>(m.Triangles.Count * 2);
            int splits = 0;
            for (int t = 0; t < m.TriangleCount; t++)
            {
                int[] v = { m.Triangles[t * 3], m.Triangles[t * 3 + 1], m.Triangles[t * 3 + 2] };
                int[] e = { Mid(v[0], v[1]), Mid(v[1], v[2]), Mid(v[2], v[0]) };
                int n = e.Count(x => x >= 0);
                if (n == 0) { result.AddRange(v); continue; }
                splits++;
                int r = 0;
                if (n == 1) r = Array.FindIndex(e, x => x >= 0);
                else if (n == 2) r = (Array.FindIndex(e, x => x < 0) + 1) % 3;   // rotate so the unsplit edge is the last one
                int a = v[r], b = v[(r + 1) % 3], c = v[(r + 2) % 3], mab = e[r], mbc = e[(r + 1) % 3], mca = e[(r + 2) % 3];
                if (n == 1) result.AddRange(new[] { a, mab, c, mab, b, c });
                else if (n == 2) result.AddRange(new[] { mab, b, mbc, a, mab, mbc, a, mbc, c });
                else result.AddRange(new[] { a, mab, mca, mab, b, mbc, mca, mbc, c, mab, mbc, mca });
            }
            m.Triangles = result;
            total += splits;
            if (splits == 0) break;
        }
        return total;
    }

    // Texture coordinate u of every vertex := axis . p + offset (p local), v := 0; e.g. colouring by height along an axis.
    public static void EvaluateLinearFunctionalToTextureCoord(ViewerObject vo, Vec3 axis, float offset)
    {
        if (vo == null) return;
        var pts = VO.Positions(vo);
        SetTextureCoordinates(vo, pts.Select(p => new Vec3(axis.Dot(p) + offset, 0, 0)));
    }

    // The full image rectangle of a (possibly clipped) 2D image mesh, from its texture coordinates (u to the right, v downwards, 0..1):
    // the affine map p = O + u * R + v * D is fitted to the vertices. Corners: GetCorner(0) top left, 2 lower left, 4 top right, 6 lower right.
    public static OBox3 DeriveOriginalImage2DSizeUsing2DTextureCoordinates(ViewerObject vo)
    {
        var pts = (vo == null ? null : VO.Positions(vo));
        var tc = GetTextureCoordinates(vo);
        if (pts == null || tc == null || tc.Count != pts.Length || pts.Length < 3) return OBox3.EmptyBox;
        double s1 = 0, su = 0, sv = 0, suu = 0, suv = 0, svv = 0; Vec3 sp = Vec3.Zero, spu = Vec3.Zero, spv = Vec3.Zero;
        for (int i = 0; i < pts.Length; i++)
        {
            double u = tc[i].x, v = tc[i].y; var p = pts[i];
            s1 += 1; su += u; sv += v; suu += u * u; suv += u * v; svv += v * v; sp += p; spu += p * u; spv += p * v;
        }
        var a = new Matrix4(s1, su, sv, 0, su, suu, suv, 0, sv, suv, svv, 0, 0, 0, 0, 1).Inverse();
        if (a.isNaN_Or_Infinity) return OBox3.EmptyBox;
        Vec3 O = sp * a._00 + spu * a._01 + spv * a._02, R = sp * a._10 + spu * a._11 + spv * a._12, D = sp * a._20 + spu * a._21 + spv * a._22;
        return new OBox3(O + (R + D) * 0.5, R * 0.5, D * 0.5, Vec3.Zero);
    }

    // ---------------- distances ----------------

    // Nearest points (world) between two meshes: nearest vertex pair by k-d tree, refined on the triangles around both vertices. Returns the distance.
    public static double HeuristicDistanceAndNearestPointsBetweenTwoMeshes(ViewerObject a, ViewerObject b, out Vec3 nearestOnA, out Vec3 nearestOnB)
    {
        nearestOnA = Vec3.NaN; nearestOnB = Vec3.NaN;
        if (a == null || b == null) return double.NaN;
        var ma = GetMesh(a); ma.Transform(ToWorld(a));
        var mb = GetMesh(b); mb.Transform(ToWorld(b));
        if (ma.VertexCount == 0 || mb.VertexCount == 0) return double.NaN;
        var tree = new PointKdTree(mb.Vertices);
        int bestA = -1, bestB = -1; double best = double.PositiveInfinity;
        for (int i = 0; i < ma.VertexCount; i++)
        {
            int j = tree.Nearest(ma.Vertices[i], out var d2);
            if (j >= 0 && d2 < best) { best = d2; bestA = i; bestB = j; }
        }
        if (bestA < 0) return double.NaN;
        Vec3 pa = ma.Vertices[bestA], pb = mb.Vertices[bestB];
        for (int round = 0; round < 4; round++)
        {
            var qb = ClosestOnTrianglesAround(mb, bestB, pa);
            var qa = ClosestOnTrianglesAround(ma, bestA, qb);
            if (qa.distanceTo(qb) >= pa.distanceTo(pb) - 1e-12) break;
            pa = qa; pb = qb;
        }
        nearestOnA = pa; nearestOnB = pb;
        return pa.distanceTo(pb);
    }
    private static Vec3 ClosestOnTrianglesAround(Mesh m, int vertex, Vec3 p)
    {
        Vec3 best = m.Vertices[vertex]; double bd = best.distanceTo(p);
        for (int t = 0; t < m.TriangleCount; t++)
        {
            if (m.Triangles[t * 3] != vertex && m.Triangles[t * 3 + 1] != vertex && m.Triangles[t * 3 + 2] != vertex) continue;
            var q = ClosestPointOnTriangle(p, m.TriangleVertex(t, 0), m.TriangleVertex(t, 1), m.TriangleVertex(t, 2));
            double d = q.distanceTo(p);
            if (d < bd) { bd = d; best = q; }
        }
        return best;
    }

    // ---------------- booleans (approximate) ----------------

    // Approximate boolean: triangles are kept or dropped by whether their centre lies inside the other closed mesh (ray parity test).
    // There is no re-triangulation along the intersection curve, so the seam stays ragged. The result replaces 'target'.
    public static RetVal BooleanOperationOnMesh(BooleanOperationType operation, ViewerObject target, ViewerObject tool)
    {
        if (target == null || tool == null) return RetVal.INVALID_PARAMS;
        var a = GetMesh(target);
        var b = GetMesh(tool);
        b.Transform(ToWorld(tool) * FromWorld(target));
        var insideB = Enumerable.Range(0, a.TriangleCount).Select(t => IsInside(b, a.TriangleCenter(t))).ToArray();
        var insideA = Enumerable.Range(0, b.TriangleCount).Select(t => IsInside(a, b.TriangleCenter(t))).ToArray();
        var result = new Mesh { VertexLabels = a.VertexLabels != null || b.VertexLabels != null ? new List<FeatureLabel>() : null };
        var keepA = a.Clone(); keepA.Triangles = Filter(a, t => operation == BooleanOperationType.Intersection ? insideB[t] : !insideB[t]);
        var keepB = b.Clone(); keepB.Triangles = Filter(b, t => operation == BooleanOperationType.Union ? !insideA[t] : insideA[t]);
        if (operation == BooleanOperationType.Difference) keepB.InvertOrientation();
        result.Append(keepA); result.Append(keepB);
        result.RemoveUnusedVertices();
        SetMesh(target, result);
        return RetVal.OK;
    }
    private static List<int> Filter(Mesh m, Func<int, bool> keep)
    {
        var r = new List<int>();
        for (int t = 0; t < m.TriangleCount; t++) if (keep(t)) { r.Add(m.Triangles[t * 3]); r.Add(m.Triangles[t * 3 + 1]); r.Add(m.Triangles[t * 3 + 2]); }
        return r;
    }
    // Point-in-closed-mesh test: majority vote of ray parities along three skewed directions.
    private static bool IsInside(Mesh m, Vec3 p)
    {
        if (m.TriangleCount == 0) return false;
        var dirs = new[] { new Vec3(1, 0.0123, 0.0071), new Vec3(-0.0093, 1, 0.0137), new Vec3(0.0111, -0.0077, -1) };
        int votes = 0;
        foreach (var d in dirs)
        {
            var ray = new Ray(p, d);
            int hits = 0;
            for (int t = 0; t < m.TriangleCount; t++)
                if (!double.IsNaN(ray.IntersectTriangle(m.TriangleVertex(t, 0), m.TriangleVertex(t, 1), m.TriangleVertex(t, 2))) && ray.IntersectTriangle(m.TriangleVertex(t, 0), m.TriangleVertex(t, 1), m.TriangleVertex(t, 2)) > 1e-12) hits++;
            if ((hits & 1) == 1) votes++;
        }
        return votes >= 2;
    }

    // ---------------- primitives ----------------

    // Closed cylinder around 'center' along 'axis' (full 'height'), 'slices' segments around, 'stacks' rings along the side and
    // 'capRings' concentric rings on each cap. Side, top and bottom vertices get the given labels (shared rim vertices get both).
    public static ViewerObject CreateCylinder(Viewer viewer, Vec3 center, Vec3 axis, double radius, double height, int slices = 30, int stacks = 1, int capRings = 1,
        FeatureLabel sideLabel = default, FeatureLabel topLabel = default, FeatureLabel bottomLabel = default)
    {
        var vo = VO.Create(viewer);
        SetMesh(vo, CylinderMesh(center, axis, radius, height, slices, stacks, capRings, sideLabel, topLabel, bottomLabel));
        return vo;
    }
    public static Mesh CylinderMesh(Vec3 center, Vec3 axis, double radius, double height, int slices = 30, int stacks = 1, int capRings = 1,
        FeatureLabel sideLabel = default, FeatureLabel topLabel = default, FeatureLabel bottomLabel = default)
    {
        slices = Math.Max(3, slices); stacks = Math.Max(1, stacks); capRings = Math.Max(1, capRings);
        var a = axis.isZeroVector || axis.isNaN_Or_Infinity ? Vec3.AxisZ : axis.GetNormalized();
        var plane = new CPlane(a, 0.0);
        Vec3 u = plane.BasisVector0, v = a.Cross(u);
        var m = new Mesh { VertexLabels = new List<FeatureLabel>() };
        Vec3 P(double z, double r, int j) { double th = 2 * Math.PI * j / slices; return center + a * z + u * (r * Math.Cos(th)) + v * (r * Math.Sin(th)); }
        var side = new int[stacks + 1, slices];
        for (int i = 0; i <= stacks; i++)
            for (int j = 0; j < slices; j++)
            {
                side[i, j] = m.AddVertex(P(-height / 2 + height * i / stacks, radius, j));
                m.VertexLabels[side[i, j]] = sideLabel | (i == 0 ? bottomLabel : default) | (i == stacks ? topLabel : default);
            }
        for (int i = 0; i < stacks; i++)
            for (int j = 0; j < slices; j++)
            {
                int j1 = (j + 1) % slices;
                m.AddTriangle(side[i, j], side[i, j1], side[i + 1, j1]);
                m.AddTriangle(side[i, j], side[i + 1, j1], side[i + 1, j]);
            }
        foreach (var top in new[] { true, false })
        {
            double z = top ? height / 2 : -height / 2;
            var label = top ? topLabel : bottomLabel;
            int c = m.AddVertex(center + a * z); m.VertexLabels[c] = label;
            var rings = new int[capRings + 1][];
            rings[capRings] = Enumerable.Range(0, slices).Select(j => side[top ? stacks : 0, j]).ToArray();
            for (int k = 1; k < capRings; k++)
                rings[k] = Enumerable.Range(0, slices).Select(j => { int vi = m.AddVertex(P(z, radius * k / capRings, j)); m.VertexLabels[vi] = label; return vi; }).ToArray();
            for (int j = 0; j < slices; j++)
            {
                int j1 = (j + 1) % slices;
                if (top) m.AddTriangle(c, rings[1][j], rings[1][j1]); else m.AddTriangle(c, rings[1][j1], rings[1][j]);
                for (int k = 1; k < capRings; k++)
                {
                    if (top) { m.AddTriangle(rings[k][j], rings[k + 1][j], rings[k + 1][j1]); m.AddTriangle(rings[k][j], rings[k + 1][j1], rings[k][j1]); }
                    else { m.AddTriangle(rings[k][j], rings[k + 1][j1], rings[k + 1][j]); m.AddTriangle(rings[k][j], rings[k][j1], rings[k + 1][j1]); }
                }
            }
        }
        return m;
    }

    // Closed box mesh of an oriented box (outward normals).
    public static ViewerObject CreateBox(Viewer viewer, OBox3 box)
    {
        var vo = VO.Create(viewer);
        SetMesh(vo, BoxMesh(box));
        return vo;
    }
    public static Mesh BoxMesh(OBox3 box)
    {
        var m = new Mesh();
        if (box.IsEmpty) return m;
        for (int i = 0; i < 8; i++) m.AddVertex(box.GetCorner(i));
        for (int axis = 0; axis < 3; axis++)
            foreach (int side in new[] { 0, 1 })
            {
                int bit = 1 << axis, o1 = 1 << ((axis + 1) % 3), o2 = 1 << ((axis + 2) % 3);
                int b0 = side * bit;
                int[] q = { b0, b0 | o1, b0 | o1 | o2, b0 | o2 };
                var n = (m.Vertices[q[1]] - m.Vertices[q[0]]).Cross(m.Vertices[q[2]] - m.Vertices[q[0]]);
                var outward = (m.Vertices[q[0]] + m.Vertices[q[2]]) * 0.5 - box.Center;
                if (n.Dot(outward) < 0) Array.Reverse(q);
                m.AddTriangle(q[0], q[1], q[2]); m.AddTriangle(q[0], q[2], q[3]);
            }
        return m;
    }

    // Rectangle width x height in the local XY plane (normal +Z), centred at the origin or with its corner there; texture coordinates 0..1.
    public static ViewerObject CreatePlanePatch(Viewer viewer, double width, double height, bool centered, string name = null)
    {
        var vo = VO.Create(viewer);
        if (name != null) VO.SetNameShort(vo, name);
        double x0 = centered ? -width / 2 : 0, y0 = centered ? -height / 2 : 0;
        var m = new Mesh { TextureCoordinates = new List<Vec3>() };
        m.AddVertex(new Vec3(x0, y0, 0)); m.AddVertex(new Vec3(x0 + width, y0, 0)); m.AddVertex(new Vec3(x0 + width, y0 + height, 0)); m.AddVertex(new Vec3(x0, y0 + height, 0));
        m.TextureCoordinates[0] = new Vec3(0, 1, 0); m.TextureCoordinates[1] = new Vec3(1, 1, 0); m.TextureCoordinates[2] = new Vec3(1, 0, 0); m.TextureCoordinates[3] = new Vec3(0, 0, 0);
        m.AddTriangle(0, 1, 2); m.AddTriangle(0, 2, 3);
        SetMesh(vo, m);
        return vo;
    }
}
