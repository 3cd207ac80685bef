// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ConfigBase: the program-wide configuration holder
// (settings provider, colour provider, translation, icons, XML serializers) that the program's Config derives from.
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace DentalConfig;

[Serializable]
public partial class ConfigBase
{
    protected static ApplicationSettingsProviderBase _ApplicationSettingsProviderBase;
    protected static IColorProvider _ColorParams;

    public static ApplicationSettingsProviderBase ApplicationSettings
    {
        get => _ApplicationSettingsProviderBase;
        set => _ApplicationSettingsProviderBase = value;
    }

    public static IColorProvider ColorParams
    {
        get => _ColorParams;
        set => _ColorParams = value;
    }

    // Set by the host once its translation provider is loaded.
    public static ITranslationProvider Translation { get; set; }

    private static IconProvider _icon;

    public static IconProvider Icon
    {
        get => _icon ??= new IconProvider();
        set => _icon = value;
    }

    public static EngineInfo DentalBaseDotNetInfo { get; } = new EngineInfo();

    public static EngineLog DentalBaseLogging { get; } = new EngineLog();

    // Set by the host when it starts a shutdown that must not wait for pending work.
    public static bool HasHardShutdownStarted { get; set; }

    private static readonly ConcurrentDictionary<string, XmlSerializer> _xmlSerializers = new();

    // XmlSerializer instances built with extra types or a root are not cached by the framework (each one emits an assembly), so they are kept here.
    public static XmlSerializer GetXmlSerializer(Type type, Type[] extraTypes = null, string rootElementName = null)
    {
        if (type == null)
            throw new ArgumentNullException(nameof(type));
        var key = type.AssemblyQualifiedName + "|" + rootElementName + "|" + string.Join(";", (extraTypes ?? Type.EmptyTypes).Select(t => t.AssemblyQualifiedName));
        return _xmlSerializers.GetOrAdd(key, _ =>
        {
            var root = string.IsNullOrEmpty(rootElementName) ? null : new XmlRootAttribute(rootElementName);
            if (root == null && (extraTypes == null || extraTypes.Length == 0))
                return new XmlSerializer(type);
            return new XmlSerializer(type, null, extraTypes ?? Type.EmptyTypes, root, null);
        });
    }

    // Rewrites path relative to baseDirectory ("..\" steps allowed); false when both do not share a root, path then stays unchanged.
    public static bool MakePathRelativeTo(ref string path, string baseDirectory)
    {
        if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(baseDirectory))
            return false;
        string fullPath, fullBase;
        try
        {
            fullPath = Path.GetFullPath(path);
            fullBase = Path.GetFullPath(baseDirectory);
        }
        catch (Exception)
        {
            return false;
        }
        var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
        var comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        if (!string.Equals(Path.GetPathRoot(fullPath), Path.GetPathRoot(fullBase), comparison))
            return false;
        var pathParts = fullPath.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        var baseParts = fullBase.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        int common = 0;
        while (common < pathParts.Length && common < baseParts.Length && string.Equals(pathParts[common], baseParts[common], comparison))
            common++;
        var relative = Enumerable.Repeat("..", baseParts.Length - common).Concat(pathParts.Skip(common));
        path = string.Join(Path.DirectorySeparatorChar.ToString(), relative);
        return true;
    }
}
