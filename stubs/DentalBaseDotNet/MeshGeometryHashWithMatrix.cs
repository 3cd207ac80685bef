// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshGeometryHashWithMatrix: SHA-256 of a mesh's geometry plus its
// world matrix; equal values mean unchanged geometry and placement.
using System.Security.Cryptography;

namespace DentalBaseDotNet;

[Serializable]
public partial class MeshGeometryHashWithMatrix : IEquatable<MeshGeometryHashWithMatrix>
{
    public string GeometryHash { get; set; }
    public Matrix4 Matrix { get; set; }

    public MeshGeometryHashWithMatrix() { }
    private MeshGeometryHashWithMatrix(string geometryHash, Matrix4 matrix) { GeometryHash = geometryHash; Matrix = matrix; }

    public static MeshGeometryHashWithMatrix FromMesh(MeshFactoryDotNet.Mesh mesh, Matrix4 matrixToWorld)
    {
        using var sha = SHA256.Create();
        var buf = new byte[(mesh?.VertexCount ?? 0) * 24 + (mesh?.Triangles.Count ?? 0) * 4];
        int o = 0;
        if (mesh != null)
        {
            foreach (var v in mesh.Vertices) { Buffer.BlockCopy(BitConverter.GetBytes(v.x), 0, buf, o, 8); Buffer.BlockCopy(BitConverter.GetBytes(v.y), 0, buf, o + 8, 8); Buffer.BlockCopy(BitConverter.GetBytes(v.z), 0, buf, o + 16, 8); o += 24; }
            foreach (var i in mesh.Triangles) { Buffer.BlockCopy(BitConverter.GetBytes(i), 0, buf, o, 4); o += 4; }
        }
        return new MeshGeometryHashWithMatrix(BitConverter.ToString(sha.ComputeHash(buf)).Replace("-", ""), matrixToWorld);
    }

    public bool Equals(MeshGeometryHashWithMatrix other) => other is not null && GeometryHash == other.GeometryHash && Matrix.isEqual_SinglePrecision(other.Matrix);
    public override bool Equals(object obj) => obj is MeshGeometryHashWithMatrix m && Equals(m);
    public override int GetHashCode() => GeometryHash?.GetHashCode() ?? 0;
    public static bool operator ==(MeshGeometryHashWithMatrix a, MeshGeometryHashWithMatrix b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(MeshGeometryHashWithMatrix a, MeshGeometryHashWithMatrix b) => !(a == b);
    public override string ToString() => GeometryHash + " " + Matrix;
}
