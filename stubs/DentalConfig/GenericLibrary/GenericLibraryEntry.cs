// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.GenericLibraryEntry`1.
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using DentalConfig.Crypto;
using DentalConfig.TypeExtensions;

namespace DentalConfig.GenericLibrary;

// A generic library file (config.xml) and the entries of type T it defines.
// File layout: the root element (e.g. <ImplantLibraryEntry>) holds <LibraryType>, and elements named like T (its XmlRoot/XmlType
// name or class name) form a tree of levels: a top-level element is level 0, an element of the same name inside it level 1, and so on.
// Each element gives the members of T that are set at its level; every innermost element yields one entry, whose members are those of
// its level merged over those of the levels above (a deeper level replaces a member given above). Members with OnlyDefineInLevel
// are taken only from the levels they allow.
// The object created by the public constructor stands for the file (Root); BuildLibrary gives each built entry a configuration of
// its own (GenericLibraryEntrySource) that shares the file. Signatures: see DentalConfig.Crypto.GenericInfoSignatureBase.
public partial class GenericLibraryEntry<T> : IConfigWithPartInfo where T : class
{
    private static readonly ConcurrentDictionary<XNamespace, XmlSerializer> _serializers = new ConcurrentDictionary<XNamespace, XmlSerializer>();
    private readonly GenericLibraryEntry<T> _root;
    private List<T> _allEntries;
    private IInfoSignature _requiredInfoSignatureCached;

    public GenericLibraryEntry(string libraryTypeString)
    {
        LibraryTypeString = libraryTypeString;
    }

    private GenericLibraryEntry(GenericLibraryEntry<T> root)
    {
        _root = root;
        LibraryTypeString = root.LibraryTypeString;
    }

    private string LibraryTypeString { get; }

    // The configuration of the whole file.
    private GenericLibraryEntry<T> Root => _root ?? this;

    // The built entry this configuration belongs to; null for the file itself.
    private T Entry { get; set; }

    private LibraryFileLoadedFromDisk LoadedFromFileInfo => Root._loadedFromFileInfo;
    private LibraryFileLoadedFromDisk _loadedFromFileInfo;

    private XDocument Document => Root._document;
    private XDocument _document;

    private bool IsLoaded => Document != null;

    // Why the last load failed, or the issues found while building (values given in a level they are not allowed in).
    public string LoadError => Root._loadError;
    private string _loadError;
    private ValidateResult BuildIssues { get; } = new ValidateResult();

    public static string EntryElementName
    {
        get
        {
            var root = typeof(T).GetCustomAttribute<XmlRootAttribute>();
            if (!string.IsNullOrEmpty(root?.ElementName))
                return root.ElementName;
            var xmlType = typeof(T).GetCustomAttribute<XmlTypeAttribute>();
            if (!string.IsNullOrEmpty(xmlType?.TypeName))
                return xmlType.TypeName;
            return typeof(T).Name;
        }
    }

    public bool LoadFromFile(string filename)
    {
        if (string.IsNullOrEmpty(filename))
            return Fail("No file name given.");
        return LoadFromMemory(new LibraryFileLoadedFromDisk(Path.GetFullPath(filename), true));
    }

    public bool LoadFromCachedMemory(string filename, byte[] content)
        => content == null ? LoadFromFile(filename) : LoadFromMemory(new LibraryFileLoadedFromDisk(filename, content, true));

    private bool LoadFromMemory(LibraryFileLoadedFromDisk file)
    {
        if (_root != null)
            return _root.LoadFromMemory(file);
        _document = null;
        _allEntries = null;
        _requiredInfoSignatureCached = null;
        _loadedFromFileInfo = null;
        if (file == null || file.FailedToLoad)
            return Fail("The library file could not be read: " + file?.Filename);
        var content = file.GetContent();
        if (content == null)
            return Fail("The library file has no content: " + file.Filename);
        XDocument document;
        try
        {
            using (var stream = new MemoryStream(content))
                document = XDocument.Load(stream, LoadOptions.SetLineInfo);
        }
        catch (XmlException ex)
        {
            return Fail("The library file is no valid XML: " + ex.Message);
        }
        var root = document.Root;
        if (root == null)
            return Fail("The library file is empty.");
        var libraryType = root.Element(root.Name.Namespace + "LibraryType")?.Value?.Trim() ?? root.Attribute("LibraryType")?.Value?.Trim();
        if (!string.IsNullOrEmpty(LibraryTypeString) && !string.Equals(libraryType, LibraryTypeString, StringComparison.Ordinal))
            return Fail("The library file is of type '" + libraryType + "', not '" + LibraryTypeString + "'.");
        _document = document;
        _loadedFromFileInfo = file.Content == null ? new LibraryFileLoadedFromDisk(file.Filename, content, true) : file;
        _loadError = null;
        return true;
    }

