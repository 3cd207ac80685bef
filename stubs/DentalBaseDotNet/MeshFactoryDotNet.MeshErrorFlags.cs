// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.MeshFactoryDotNet+MeshErrorFlags: problems check_validity can report.
namespace DentalBaseDotNet;

public partial class MeshFactoryDotNet
{
    [Flags]
    public enum MeshErrorFlags
    {
        None = 0,
        // Neighbouring triangles traverse their shared edge in the same direction.
        UnconsistentNormals = 1 << 0,
        // Consistent, but the closed surface encloses negative volume (inside out).
        FlippedNormals = 1 << 1, FLIPPED_MESH = FlippedNormals,
        OpenBoundaries = 1 << 2,
        NonManifoldEdges = 1 << 3,
        DegenerateTriangles = 1 << 4,
        InvalidIndices = 1 << 5,
        NaNVertices = 1 << 6,
        UnusedVertices = 1 << 7,
        All = (1 << 8) - 1,
    }
}
