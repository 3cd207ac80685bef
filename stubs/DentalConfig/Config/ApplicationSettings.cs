// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Config.ApplicationSettings: the DentalConfig-level settings src reads (settable; defaults below).
namespace DentalConfig.Config;

public partial class ApplicationSettings
{
    public static string DefaultSelectedColor { get; set; } = "#FFD700";

    // Ends with a directory separator: callers append the file name.
    public static string RenderEffectsDir { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RenderEffects") + Path.DirectorySeparatorChar;

    public static string UserSettingsStorageDir { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DentalConfig", "UserSettings");

    // Flattened row-major matrices, numbers separated by commas (3x3 camera-to-pixel, 4x4 scan-to-camera).
    public static string ScanDataAdditionalImageViewerBriviNorDefaultCameraToPixelMatrix { get; set; } = "1,0,0,0,1,0,0,0,1";

    public static string ScanDataAdditionalImageViewerBriviNorDefaultScanToCamTxMatrix { get; set; } = "1,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1";
}
