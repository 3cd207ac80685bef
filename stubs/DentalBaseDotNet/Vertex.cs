// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Vertex: handle to one vertex of a ViewerObject's mesh.
namespace DentalBaseDotNet;

public partial class Vertex
{
    private ViewerObject Owner { get; }
    private int Index { get; }

    public Vertex(ViewerObject owner, int index) { Owner = owner; Index = index; }

    private bool Valid => Owner != null && Index >= 0 && Index < MeshFactoryDotNet.VO.VertexCount(Owner);
    // Local (mesh) coordinates.
    public Vec3 Position
    {
        get => Valid ? MeshFactoryDotNet.VO.Position(Owner, Index) : Vec3.NaN;
        set { if (Valid) MeshFactoryDotNet.VO.SetPosition(Owner, Index, value); }
    }
    public void ActivateFeatureLabel(FeatureLabel label) { if (Valid) MeshFactoryDotNet.VO.SetLabel(Owner, Index, MeshFactoryDotNet.VO.Label(Owner, Index) | label); }

    // True when the edge to 'other' belongs to exactly one triangle.
    public bool IsBoundaryEdge(Vertex other)
    {
        if (other == null || !ReferenceEquals(other.Owner, Owner) || !Valid) return false;
        var tri = MeshFactoryDotNet.VO.Triangles(Owner);
        int n = 0;
        for (int k = 0; k + 2 < tri.Length; k += 3)
        {
            bool a = tri[k] == Index || tri[k + 1] == Index || tri[k + 2] == Index;
            bool b = tri[k] == other.Index || tri[k + 1] == other.Index || tri[k + 2] == other.Index;
            if (a && b) n++;
        }
        return n == 1;
    }

    public override bool Equals(object obj) => obj is Vertex v && ReferenceEquals(v.Owner, Owner) && v.Index == Index;
    public override int GetHashCode() => (Owner?.GetHashCode() ?? 0) * 31 + Index;
}
