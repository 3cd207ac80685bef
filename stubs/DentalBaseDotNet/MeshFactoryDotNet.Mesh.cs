// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshFactoryDotNet+Mesh: triangle mesh data the MeshFactoryDotNet operations work on (a copy of a ViewerObject's mesh, see MeshFactoryDotNet.GetMesh/SetMesh).
// Indexed triangle list: Vertices (local coordinates) + Triangles (3 vertex indices per triangle, counter-clockwise seen from outside).
namespace DentalBaseDotNet;

public partial class MeshFactoryDotNet
{
    public sealed class Mesh
    {
        public List<Vec3> Vertices = new List<Vec3>();
        public List<int> Triangles = new List<int>();
        // Optional per-vertex data (null when absent, else one entry per vertex).
        public List<System.Drawing.Color> VertexColors;
        public List<Vec3> TextureCoordinates;
        // Per-vertex feature labels (flags), null when none are set.
        public List<FeatureLabel> VertexLabels;
        // Per-triangle output flags (one entry per triangle, the binary STL attribute word), null when absent.
        public List<int> TriangleFlags;

        public int VertexCount => Vertices.Count;
        public int TriangleCount => Triangles.Count / 3;

        public Mesh() { }
        public Mesh(IEnumerable<Vec3> vertices, IEnumerable<int> triangles)
        {
            Vertices.AddRange(vertices);
            Triangles.AddRange(triangles);
        }

        public int AddVertex(Vec3 p)
        {
            Vertices.Add(p);
            VertexColors?.Add(System.Drawing.Color.White);
            TextureCoordinates?.Add(Vec3.Zero);
            VertexLabels?.Add(default);
            return Vertices.Count - 1;
        }
        public int AddTriangle(int a, int b, int c) { Triangles.Add(a); Triangles.Add(b); Triangles.Add(c); return TriangleCount - 1; }
        public Vec3 TriangleVertex(int triangle, int corner) => Vertices[Triangles[triangle * 3 + corner]];
        public Vec3 TriangleCenter(int t) => (TriangleVertex(t, 0) + TriangleVertex(t, 1) + TriangleVertex(t, 2)) / 3.0;
        // Area-weighted (unnormalised) normal: (b-a) x (c-a).
        public Vec3 TriangleCross(int t) { var a = TriangleVertex(t, 0); return (TriangleVertex(t, 1) - a).Cross(TriangleVertex(t, 2) - a); }
        public Vec3 TriangleNormal(int t) => TriangleCross(t).GetNormalized();
        public double TriangleArea(int t) => TriangleCross(t).Length * 0.5;

        public Mesh Clone()
        {
            var m = new Mesh();
            m.Vertices.AddRange(Vertices);
            m.Triangles.AddRange(Triangles);
            if (VertexColors != null) m.VertexColors = new List<System.Drawing.Color>(VertexColors);
            if (TextureCoordinates != null) m.TextureCoordinates = new List<Vec3>(TextureCoordinates);
            if (VertexLabels != null) m.VertexLabels = new List<FeatureLabel>(VertexLabels);
            if (TriangleFlags != null) m.TriangleFlags = new List<int>(TriangleFlags);
            return m;
        }

        // Appends 'other' (optionally transformed); returns the index offset of its vertices.
        public int Append(Mesh other, Matrix4? transform = null)
        {
            int off = Vertices.Count;
            bool mirror = transform.HasValue && transform.Value.Det3 < 0;
            if (VertexColors == null && other.VertexColors != null && off > 0) VertexColors = Enumerable.Repeat(System.Drawing.Color.White, off).ToList();
            if (TextureCoordinates == null && other.TextureCoordinates != null && off > 0) TextureCoordinates = Enumerable.Repeat(Vec3.Zero, off).ToList();
            if (VertexLabels == null && other.VertexLabels != null) VertexLabels = Enumerable.Repeat(default(FeatureLabel), off).ToList();
            foreach (var v in other.Vertices) Vertices.Add(transform.HasValue ? transform.Value.Mult(v) : v);
            if (VertexColors != null) VertexColors.AddRange(other.VertexColors ?? Enumerable.Repeat(System.Drawing.Color.White, other.VertexCount));
            if (TextureCoordinates != null) TextureCoordinates.AddRange(other.TextureCoordinates ?? Enumerable.Repeat(Vec3.Zero, other.VertexCount));
            if (VertexLabels != null) VertexLabels.AddRange(other.VertexLabels ?? Enumerable.Repeat(default(FeatureLabel), other.VertexCount));
            for (int t = 0; t < other.TriangleCount; t++)
            {
                int a = other.Triangles[t * 3] + off, b = other.Triangles[t * 3 + 1] + off, c = other.Triangles[t * 3 + 2] + off;
                if (mirror) AddTriangle(a, c, b); else AddTriangle(a, b, c);
            }
            return off;
        }

