// Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.AdditionalVertexDataFlags: extra per-vertex data kept in undo backups.
namespace DentalBaseDotNet;

[Flags]
public enum AdditionalVertexDataFlags
{
    None = 0,
    SavePreSubdividedVertices = 1,
}
