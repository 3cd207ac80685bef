// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.ObjectPartInfo: a point found on an object's mesh (ray hit or nearest point).
namespace DentalBaseDotNet;

[Serializable]
public partial class ObjectPartInfo
{
    public ObjectPartInfo() { }
    public ObjectPartInfo(ViewerObject obj, Vec3 locationGlobal, Vec3 normalGlobal, int vertexIndex, int triangleIndex, double distanceToRayOrigin = double.NaN)
    {
        ViewerObject = obj; LocationGlobal = locationGlobal; NormalGlobal = normalGlobal;
        VertexIndex = vertexIndex; TriangleIndex = triangleIndex; DistanceToRayOriginIfApplicable = distanceToRayOrigin;
    }

    public ViewerObject ViewerObject { get; set; }
    public ViewerObject obj => ViewerObject;
    public Vec3 LocationGlobal { get; set; } = Vec3.NaN;
    public Vec3 NormalGlobal { get; set; } = Vec3.NaN;
    public int VertexIndex { get; set; } = -1;
    public int TriangleIndex { get; set; } = -1;
    public double DistanceToRayOriginIfApplicable { get; set; } = double.NaN;
    public Vertex Vertex => ViewerObject != null && VertexIndex >= 0 ? new Vertex(ViewerObject, VertexIndex) : null;
    public override string ToString() => $"ObjectPartInfo({ViewerObject?.Name}, {LocationGlobal}, v={VertexIndex}, t={TriangleIndex})";
}
