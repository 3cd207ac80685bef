// Stand-in for the maker's DentalConfig assembly, type DentalConfig.ApplicationSettingsProviderBase: base of the program's
// settings classes; reads them from an XML settings file (XmlSerializer).
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace DentalConfig;

[Serializable]
public partial class ApplicationSettingsProviderBase
{
    private static string _commandLine;

    // The program's command line; the host may replace it (e.g. after removing consumed arguments).
    public static string CommandLine
    {
        get => _commandLine ?? Environment.CommandLine;
        set => _commandLine = value;
    }

    // Settings every provider shares.
    public string LanguageId { get; set; } = "en";

    public bool UsePatientInfoFile { get; set; }

    private string _appDir;

    // Installation directory of the program (no trailing separator).
    public string AppDir
    {
        get => _appDir ?? AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        set => _appDir = value;
    }

    public bool ShouldSerializeAppDir() => _appDir != null;

    private string _configDir;

    // Directory of the program's configuration files, default "config" in AppDir.
    public string ConfigDir
    {
        get => _configDir ?? Path.Combine(AppDir, "config");
        set => _configDir = value;
    }

    // Customer specific settings set this; null means the engine's customer ID applies.
    public virtual int? ApplicationSettingCustomerID { get; set; }

    public bool ShouldSerializeConfigDir() => _configDir != null;

    [XmlIgnore]
    public bool DynamicFileRetrieverDisabled { get; set; }

    private string _vendorProductName;

    public virtual string VendorProductName
    {
        get => _vendorProductName ?? DefaultProductName();
        set => _vendorProductName = value;
    }

    public bool ShouldSerializeVendorProductName() => _vendorProductName != null;

    [XmlIgnore]
    public virtual string UserSettingsFileName => "usersettings.xml";

    private static string DefaultProductName()
    {
        var asm = Assembly.GetEntryAssembly();
        return asm?.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? asm?.GetName().Name ?? "";
    }

    // Reads the settings file at path into target: only the settings present in the file change, the others keep their values.
    // The file's root element must be the target type's XML root name or one of rootAliases (a file of another provider:
    // the settings both share are taken, the rest is skipped). extraTypes and overrides go to the XmlSerializer of each setting.
    // reportUnknownSettings: settings the target does not know are reported as session events.
    // Returns false when the file is missing or its root does not fit; a malformed file throws.
    public static bool LoadOrUpdateApplicationSettings(string path, ApplicationSettingsProviderBase target, Type[] extraTypes = null,
        XmlAttributeOverrides overrides = null, HashSet<string> rootAliases = null, bool reportUnknownSettings = true)
    {
        if (target == null)
            throw new ArgumentNullException(nameof(target));
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return false;
        XDocument doc;
        using (var reader = XmlReader.Create(path, new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = false }))
            doc = XDocument.Load(reader);
        return UpdateFromXml(doc.Root, target, extraTypes, overrides, rootAliases, reportUnknownSettings);
    }

    private static bool UpdateFromXml(XElement root, ApplicationSettingsProviderBase target, Type[] extraTypes = null,
        XmlAttributeOverrides overrides = null, HashSet<string> rootAliases = null, bool reportUnknownSettings = true)
    {
        var type = target.GetType();
        if (root == null)
            return false;
        var rootName = root.Name.LocalName;
        if (rootName != GetRootName(type) && rootName != type.Name && (rootAliases == null || !rootAliases.Contains(rootName)))
            return false;
        var members = GetSettingMembers(type);
        foreach (var element in root.Elements())
        {
            if (!members.TryGetValue(element.Name.LocalName, out var member))
            {
                if (reportUnknownSettings)
                    System.Diagnostics.Trace.WriteLine($"Settings file: unknown setting {element.Name.LocalName} for {type.Name}");
                continue;
            }
            var memberType = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;
            var serializer = new XmlSerializer(memberType, overrides, extraTypes ?? Type.EmptyTypes, new XmlRootAttribute(element.Name.LocalName), null);
            object value;
            using (var reader = element.CreateReader())
                value = serializer.Deserialize(reader);
            if (member is FieldInfo fi)
                fi.SetValue(target, value);
            else
                ((PropertyInfo)member).SetValue(target, value);
        }
        return true;
    }

    private static string GetRootName(Type type) => type.GetCustomAttribute<XmlRootAttribute>()?.ElementName is { Length: > 0 } n ? n : type.Name;

    private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> _membersByType = new();

    // Public writable fields and properties by their XML element name, as XmlSerializer writes them.
    private static Dictionary<string, MemberInfo> GetSettingMembers(Type type)
    {
        lock (_membersByType)
        {
            if (_membersByType.TryGetValue(type, out var cached))
                return cached;
            var result = new Dictionary<string, MemberInfo>();
            foreach (var m in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m is FieldInfo fi && (fi.IsInitOnly || fi.IsLiteral))
                    continue;
                if (m is PropertyInfo pi && (!pi.CanRead || !pi.CanWrite || pi.GetSetMethod() == null || pi.GetIndexParameters().Length > 0))
                    continue;
                if (m is not FieldInfo && m is not PropertyInfo)
                    continue;
                if (m.IsDefined(typeof(XmlIgnoreAttribute), true))
                    continue;
                var name = m.GetCustomAttribute<XmlElementAttribute>()?.ElementName;
                name = string.IsNullOrEmpty(name) ? m.Name : name;
                if (!result.ContainsKey(name) || m.DeclaringType == type)
                    result[name] = m;
            }
            _membersByType[type] = result;
            return result;
        }
    }
}
