// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.ExtensionManager: file extensions of meshes and pictures.
namespace DentalConfig.Utils;

public static partial class ExtensionManager
{
    private static readonly string[] TriangulatedMeshExtensions = { ".stl", ".ply", ".obj", ".off", ".3mf", ".dcm", ".sdfa", ".csdfa", ".drmsdfa" };
    private static readonly string[] PointCloudExtensions = { ".pts", ".xyz", ".asc" };
    private static readonly string[] PictureExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tif", ".tiff" };

    public static IEnumerable<string> GetExtensionsForPictures() => PictureExtensions;

    public static IEnumerable<string> GetExtensionsForAllMeshes() => TriangulatedMeshExtensions.Concat(PointCloudExtensions);

    // An OpenFileDialog filter; the first entry is the default selection.
    public static string GetLoadMeshDialogFilter(bool includePointClouds, bool defaultSelectionShowsTriangulatedFiles = true)
    {
        static string Pattern(IEnumerable<string> extensions) => string.Join(";", extensions.Select(e => "*" + e));
        var meshes = "Meshes (" + Pattern(TriangulatedMeshExtensions) + ")|" + Pattern(TriangulatedMeshExtensions);
        var entries = new List<string>();
        if (includePointClouds)
        {
            var all = GetExtensionsForAllMeshes().ToList();
            var allEntry = "All meshes and point clouds (" + Pattern(all) + ")|" + Pattern(all);
            var clouds = "Point clouds (" + Pattern(PointCloudExtensions) + ")|" + Pattern(PointCloudExtensions);
            if (defaultSelectionShowsTriangulatedFiles)
                entries.AddRange(new[] { meshes, allEntry, clouds });
            else
                entries.AddRange(new[] { allEntry, meshes, clouds });
        }
        else
        {
            entries.Add(meshes);
        }
        entries.Add("All files (*.*)|*.*");
        return string.Join("|", entries);
    }
}
