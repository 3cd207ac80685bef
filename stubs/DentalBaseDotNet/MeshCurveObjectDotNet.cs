// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshCurveObjectDotNet: a polyline along a vertex path of a mesh,
// placed like that mesh (points only, no triangles).
namespace DentalBaseDotNet;

[Serializable]
public partial class MeshCurveObjectDotNet : ViewerObject
{
    public MeshCurveObjectDotNet(ViewerObject owner, MeshWay way) : base(owner?.Viewer)
    {
        Type = ViewerObjectType.Curve;
        Owner = owner;
        if (owner != null) MatrixToWorld = owner.MatrixToWorld;
        SetMesh(way?.Points ?? new List<Vec3>(), Array.Empty<int>());
    }
    private ViewerObject Owner { get; }
}
