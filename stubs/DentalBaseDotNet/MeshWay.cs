// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshWay: an ordered vertex path on a mesh
// (typically a closed boundary loop), enumerable as Vertex handles.
using System.Collections;

namespace DentalBaseDotNet;

public partial class MeshWay : IEnumerable<Vertex>
{
    public ViewerObject Owner { get; set; }
    public List<int> VertexIndices { get; } = new List<int>();
    public bool IsClosed { get; set; } = true;

    public MeshWay() { }
    private MeshWay(ViewerObject owner, IEnumerable<int> vertexIndices, bool closed = true)
    {
        Owner = owner; VertexIndices.AddRange(vertexIndices); IsClosed = closed;
    }

    public int Count => VertexIndices.Count;
    // New list of the local vertex positions (callers may transform it in place).
    public List<Vec3> Points
    {
        get
        {
            if (Owner == null) return new List<Vec3>();
            int n = MeshFactoryDotNet.VO.VertexCount(Owner);
            return VertexIndices.Where(i => i >= 0 && i < n).Select(i => MeshFactoryDotNet.VO.Position(Owner, i)).ToList();
        }
    }
    public double Length
    {
        get
        {
            var p = Points; double l = 0;
            for (int i = 1; i < p.Count; i++) l += p[i].distanceTo(p[i - 1]);
            if (IsClosed && p.Count > 2) l += p[p.Count - 1].distanceTo(p[0]);
            return l;
        }
    }

    // Length of the path in world coordinates (closed loops include the closing edge).
    public double EuclideanLength
    {
        get
        {
            if (Owner == null) return Length;
            var m = MeshFactoryDotNet.VO.MatrixToWorld(Owner);
            var p = Points.Select(m.Mult).ToList(); double l = 0;
            for (int i = 1; i < p.Count; i++) l += p[i].distanceTo(p[i - 1]);
            if (IsClosed && p.Count > 2) l += p[p.Count - 1].distanceTo(p[0]);
            return l;
        }
    }

    // Sets the labels 'set' and clears the labels 'clear' on all vertices of the path.
    public void SetFeatureLabels(FeatureLabel set, FeatureLabel clear)
    {
        if (Owner == null) return;
        foreach (var i in VertexIndices)
            MeshFactoryDotNet.VO.SetLabel(Owner, i, (MeshFactoryDotNet.VO.Label(Owner, i) & ~clear) | set);
    }

    public IEnumerator<Vertex> GetEnumerator() => VertexIndices.Select(i => new Vertex(Owner, i)).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public static List<MeshWay> GetAllBoundaries(ViewerObject vo, bool sortForLongestFirst)
    {
        var mesh = MeshFactoryDotNet.GetMesh(vo);
        var ways = mesh == null ? new List<MeshWay>() : mesh.BoundaryLoops().Select(l => new MeshWay(vo, l)).ToList();
        return sortForLongestFirst ? ways.OrderByDescending(w => w.Length).ToList() : ways;
    }

    // Longest open boundary (by length, or by vertex count when byGeometricLength is false); null when the mesh is closed.
    public static MeshWay GetLongestBoundary(ViewerObject vo, bool byGeometricLength)
    {
        var all = GetAllBoundaries(vo, false);
        return byGeometricLength ? all.OrderByDescending(w => w.Length).FirstOrDefault() : all.OrderByDescending(w => w.Count).FirstOrDefault();
    }
    public static MeshWay GetLongestBoundary(ViewerObject vo) => GetLongestBoundary(vo, true);

    // Boundaries of the regions ("islands") made of triangles whose three vertices carry 'label'. The neighbour-mesh mode has no
    // meaning for a single mesh here and is ignored; with onlyTakeMeshBoundariesUnder != default only loops whose vertices all
    // carry that label are returned; loops with fewer than minimumNumberOfVertices vertices are dropped.
    public static List<MeshWay> GetAllBoundariesOfFeatureLabelIslands(ViewerObject vo, FeatureLabel label, int doNotEnterNeighborMeshesMode, FeatureLabel onlyTakeMeshBoundariesUnder, int minimumNumberOfVertices)
    {
        var mesh = MeshFactoryDotNet.GetMesh(vo);
        var result = new List<MeshWay>();
        if (mesh == null) return result;
        foreach (var loop in mesh.BoundaryLoops(t => mesh.HasFeatureLabel(mesh.Triangles[t * 3], label) && mesh.HasFeatureLabel(mesh.Triangles[t * 3 + 1], label) && mesh.HasFeatureLabel(mesh.Triangles[t * 3 + 2], label)))
        {
            if (loop.Count < Math.Max(1, minimumNumberOfVertices)) continue;
            if (!EqualityComparer<FeatureLabel>.Default.Equals(onlyTakeMeshBoundariesUnder, default) && !loop.All(i => mesh.HasFeatureLabel(i, onlyTakeMeshBoundariesUnder))) continue;
            result.Add(new MeshWay(vo, loop));
        }
        return result;
    }
}