    private bool Fail(string error)
    {
        Root._loadError = error;
        return false;
    }

    // Builds the entries of the file. An entry is failed when its top-level keyword is already in keywordsForDuplicateCheck (keywords of
    // libraries loaded before), when its keyword path repeats one of this file, or when its CAM descriptor is already in
    // camDescriptorsForDuplicateCheck. The top-level keywords and CAM descriptors of the valid entries are added to the sets.
    public IEnumerable<T> BuildLibrary(out List<T> failed, HashSet<string> camDescriptorsForDuplicateCheck = null, HashSet<string> keywordsForDuplicateCheck = null, ReflectionCache rcache = null)
    {
        if (_root != null)
            return _root.BuildLibrary(out failed, camDescriptorsForDuplicateCheck, keywordsForDuplicateCheck, rcache);
        if (!IsLoaded)
            throw new InvalidOperationException("BuildLibrary needs a loaded library file. " + LoadError);
        rcache ??= new ReflectionCache();
        failed = new List<T>();
        var valid = new List<T>();
        var otherLibrariesKeywords = keywordsForDuplicateCheck == null ? new HashSet<string>() : new HashSet<string>(keywordsForDuplicateCheck);
        var keywordPaths = new HashSet<string>();
        foreach (var entry in BuildEntries(rcache))
        {
            var keywords = KeywordsOf(entry, rcache);
            var topLevelKeyword = keywords.Count > 0 ? keywords[0] : null;
            var keywordPath = string.Join(":", keywords);
            var camDescriptor = rcache.GetProperty(entry.GetType(), "CAMDescriptorForSelected")?.GetValue(entry) as string;
            bool isDuplicate = (topLevelKeyword != null && otherLibrariesKeywords.Contains(topLevelKeyword))
                || (keywords.Count > 0 && !keywordPaths.Add(keywordPath))
                || (!string.IsNullOrEmpty(camDescriptor) && camDescriptorsForDuplicateCheck != null && camDescriptorsForDuplicateCheck.Contains(camDescriptor));
            if (isDuplicate)
            {
                failed.Add(entry);
                continue;
            }
            valid.Add(entry);
            if (!string.IsNullOrEmpty(camDescriptor))
                camDescriptorsForDuplicateCheck?.Add(camDescriptor);
            if (topLevelKeyword != null)
                keywordsForDuplicateCheck?.Add(topLevelKeyword);
        }
        _allEntries ??= valid.Concat(failed).ToList();
        return valid;
    }

    // All entries of the file in document order, built once; the generic signatures hash these.
    public IReadOnlyList<T> AllEntries
    {
        get
        {
            var root = Root;
            if (root._allEntries == null)
                root._allEntries = root.IsLoaded ? root.BuildEntries(new ReflectionCache()) : new List<T>();
            return root._allEntries;
        }
    }

    private List<T> BuildEntries(ReflectionCache rcache)
    {
        BuildIssues.Issues.Clear();
        var result = new List<T>();
        var rootElement = Document.Root;
        var name = rootElement.Name.Namespace + EntryElementName;
        var members = XmlMembersOf(rcache);
        foreach (var top in rootElement.Elements(name))
            BuildEntriesOfNode(top, 0, new List<(XElement, int)>(), name, members, rcache, result);
        return result;
    }

    private void BuildEntriesOfNode(XElement node, int level, List<(XElement, int)> path, XName name, Dictionary<string, MemberInfo> members, ReflectionCache rcache, List<T> result)
    {
        path.Add((node, level));
        var children = node.Elements(name).ToList();
        if (children.Count == 0)
        {
            var entry = BuildEntry(path, name, members, rcache);
            if (entry != null)
                result.Add(entry);
        }
        else
        {
            foreach (var child in children)
                BuildEntriesOfNode(child, level + 1, path, name, members, rcache, result);
        }
        path.RemoveAt(path.Count - 1);
    }

    private T BuildEntry(List<(XElement Element, int Level)> path, XName name, Dictionary<string, MemberInfo> members, ReflectionCache rcache)
    {
        var merged = new XElement(name);
        foreach (var (element, level) in path)
        {
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (IsAllowedInLevel(attribute.Name.LocalName, level, members, element))
                    merged.SetAttributeValue(attribute.Name, attribute.Value);
            }
            foreach (var group in element.Elements().Where(e => e.Name != name).GroupBy(e => e.Name))
            {
                if (!IsAllowedInLevel(group.Key.LocalName, level, members, element))
                    continue;
                merged.Elements(group.Key).Remove();
                foreach (var child in group)
                    merged.Add(new XElement(child));
            }
        }

