// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.Triangle: handle to one triangle of a ViewerObject's mesh.
namespace DentalBaseDotNet;

public partial class Triangle
{
    private ViewerObject Owner { get; }
    private int Index { get; }

    public Triangle(ViewerObject owner, int index) { Owner = owner; Index = index; }

    public Vertex GetVertex(int corner)
    {
        if (corner < 0 || corner > 2) throw new ArgumentOutOfRangeException(nameof(corner));
        return new Vertex(Owner, MeshFactoryDotNet.VO.Triangles(Owner)[Index * 3 + corner]);
    }
    private (Vec3 a, Vec3 b, Vec3 c) Corners { get { var t = MeshFactoryDotNet.VO.Triangles(Owner); return (MeshFactoryDotNet.VO.Position(Owner, t[Index * 3]), MeshFactoryDotNet.VO.Position(Owner, t[Index * 3 + 1]), MeshFactoryDotNet.VO.Position(Owner, t[Index * 3 + 2])); } }
    // Local (mesh) coordinates.
    public Vec3 Center { get { var (a, b, c) = Corners; return (a + b + c) / 3.0; } }
}
