// Stand-in for the maker's DentalConfig assembly, type DentalConfig.RenderEffectSettings.ExtensionManager: the file extensions of mesh files.
namespace DentalConfig.RenderEffectSettings;

public partial class ExtensionManager
{
    private static readonly string[] MeshExtensions = { ".stl", ".ply", ".obj", ".off", ".3mf", ".dcm", ".pts", ".xyz", ".asc" };

    public static IEnumerable<string> GetExtensionsForAllMeshes() => MeshExtensions;
}
