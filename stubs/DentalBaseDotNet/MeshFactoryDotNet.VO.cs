// Part of the stand-in for the maker's DentalBaseDotNet assembly (helper of MeshFactoryDotNet): the one place where MeshFactoryDotNet, Vertex, Triangle, MeshWay and Registration3D reach into ViewerObject for its mesh.
namespace DentalBaseDotNet;

public partial class MeshFactoryDotNet
{
    internal static class VO
    {
        public static Vec3[] Positions(ViewerObject vo) => vo.GetVertexPositions();
        public static int[] Triangles(ViewerObject vo) => vo.GetTriangleIndices();
        public static int VertexCount(ViewerObject vo) => vo.VertexCount;
        public static Vec3 Position(ViewerObject vo, int i) => vo.GetVertexPosition(i);
        public static void SetPosition(ViewerObject vo, int i, Vec3 p) => vo.SetVertexPosition(i, p);
        public static FeatureLabel Label(ViewerObject vo, int i) => vo.GetVertexFeatureLabel(i);
        public static IReadOnlyList<int> TriangleFeatures(ViewerObject vo) => vo.TriangleFeatures;
        public static void SetLabel(ViewerObject vo, int i, FeatureLabel l) => vo.SetVertexFeatureLabel(i, l);
        public static bool UsesVertexColors(ViewerObject vo) => vo.UseVertexColoring;
        public static System.Drawing.Color Color(ViewerObject vo, int i) => vo.GetVertexColor(i);
        public static void SetMesh(ViewerObject vo, IList<Vec3> v, IList<int> t, IList<FeatureLabel> l, IList<System.Drawing.Color> c) => vo.SetMesh(v, t, l, c);
        public static Matrix4 MatrixToWorld(ViewerObject vo) => vo.MatrixToWorld;
        public static void SetNameShort(ViewerObject vo, string name) => vo.NameShort = name;
        public static ViewerObject Create(Viewer viewer) => new ViewerObject(viewer);
    }
}
