using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor;

/// <summary>
/// Missing class of this assembly (was guessed as DentalConfig.Localization.TranslationLibrary.ToothPartProvider; it works on ToothPart, so it lives here).
/// Hands out the scan files a project keeps next to its project file as tooth parts, named as ImportFromExternalSource writes them:
/// &lt;project&gt;-&lt;tooth&gt;-&lt;name&gt;.&lt;ext&gt; for one tooth, &lt;project&gt;-&lt;name&gt;.&lt;ext&gt; (&lt;project&gt;.&lt;ext&gt; for an empty name) for the whole project (the default location).
/// </summary>
public class ToothPartProvider
{
    private static readonly string[] MeshExtensions = { ".ply", ".stl", ".obj", ".off", ".dcm", ".sdfa", ".csdfa", ".drmsdfa" };
    private static readonly string[] RegistrationSuffixes = { "", "-registered", "-preregistered", "-unregistered" };

    private readonly Scene _scene;
    private readonly string _projectFileBase;
    /// <summary>
    /// Where the project-wide file of a name was found on disk (null: not there); ignoreDefaultLocationCache looks again.
    /// </summary>
    private readonly Dictionary<string, string> _defaultLocationCache = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, ToothPart> _loadedParts = new(StringComparer.OrdinalIgnoreCase);

    public ToothPartProvider(Scene scene, string projectFile)
    {
        _scene = scene;
        _projectFileBase = Path.Combine(Path.GetDirectoryName(projectFile) ?? "", Path.GetFileNameWithoutExtension(projectFile));
    }

    /// <summary>
    /// The part of one tooth, else the project-wide part (toothNumber &lt;= 0 asks for the project-wide one only). One file always
    /// gives the same part, also one already in the scene, so teeth share it. Returns null when there is no usable file.
    /// </summary>
    public ToothPart GetPart(int toothNumber, string partName, ToothPartType type, bool ignoreDefaultLocationCache = false, bool isOptional = false)
    {
        var suffix = string.IsNullOrEmpty(partName) ? "" : "-" + partName;
        var file = toothNumber > 0 ? FindFile(_projectFileBase + "-" + toothNumber + suffix) : null;
        if (file == null && (ignoreDefaultLocationCache || !_defaultLocationCache.TryGetValue(suffix, out file)))
            _defaultLocationCache[suffix] = file = FindFile(_projectFileBase + suffix);
        if (file == null)
        {
            if (!isOptional)
                ErrorReporting.AddSessionEvent("ToothPartProviderFileMissing(Tooth=" + toothNumber + ", Part=\"" + partName + "\", Type=" + type + ")");
            return null;
        }

        if (_loadedParts.TryGetValue(file, out var part) && !part.IsDisposedViewerObject)
            return part;
        part = _scene?.ViewerObjects.OfType<ToothPart>().FirstOrDefault(p => !p.IsDisposedViewerObject && IsSameFile(p.FileName, file));
        if (part == null)
        {
            try
            {
                part = new ToothPart(type, _scene, file);
                if (part.VertexCount == 0)
                {
                    part.Dispose();
                    throw new InvalidDataException("Empty mesh: " + file);
                }
            }
            catch (Exception ex)
            {
                ErrorReporting.AddSessionEvent("ToothPartProviderLoadFailed(File=\"" + file + "\", Error=\"" + ex.Message + "\")");
                if (!isOptional)
                    ErrorReporting.HandleException(ex, false);
                return null;
            }
        }
        _loadedParts[file] = part;
        return part;
    }

    /// <summary>
    /// True for a part stored as already registered to the jaw's overview scan (file name ending "-registered"): it needs no
    /// best fit, only its duplicate surfaces removed.
    /// </summary>
    public static bool RequireRemoveDuplicateSurfacesOnly(ToothPart part)
    {
        var fileName = part?.FileName;
        return !string.IsNullOrEmpty(fileName) && Path.GetFileNameWithoutExtension(fileName).EndsWith("-registered", StringComparison.OrdinalIgnoreCase);
    }

    private static string FindFile(string pathWithoutExtension)
    {
        foreach (var registrationSuffix in RegistrationSuffixes)
            foreach (var extension in MeshExtensions)
            {
                var candidate = pathWithoutExtension + registrationSuffix + extension;
                if (File.Exists(candidate))
                    return Path.GetFullPath(candidate);
            }
        return null;
    }

    private static bool IsSameFile(string fileName, string fullPath)
    {
        if (string.IsNullOrEmpty(fileName))
            return false;
        try
        {
            return string.Equals(Path.GetFullPath(fileName), fullPath, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }
}