        // Transforms all vertices; a mirroring matrix (Det3 < 0) also flips the winding so normals stay outward.
        public void Transform(Matrix4 m)
        {
            for (int i = 0; i < Vertices.Count; i++) Vertices[i] = m.Mult(Vertices[i]);
            if (m.Det3 < 0) InvertOrientation();
        }
        public void InvertOrientation()
        {
            for (int t = 0; t < TriangleCount; t++) { int k = t * 3; (Triangles[k + 1], Triangles[k + 2]) = (Triangles[k + 2], Triangles[k + 1]); }
        }

        public ABox3 GetBoundingBox(Matrix4? transform = null)
        {
            var box = new ABox3();
            foreach (var v in Vertices) box.ExtendBy(transform.HasValue ? transform.Value.Mult(v) : v);
            return box;
        }

        public List<Vec3> ComputeVertexNormals()
        {
            var n = Enumerable.Repeat(Vec3.Zero, Vertices.Count).ToList();
            for (int t = 0; t < TriangleCount; t++)
            {
                var c = TriangleCross(t);
                for (int k = 0; k < 3; k++) n[Triangles[t * 3 + k]] += c;
            }
            for (int i = 0; i < n.Count; i++) n[i] = n[i].GetNormalized();
            return n;
        }

        public void SetFeatureLabel(int vertex, FeatureLabel label, bool on = true)
        {
            VertexLabels ??= Enumerable.Repeat(default(FeatureLabel), Vertices.Count).ToList();
            VertexLabels[vertex] = on ? VertexLabels[vertex] | label : VertexLabels[vertex] & ~label;
        }
        // True when all bits of 'label' are set on the vertex (a zero label is never "set").
        public bool HasFeatureLabel(int vertex, FeatureLabel label)
            => VertexLabels != null && !EqualityComparer<FeatureLabel>.Default.Equals(label, default) && (VertexLabels[vertex] & label) == label;

        // Undirected edge key.
        public static long EdgeKey(int a, int b) => a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;

        // Directed edges that have no opposite directed edge (i.e. open boundary edges), as from -> to
        // in the winding of their triangle. Edges shared by more than two triangles are not boundaries.
        public Dictionary<int, List<int>> BoundaryEdges(Func<int, bool> triangleFilter = null)
        {
            var count = new Dictionary<long, int>();
            for (int t = 0; t < TriangleCount; t++)
            {
                if (triangleFilter != null && !triangleFilter(t)) continue;
                for (int k = 0; k < 3; k++)
                {
                    long e = EdgeKey(Triangles[t * 3 + k], Triangles[t * 3 + (k + 1) % 3]);
                    count[e] = count.TryGetValue(e, out var c) ? c + 1 : 1;
                }
            }
            var next = new Dictionary<int, List<int>>();
            for (int t = 0; t < TriangleCount; t++)
            {
                if (triangleFilter != null && !triangleFilter(t)) continue;
                for (int k = 0; k < 3; k++)
                {
                    int a = Triangles[t * 3 + k], b = Triangles[t * 3 + (k + 1) % 3];
                    if (count[EdgeKey(a, b)] != 1) continue;
                    if (!next.TryGetValue(a, out var l)) next[a] = l = new List<int>();
                    l.Add(b);
                }
            }
            return next;
        }