        T data;
        try
        {
            using (var reader = merged.CreateReader())
                data = (T)SerializerFor(name.Namespace).Deserialize(reader);
        }
        catch (InvalidOperationException ex)
        {
            BuildIssues.Issues.Add(new ValidateResult.Issue(LoadedFromFileInfo?.Filename, (ex.InnerException ?? ex).Message, ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory));
            return null;
        }

        var config = new GenericLibraryEntry<T>(this);
        var entry = CreateEntry(data, config, rcache);
        config.Entry = entry;
        if (entry is ILibraryEntryWithSignature withSignature)
        {
            if (withSignature.GenericLibraryEntrySource == null)
                withSignature.GenericLibraryEntrySource = config;
            CheckFileSignatures(withSignature);
        }
        return entry;
    }

    // The entry is made with its (LibraryFileLoadedFromDisk, IConfigWithPartInfo) constructor when it has one and takes the
    // deserialized members; otherwise the deserialized object is the entry.
    private T CreateEntry(T data, GenericLibraryEntry<T> config, ReflectionCache rcache)
    {
        var constructor = typeof(T).GetConstructor(new[] { typeof(LibraryFileLoadedFromDisk), typeof(IConfigWithPartInfo) });
        if (constructor == null)
            return data;
        var entry = (T)constructor.Invoke(new object[] { LoadedFromFileInfo, config });
        foreach (var member in XmlMembersOf(rcache).Values.Distinct())
        {
            if (member is PropertyInfo property)
                property.SetValue(entry, property.GetValue(data));
            else if (member is FieldInfo field)
                field.SetValue(entry, field.GetValue(data));
        }
        return entry;
    }

    private void CheckFileSignatures(ILibraryEntryWithSignature entry)
    {
        var directory = LoadedFromFileInfo?.Directory;
        if (entry.FileSignatures == null || directory == null)
            return;
        foreach (var fileSignature in entry.FileSignatures.Where(f => f != null))
            fileSignature.InfoIsValid = !string.IsNullOrEmpty(fileSignature.Filename) && fileSignature.Matches(Path.Combine(directory, fileSignature.Filename));
    }

    private bool IsAllowedInLevel(string xmlName, int level, Dictionary<string, MemberInfo> members, XElement element)
    {
        if (!members.TryGetValue(xmlName, out var member))
            return true;
        var onlyIn = member.GetCustomAttribute<OnlyDefineInLevelAttribute>(true);
        if (onlyIn == null || onlyIn.AllowsLevel(level))
            return true;
        BuildIssues.Issues.Add(new ValidateResult.Issue(LoadedFromFileInfo?.Filename,
            member.Name + " may only be defined in level " + string.Join(", ", onlyIn.Levels) + ", not in level " + level + " (line " + ((IXmlLineInfo)element).LineNumber + ").",
            ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory));
        return false;
    }

    // The members XmlSerializer reads, by their XML name.
    private static Dictionary<string, MemberInfo> XmlMembersOf(ReflectionCache rcache)
    {
        var result = new Dictionary<string, MemberInfo>();
        foreach (var property in rcache.GetProperties(typeof(T), BindingFlags.Public | BindingFlags.Instance))
        {
            if (property.GetIndexParameters().Length > 0 || property.GetSetMethod() == null || property.GetGetMethod() == null || property.IsDefined(typeof(XmlIgnoreAttribute), true))
                continue;
            foreach (var xmlName in XmlNamesOf(property))
                result[xmlName] = property;
        }
        foreach (var field in rcache.GetFields(typeof(T), BindingFlags.Public | BindingFlags.Instance))
        {
            if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(XmlIgnoreAttribute), true))
                continue;
            foreach (var xmlName in XmlNamesOf(field))
                result[xmlName] = field;
        }
        return result;
    }

    private static IEnumerable<string> XmlNamesOf(MemberInfo member)
    {
        var names = new List<string>();
        names.AddRange(member.GetCustomAttributes<XmlElementAttribute>(true).Select(a => a.ElementName).Where(n => !string.IsNullOrEmpty(n)));
        names.AddRange(member.GetCustomAttributes<XmlArrayAttribute>(true).Select(a => a.ElementName).Where(n => !string.IsNullOrEmpty(n)));
        names.AddRange(member.GetCustomAttributes<XmlAttributeAttribute>(true).Select(a => a.AttributeName).Where(n => !string.IsNullOrEmpty(n)));
        if (names.Count == 0)
            names.Add(member.Name);
        return names;
    }

    private static XmlSerializer SerializerFor(XNamespace ns)
        => _serializers.GetOrAdd(ns, n => new XmlSerializer(typeof(T), new XmlRootAttribute(EntryElementName) { Namespace = n == XNamespace.None ? null : n.NamespaceName }));

    // Keywords of the entry by level (members with KeywordAttribute), up to the first level without one.
    private static List<string> KeywordsOf(T entry, ReflectionCache rcache)
    {
        var byLevel = new SortedDictionary<int, string>();
        foreach (var property in rcache.GetProperties(entry.GetType(), BindingFlags.Public | BindingFlags.Instance))
        {
            var keyword = property.GetCustomAttribute<KeywordAttribute>(true);
            if (keyword == null || property.GetIndexParameters().Length > 0 || byLevel.ContainsKey(keyword.Level))
                continue;
            if (property.GetValue(entry) is string value && !string.IsNullOrEmpty(value))
                byLevel[keyword.Level] = value;
        }
        var result = new List<string>();
        for (int level = 0; byLevel.TryGetValue(level, out var value); level++)
            result.Add(value);
        return result;
    }

    private object SignatureHolder => Entry ?? (object)AllEntries.FirstOrDefault();

    private IEnumerable<object> EntriesToHash() => AllEntries;

    public IInfoSignature InfoSignatureByVersion(uint version) => global::DentalConfig.Crypto.GenericInfoSignatureBase<T>.Create(version, EntriesToHash, SignatureHolder);

    public IInfoSignature InfoSignatureByType(Type genericInfoSignatureType) => InfoSignatureByVersion(global::DentalConfig.Crypto.GenericInfoSignatureBase<T>.VersionOfType(genericInfoSignatureType));

    public IEnumerable<IInfoSignature> InfoSignatures => global::DentalConfig.Crypto.GenericInfoSignatureBase<T>.AllSignatureVersionNumbersOrderedDescending.Select(InfoSignatureByVersion).ToList();

    // The newer of: the lowest version the data needs (the type's minimum, or a version whose own members are in use) and the
    // highest version already signed. Null when T has no signature member.
    public IInfoSignature RequiredInfoSignature
    {
        get
        {
            var signatures = InfoSignatures.Cast<global::DentalConfig.Crypto.GenericInfoSignatureBase>().ToList();
            if (signatures.Count == 0)
                return null;
            var minimum = signatures.FirstOrDefault(s => s.EntriesUseMembersOfThisVersion()) ?? signatures.Last();
            var specified = signatures.FirstOrDefault(s => s.IsSpecified);
            return specified == null || minimum.Version > specified.Version ? minimum : specified;
        }
    }

    public IInfoSignature RequiredInfoSignatureCached => _requiredInfoSignatureCached ??= RequiredInfoSignature;

    public IPartInfoKeyValue SelectedPartInfoPublicKey
    {
        get
        {
            var holder = SignatureHolder;
            if (holder == null)
                return null;
            var specified = holder.GetType().GetProperty("PartInfoKeyInfoSpecified", BindingFlags.Public | BindingFlags.Instance);
            if (specified != null && specified.PropertyType == typeof(bool) && !(bool)specified.GetValue(holder))
                return null;
            return holder.GetType().GetProperty("PartInfoKeyInfo", BindingFlags.Public | BindingFlags.Instance)?.GetValue(holder) as IPartInfoKeyValue;
        }
    }

    public bool IsValid => IsLoaded && SignatureHolder != null;

    public bool IsSignedConfig => IsSignedConfigWhenIgnoringSoftwareVersionConstraint && !(SignatureHolder is ILibraryEntryWithSignature e && e.SoftwareVersionConstraintMismatch);

    // Signed: the required signature verifies with the maker's public key and the signature is not recalled.
    public bool IsSignedConfigWhenIgnoringSoftwareVersionConstraint
        => IsValid && !(SignatureHolder is ILibraryEntryWithSignature e && e.HasRecalledSignature) && RequiredInfoSignatureCached?.VerifySignature() == true;

    public override string ToString() => (LoadedFromFileInfo?.Filename ?? "GenericLibraryEntry<" + typeof(T).Name + ">") + (Entry == null ? "" : ": " + Entry);
}
