// One entry of a jaw's scene history: which program build started or saved the scene, and when.
using System.Text.RegularExpressions;

namespace EvreNor;

[Serializable]
public partial struct JawSceneHistoryToken
{
    // Build of the running program, from its build information.
    public int EngineBuild { get; set; }

    // Build system description of the program that wrote the token; null for a default token.
    public string BuildInfo { get; set; }

    public string ProductName { get; set; }

    public bool IsModernUI { get; set; }

    // The development/build type named in the build information ("Type: ..."), or empty.
    public string DevelopmentType { get; set; }

    public string DevelopmentTypeForDisplay => string.IsNullOrEmpty(DevelopmentType) ? "" : DevelopmentType;

    // Identifier of the licence dongle the scene was worked on with; 0 when none is known (no dongle support here).
    public ulong DID { get; set; }

    public DateTime DateStart { get; set; }

    public DateTime DateLastSceneSave { get; set; }

    // A token for the running program, started now.
    public static JawSceneHistoryToken NewToken
    {
        get
        {
            var buildString = EvreNor.BuildInfo.BuildSystemString;
            var type = Regex.Match(buildString ?? "", @"Type:\s*([^,]+)");
            var settings = Config.ApplicationSettings;
            return new JawSceneHistoryToken
            {
                EngineBuild = EvreNor.BuildInfo.BuildNumberDay,
                BuildInfo = buildString,
                ProductName = settings?.VendorProductName,
                // Without PresentationFramework in the process there is no WPF main window to ask.
                IsModernUI = AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework") && MainWindowIsCADWindow(),
                DevelopmentType = type.Success ? type.Groups[1].Value.Trim() : "",
                DID = 0,
                DateStart = DateTime.Now,
                DateLastSceneSave = DateTime.MinValue,
            };
        }
    }

    // Kept apart so that the runtime meets the WPF types only when this is called.
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool MainWindowIsCADWindow() => System.Windows.Application.Current?.MainWindow is DentalGUIHelper.ICADWindow;

    public override string ToString() =>
        "EngineBuild(" + EngineBuild + "),ModernUI(" + IsModernUI + "),DevType(" + DevelopmentTypeForDisplay + "),ProductName(" + ProductName + ")";
}