        // Closed boundary loops (vertex index lists, not repeating the first vertex), following the
        // winding of the adjacent triangles. Non-manifold branchings are split greedily.
        public List<List<int>> BoundaryLoops(Func<int, bool> triangleFilter = null)
        {
            var next = BoundaryEdges(triangleFilter);
            var loops = new List<List<int>>();
            foreach (int start in next.Keys.OrderBy(k => k).ToList())
            {
                while (next.TryGetValue(start, out var outs) && outs.Count > 0)
                {
                    var loop = new List<int> { start };
                    int cur = start;
                    while (true)
                    {
                        if (!next.TryGetValue(cur, out var o) || o.Count == 0) break;
                        int nx = o[o.Count - 1];
                        o.RemoveAt(o.Count - 1);
                        if (nx == start) break;
                        loop.Add(nx);
                        cur = nx;
                        if (loop.Count > Vertices.Count + 1) break;
                    }
                    if (loop.Count >= 2) loops.Add(loop);
                }
            }
            return loops;
        }

        // Removes vertices no triangle uses (keeps per-vertex data and labels consistent).
        public void RemoveUnusedVertices()
        {
            var used = new bool[Vertices.Count];
            foreach (var i in Triangles) used[i] = true;
            var map = new int[Vertices.Count];
            var nv = new List<Vec3>(); var nc = VertexColors != null ? new List<System.Drawing.Color>() : null; var nt = TextureCoordinates != null ? new List<Vec3>() : null;
            var nl = VertexLabels != null ? new List<FeatureLabel>() : null;
            for (int i = 0; i < Vertices.Count; i++)
            {
                if (!used[i]) { map[i] = -1; continue; }
                map[i] = nv.Count; nv.Add(Vertices[i]); nc?.Add(VertexColors[i]); nt?.Add(TextureCoordinates[i]); nl?.Add(VertexLabels[i]);
            }
            for (int k = 0; k < Triangles.Count; k++) Triangles[k] = map[Triangles[k]];
            Vertices = nv; VertexColors = nc; TextureCoordinates = nt; VertexLabels = nl;
        }

        // Merges vertices with identical coordinates (e.g. after loading an STL triangle soup).
        public void MergeIdenticalVertices()
        {
            var index = new Dictionary<Vec3, int>();
            var map = new int[Vertices.Count];
            for (int i = 0; i < Vertices.Count; i++)
            {
                if (!index.TryGetValue(Vertices[i], out var j)) index[Vertices[i]] = j = i;
                map[i] = j;
            }
            for (int k = 0; k < Triangles.Count; k++) Triangles[k] = map[Triangles[k]];
            RemoveDegenerateTriangles();
            RemoveUnusedVertices();
        }

        public void RemoveDegenerateTriangles()
        {
            var nt = new List<int>(Triangles.Count);
            for (int t = 0; t < TriangleCount; t++)
            {
                int a = Triangles[t * 3], b = Triangles[t * 3 + 1], c = Triangles[t * 3 + 2];
                if (a == b || b == c || a == c) continue;
                nt.Add(a); nt.Add(b); nt.Add(c);
            }
            Triangles = nt;
        }

        // Removes triangles by index (then unused vertices).
        public void RemoveTriangles(IEnumerable<int> triangles)
        {
            var drop = new HashSet<int>(triangles);
            var nt = new List<int>(Triangles.Count);
            for (int t = 0; t < TriangleCount; t++) if (!drop.Contains(t)) { nt.Add(Triangles[t * 3]); nt.Add(Triangles[t * 3 + 1]); nt.Add(Triangles[t * 3 + 2]); }
            Triangles = nt;
            RemoveUnusedVertices();
        }

        // Signed volume (positive for a closed mesh with outward normals).
        public double SignedVolume()
        {
            double v = 0;
            for (int t = 0; t < TriangleCount; t++) v += TriangleVertex(t, 0).Dot(TriangleVertex(t, 1).Cross(TriangleVertex(t, 2)));
            return v / 6.0;
        }
    }
}
