/*
 * Each member reads or writes the ApplicationSettingsProviderCAD object that
 * Config.ApplicationSettings returns at the moment of the call. Nothing is cached or copied, so a
 * value set here lands in that object, and replacing the object changes what every member sees. A
 * settings object has to be in place first; when Config.ApplicationSettings returns null, each
 * member throws NullReferenceException.
 */
namespace EvreNor;

/// <summary>
/// Missing class of this assembly: short access to the program's settings (Config.ApplicationSettings) for code that names them
/// as ApplicationSettings.X; every member reads and writes the current settings object.
/// </summary>
public static class ApplicationSettings
{
    /// <summary>
    /// This is re-evaluated on every use rather than stored in a field, so no member can hold on to
    /// a settings object that has since been replaced.
    /// </summary>
    private static ApplicationSettingsProviderCAD S => Config.ApplicationSettings;

    public static bool AutoRun { get => S.AutoRun; set => S.AutoRun = value; }

    public static bool AutoRunReportProcessorExceptionsAsCrashReports { get => S.AutoRunReportProcessorExceptionsAsCrashReports; set => S.AutoRunReportProcessorExceptionsAsCrashReports = value; }

    public static bool ImplantLibraryConsoleWrite { get => S.ImplantLibraryConsoleWrite; set => S.ImplantLibraryConsoleWrite = value; }

    public static bool ImplantLibraryUseCacheForFastCheck { get => S.ImplantLibraryUseCacheForFastCheck; set => S.ImplantLibraryUseCacheForFastCheck = value; }

    public static bool ImplantPlanningMode { get => S.ImplantPlanningMode; set => S.ImplantPlanningMode = value; }

    public static bool? SaveToFileForProductionMeshReductionForFullDentureAllowed { get => S.SaveToFileForProductionMeshReductionForFullDentureAllowed; set => S.SaveToFileForProductionMeshReductionForFullDentureAllowed = value; }

    public static double ScanDataAdditionalImageViewerBriviNorMinimumPositionWeight { get => S.ScanDataAdditionalImageViewerBriviNorMinimumPositionWeight; set => S.ScanDataAdditionalImageViewerBriviNorMinimumPositionWeight = value; }

    public static string SyriBexPatientIdForSyriBexBackendPrefix { get => S.SyriBexPatientIdForSyriBexBackendPrefix; set => S.SyriBexPatientIdForSyriBexBackendPrefix = value; }

    public static bool ToothPartShortNameAvoidReconstructionTypeForScanDataOfJaw { get => S.ToothPartShortNameAvoidReconstructionTypeForScanDataOfJaw; set => S.ToothPartShortNameAvoidReconstructionTypeForScanDataOfJaw = value; }

    public static bool ToothPartShortNameIncludeFileName { get => S.ToothPartShortNameIncludeFileName; set => S.ToothPartShortNameIncludeFileName = value; }

    public static bool ToothPartShortNameIncludeFileNameLong { get => S.ToothPartShortNameIncludeFileNameLong; set => S.ToothPartShortNameIncludeFileNameLong = value; }

    public static bool ToothProcessorExceptionsShouldBeReportedInErrorHandling { get => S.ToothProcessorExceptionsShouldBeReportedInErrorHandling; set => S.ToothProcessorExceptionsShouldBeReportedInErrorHandling = value; }

    public static bool UnitTestMode { get => S.UnitTestMode; set => S.UnitTestMode = value; }

    /// <summary>
    /// The caller's variable is passed through by ref. When the provider finds the path inside
    /// LibDir, the caller's string is replaced by the relative form; on false it is left as given.
    /// </summary>
    public static bool LibDir_MakePathRelativeTo(ref string path, Jaw jaw = null) => S.LibDir_MakePathRelativeTo(ref path, jaw);

    /// <summary>
    /// The caller's string is never changed. Example: with LibDir C:\App\library,
    /// C:\App\library\teeth\a.stl comes back as teeth\a.stl.
    /// </summary>
    public static string LibDir_TrimPathIfPossibleForDispayPurposes(string path) => S.LibDir_TrimPathIfPossibleForDispayPurposes(path);
}
