// Base of surgical-guide library entries (Drill, DrillHandle, ImplantDriver, Sleeve, TissuePunch, DrillProtocol):
// keywords and descriptors from the entry's attributes, signatures, icons, part info, and loading the entry's meshes onto a tooth.
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;
using EvreNor.LibraryPartInfoNS;

namespace EvreNor.SurgicalGuide;

[Serializable]
public abstract partial class LibraryDataForDentalScene<T> : ILibraryDataForDentalScene, INotifyPropertyChanged
    where T : class
{
    #region Static information about T

    /// <summary>
    /// Reflection cache shared by every instance of this closed generic type, since a static field
    /// in a generic class exists once per T. The keyword, display-information and file-name lookups
    /// use it, and CloneDeep falls back to it when no cache is passed.
    /// </summary>
    private static readonly ReflectionCache _rcache = new ReflectionCache();

    // Mesh key written on every part loaded from a surgical guide library.
    public static string SurgicalGuideDesignWasSupportedOnLoadKeyword => "SurgicalGuideDesignWasSupportedOnLoad";

    // Surgical guide design is a licensed feature; without the licence host this is false.
    public static bool SurgicalGuideDesignIsSupported => Config.IsFeatureEnabled("SurgicalGuideDesign");

    /// <summary>
    /// Built on the first read of PartProperties and then kept for the process. It reflects on
    /// typeof(T) and not on the runtime type, so every entry of one T shares the same part list.
    /// </summary>
    private static List<(PropertyInfo Property, ToothPartTypeAttribute Attribute)> _partProperties;

    // The properties of T that name a mesh file, with the tooth part type the mesh is loaded as.
    protected static List<(PropertyInfo Property, ToothPartTypeAttribute Attribute)> PartProperties =>
        _partProperties ??= typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(p => (Property: p, Attribute: p.GetCustomAttribute<ToothPartTypeAttribute>(true)))
            .Where(x => x.Attribute != null)
            .ToList();

    /// <summary>
    /// Each part type appears once even when several properties map to it, in the order of
    /// PartProperties. Every read builds a new list.
    /// </summary>
    public static IEnumerable<ToothPartType> ToothPartTypes => PartProperties.Select(p => p.Attribute.PartType).Distinct().ToList();

    // The part shown as preview: the one whose mesh property is marked [IsPreviewMesh], else the first part.
    public static ToothPartType? PreviewToothPartType
    {
        // Returns null only when T has no ToothPartType-attributed property at all.
        get
        {
            // On a list of value tuples, FirstOrDefault yields a tuple whose members are both null
            // when nothing matches, so the Attribute test below stands for "not found".
            var preview = PartProperties.FirstOrDefault(p => p.Property.IsDefined(typeof(IsPreviewMeshAttribute), true));
            if (preview.Attribute != null)
                return preview.Attribute.PartType;
            return PartProperties.Count > 0 ? PartProperties[0].Attribute.PartType : null;
        }
    }

    /// <summary>
    /// Both caches are keyed by the mesh file name, ignoring case. This dictionary is also the lock
    /// for both of them. A null result from a failed read is stored too, so later calls return null
    /// without reading again until ClearPartInfoCache runs.
    /// </summary>
    private static readonly Dictionary<string, LibraryPartInfo> _partInfoCache = new Dictionary<string, LibraryPartInfo>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Raw part-info bytes handed in ahead of a load, by mesh file name. Entries are added but
    /// never removed here, so they are kept until ClearPartInfoCache runs.
    /// </summary>
    private static readonly Dictionary<string, byte[]> _partInfoContentCache = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Clears both dictionaries under the same lock, so neither can be filled halfway during the
    /// clear.
    /// </summary>
    public static void ClearPartInfoCache()
    {
        lock (_partInfoCache)
        {
            _partInfoCache.Clear();
            _partInfoContentCache.Clear();
        }
    }

    // meshFilename is the mesh's full file name without the part info extension. With forContentCache the content is only
    // kept for a later load; otherwise the part info is read (unverified) and cached.
    public static LibraryPartInfo LoadPartInfoFromFilename(string meshFilename, bool forContentCache = false, byte[] content = null)
    {
        // A blank name returns null without touching either cache.
        if (string.IsNullOrWhiteSpace(meshFilename))
            return null;
        lock (_partInfoCache)
        {
            // Bytes kept earlier are used when the caller passes none. Because they stay in the
            // content cache, a later call for the same name skips the parsed-entry lookup below
            // and parses again.
            if (content == null)
                _partInfoContentCache.TryGetValue(meshFilename, out content);
            // Store-only mode always returns null, and it stores nothing when no content is
            // available.
            if (forContentCache)
            {
                if (content != null)
                    _partInfoContentCache[meshFilename] = content;
                return null;
            }
            // The parsed cache is consulted only when there is no content to parse.
            if (content == null && _partInfoCache.TryGetValue(meshFilename, out var cached))
                return cached;
        }
        // For example, "d2.stl" becomes "d2.stl" followed by the part-info extension.
        var file = meshFilename + LibraryPartInfo.FileExtension;
        // With content in hand, the part-info file does not have to exist on disk.
        if (content == null && !File.Exists(file))
            return null;
        LibraryPartInfo partInfo;
        try
        {
            // The content, when given, is passed on together with the file name.
            partInfo = LibraryPartInfo.LoadFromFile(file, null, false, content);
        }
        catch (Exception e) when (e is IOException || e is InvalidOperationException || e is UnauthorizedAccessException)
        {
            // Only these three exception types become a null result. Any other exception
            // propagates, and nothing is cached for it.
            Trace.WriteLine("Error: part info " + file + " could not be read. " + e.Message);
            partInfo = null;
        }
        // The result is stored outside the first lock, so parsing never holds the lock. Two
        // threads that miss at the same time both parse, and the later write stays.
        lock (_partInfoCache)
            _partInfoCache[meshFilename] = partInfo;
        return partInfo;
    }

    /// <summary>
    /// Static, so one value is shared by all entries of the same T. The shown code only writes it.
    /// </summary>
    private static LibraryFileLoadedFromDisk _lastSelectedLibrary;

    public static void SetAsLastSelectedLibrary(LibraryFileLoadedFromDisk library) => _lastSelectedLibrary = library;

    // Asks whether an unsigned library may be used; a yes sets useAnyWay. The library's own decision stands once made.
    public static void ShowUnsignedWarning(string libraryDisplayInformation, LibraryFileLoadedFromDisk loadedFrom, ToothPartType? partType, ref bool useAnyWay)
    {
        // A library that has already been accepted is never asked about again.
        if (useAnyWay)
            return;
        // This setting accepts every unsigned library without a prompt.
        if (Config.ApplicationSettings.AlwaysMarkImplantLibraryAsUseAnyWay)
        {
            useAnyWay = true;
            return;
        }
        // Falls back to the library's subfolder name when the entry has no display text.
        var name = string.IsNullOrWhiteSpace(libraryDisplayInformation) ? loadedFrom?.LibrarySubFolderName : libraryDisplayInformation;
        // The warning is traced before asking, so a refusal is logged as well.
        Trace.WriteLine("Warning: unsigned surgical guide library " + name + (partType.HasValue ? " (" + partType + ")" : "") + " from " + loadedFrom?.Filename);
        // Without a prompt service nobody can accept the library, so it stays refused.
        useAnyWay = LibraryPromptService?.AskUserIfHeWantsToUseUnsignedLibrary(name, false) ?? false;
    }

    /// <summary>
    /// Resolved from the dependency locator on every access, so it reflects whatever service is
    /// registered at that moment.
    /// </summary>
    internal static LibraryServices.ILibraryPromptService LibraryPromptService =>
        DentalConfig.Ioc.DependencyLocator.GetDependency<LibraryServices.ILibraryPromptService>();

    #endregion

    #region Notification

    /// <summary>
    /// Keeps subscribers out of binary serialization of the entry.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setters can call this without
    /// arguments.
    /// </summary>
    public void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    // Sets a property's field and notifies when the value changed.
    protected void Set<TValue>(ref TValue field, TValue value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        // Uses the default equality of TValue, so strings compare by value and reference types
        // without an override compare by identity.
        if (EqualityComparer<TValue>.Default.Equals(field, value))
            return;
        field = value;
        RaisePropertyChanged(propertyName);
    }

    #endregion

    #region Tooth and loading state

    /// <summary>
    /// Neither serialized nor written to XML, so a deserialized entry starts without a tooth.
    /// </summary>
    [NonSerialized]
    private Tooth _tooth;

    [XmlIgnore]
    public Tooth Tooth
    {
        get => _tooth;
        set
        {
            // Only a different tooth instance raises PropertyChanged.
            if (ReferenceEquals(_tooth, value))
                return;
            _tooth = value;
            RaisePropertyChanged();
        }
    }

    /// <summary>
    /// Set only by MarkAsUseAnyWay and cleared by ResetWarnings. It is not serialized, so it has to
    /// be set again after deserialization.
    /// </summary>
    [NonSerialized]
    private bool _useAnyWay;

    // The library was accepted although its signature failed (user override).
    [XmlIgnore]
    public bool UseAnyWay => _useAnyWay;

    /// <summary>
    /// Virtual so that entries can record extra state when they are accepted.
    /// </summary>
    public virtual void MarkAsUseAnyWay() => _useAnyWay = true;

    /// <summary>
    /// Set by FindInstalledFrom on an entry it read again, so that entry does not trigger a second
    /// fast-start reload.
    /// </summary>
    [XmlIgnore]
    public bool WasReloadedFromFile { get; set; }

    [XmlIgnore]
    public string LoadedFromFile
    {
        // A string view of LoadedFromFileInfo.
        get => LoadedFromFileInfo?.Filename;
        set
        {
            // An empty value drops the info. Setting the same file name again keeps the existing
            // info object and whatever it holds.
            if (string.IsNullOrEmpty(value))
                LoadedFromFileInfo = null;
            else if (LoadedFromFileInfo == null || LoadedFromFileInfo.Filename != value)
                LoadedFromFileInfo = new LibraryFileLoadedFromDisk(value, false);
        }
    }

    [XmlIgnore]
    public LibraryFileLoadedFromDisk LoadedFromFileInfo { get; set; }

    /// <summary>
    /// The configuration this entry came from. IsSigned and ConfigurationEquals read it, and when
    /// it is null the entry counts as unsigned.
    /// </summary>
    [NonSerialized]
    private IConfigWithPartInfo _genericLibraryEntrySource;

    [XmlIgnore]
    public IConfigWithPartInfo GenericLibraryEntrySource
    {
        get => _genericLibraryEntrySource;
        set => _genericLibraryEntrySource = value;
    }

    /// <summary>
    /// Makes SignatureCheck prompt at most once per entry until ResetWarnings.
    /// </summary>
    [NonSerialized]
    private bool _warningsChecked;

    /// <summary>
    /// After this call the next SignatureCheck asks again, and any earlier acceptance is gone.
    /// </summary>
    public virtual void ResetWarnings()
    {
        _warningsChecked = false;
        _useAnyWay = false;
    }

    #endregion

    #region Keywords and descriptors

    /// <summary>
    /// Uses the runtime type, so attributes on derived entries count. Indexers are skipped because
    /// GetValue would need an index. OrderBy is stable, so properties that share a level keep the
    /// order the reflection cache returns them in.
    /// </summary>
    private IEnumerable<(int Level, PropertyInfo Property)> AttributedProperties<TAttribute>(Func<TAttribute, int> level) where TAttribute : Attribute
        => _rcache.GetProperties(GetType(), BindingFlags.Public | BindingFlags.Instance)
            .Select(p => (Attribute: p.GetCustomAttribute<TAttribute>(true), Property: p))
            .Where(x => x.Attribute != null && x.Property.GetIndexParameters().Length == 0)
            .Select(x => (level(x.Attribute), x.Property))
            .OrderBy(x => x.Item1);

    // Keywords by level, up to the first level without a value.
    [XmlIgnore]
    public string[] Keywords
    {
        // Levels have to start at 0 and run without gaps. For example, keyword levels 0, 1 and 3
        // return only the values of levels 0 and 1, and a blank level 0 returns an empty array.
        get
        {
            var result = new List<string>();
            foreach (var group in AttributedProperties<KeywordAttribute>(a => a.Level).GroupBy(x => x.Level))
            {
                // result.Count equals the next expected level, so any gap ends the loop.
                if (group.Key != result.Count)
                    break;
                // Among properties that share a level, the first non-blank value is taken.
                var value = group.Select(x => x.Property.GetValue(this) as string).FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
                if (value == null)
                    break;
                result.Add(value);
            }
            return result.ToArray();
        }
    }

    /// <summary>
    /// Unlike Keywords, there is no gap check, and a level whose values are all blank gives a null
    /// slot. Positions follow the group order, not the level number: levels 0 and 2 give an array
    /// of length 2 that holds the level 2 text at index 1.
    /// </summary>
    private string[] DisplayInformations =>
        AttributedProperties<DisplayInformationAttribute>(a => a.Level)
            .GroupBy(x => x.Level)
            .Select(g => g.Select(x => x.Property.GetValue(this) as string).FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)))
            .ToArray();

    [XmlIgnore]
    public KeywordAndDisplayInformation?[] KeywordAndDisplayInformations
    {
        get
        {
            // Keywords and display texts are paired by position.
            var keywords = Keywords;
            var display = DisplayInformations;
            var count = Math.Max(keywords.Length, display.Length);
            var result = new KeywordAndDisplayInformation?[count];
            for (int i = 0; i < count; i++)
            {
                var keyword = i < keywords.Length ? keywords[i] : null;
                var text = i < display.Length ? display[i] : null;
                // Display text falls back to the keyword. For example, keywords ["KIT","D2"] with
                // display ["Kit A"] give ("KIT","Kit A") and ("D2","D2"). A slot where both are
                // missing stays null.
                result[i] = keyword == null && text == null ? null : new KeywordAndDisplayInformation(keyword, text ?? keyword);
            }
            return result;
        }
    }

    /// <summary>
    /// The first non-null display text, else the first keyword, else null.
    /// </summary>
    [XmlIgnore]
    public string LibraryDisplayInformation => DisplayInformations.FirstOrDefault(d => d != null) ?? Keywords.FirstOrDefault();

    // Levels of the [DisplayInformation] members: library (name), type and subtype.
    public static class ImplantLibraryDisplayInformation
    {
        public const int IndexName = 0;
        public const int IndexType = 1;
        public const int IndexSubType = 2;
    }

    /// <summary>
    /// Blank texts are dropped. The result is an empty string, never null, when there are none.
    /// </summary>
    [XmlIgnore]
    public string DisplayInformationDescriptorForSelectedWithoutKeywords =>
        string.Join(" - ", DisplayInformations.Where(d => !string.IsNullOrWhiteSpace(d)));

    [XmlIgnore]
    public string DisplayInformationDescriptorForSelected
    {
        // For example, "Kit A - Drill" with the keyword path "KIT:D2" gives "Kit A - Drill
        // (KIT:D2)". Without a keyword path the display part is returned alone.
        get
        {
            var withoutKeywords = DisplayInformationDescriptorForSelectedWithoutKeywords;
            var cam = CAMDescriptorForSelected;
            if (string.IsNullOrEmpty(cam))
                return withoutKeywords;
            return string.IsNullOrEmpty(withoutKeywords) ? cam : withoutKeywords + " (" + cam + ")";
        }
    }

    // The keyword path, e.g. "KIT:DRILL_D2:L10"; text before the first ':' is the top-level (kit) keyword.
    [XmlIgnore]
    public virtual string CAMDescriptorForSelected => string.Join(":", Keywords);

    /// <summary>
    /// The descriptor here is built with string.Join, so it is never null and the fallback does not
    /// apply. An entry with no texts and no keywords prints as an empty string.
    /// </summary>
    public override string ToString() => DisplayInformationDescriptorForSelected ?? base.ToString();

    #endregion

    #region General data (overridden by the entries)

    /// <summary>
    /// Virtual like most general data, so entries can supply their own value.
    /// </summary>
    public virtual string DRMName { get; set; }

    public EvreNorSoftwareVersionConstraint SoftwareVersionConstraint { get; set; }

    /// <summary>
    /// XmlSerializer reads the matching ...Specified property to decide whether to write the
    /// element, so a null constraint is left out of the XML.
    /// </summary>
    [XmlIgnore]
    public bool SoftwareVersionConstraintSpecified => SoftwareVersionConstraint != null;

    public string RegulatoryClearance { get; set; }

    [XmlIgnore]
    public bool RegulatoryClearanceSpecified => !string.IsNullOrWhiteSpace(RegulatoryClearance);

    public string RegulatoryUnavailability { get; set; }

    [XmlIgnore]
    public bool RegulatoryUnavailabilitySpecified => !string.IsNullOrWhiteSpace(RegulatoryUnavailability);

    /// <summary>
    /// A file name relative to the library file's folder; PreviewIconSource resolves it.
    /// </summary>
    public virtual string PreviewIconFilename { get; set; }

    [XmlIgnore]
    public bool PreviewIconFilenameSpecified => !string.IsNullOrWhiteSpace(PreviewIconFilename);

    public virtual string SupplierIconFilename { get; set; }

    [XmlIgnore]
    public bool SupplierIconFilenameSpecified => !string.IsNullOrWhiteSpace(SupplierIconFilename);

    public virtual string Supplier { get; set; }

    public virtual string SupplierLink { get; set; }

    public string SupplierVersion { get; set; }

    [XmlIgnore]
    public bool SupplierVersionSpecified => !string.IsNullOrWhiteSpace(SupplierVersion);

    public virtual string LegalInformation { get; set; }

    public virtual string WarrantyInformation { get; set; }

    /// <summary>
    /// Relative names are resolved against the folder of the library file. For example,
    /// "C:\Lib\kit.xml" with "d2.stl" gives "C:\Lib\d2.stl", and Path.Combine returns a rooted name
    /// unchanged. Returns null when the name is blank or the entry was not loaded from a file.
    /// </summary>
    private string FullPathOfLibraryFile(string filename)
    {
        if (string.IsNullOrWhiteSpace(filename) || LoadedFromFileInfo?.Filename == null)
            return null;
        return Path.Combine(Path.GetDirectoryName(LoadedFromFileInfo.Filename), filename);
    }

    /// <summary>
    /// A missing file gives null instead of throwing.
    /// </summary>
    private static BitmapSource LoadBitmap(string path)
    {
        if (path == null || !File.Exists(path))
            return null;
        var image = new BitmapImage();
        image.BeginInit();
        // OnLoad reads the whole image during EndInit, so the file is not kept open afterwards.
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.UriSource = new Uri(path, UriKind.Absolute);
        image.EndInit();
        // A frozen bitmap can be used from threads other than the one that created it.
        image.Freeze();
        return image;
    }

    /// <summary>
    /// Entries may return a cached bitmap. The base returns null, so every read of
    /// PreviewIconSource loads the file again.
    /// </summary>
    [XmlIgnore]
    protected virtual BitmapSource PreviewIconSourceFromCache => null;

    [XmlIgnore]
    public virtual BitmapSource PreviewIconSource => PreviewIconSourceFromCache ?? LoadBitmap(FullPathOfLibraryFile(PreviewIconFilename));

    [XmlIgnore]
    protected virtual BitmapSource SupplierIconSourceFromCache => null;

    [XmlIgnore]
    public virtual BitmapSource SupplierIconSource => SupplierIconSourceFromCache ?? LoadBitmap(FullPathOfLibraryFile(SupplierIconFilename));

    #endregion

    #region Reference coordinate system

    /// <summary>
    /// Reference geometry in the entry's own coordinates; null when the library does not give it.
    /// </summary>
    public virtual Vec3? AxisOcclusal { get; set; }

    public virtual Vec3? AxisAsymmetric { get; set; }

    public virtual Vec3? ReferencePoint { get; set; }

    public virtual Vec3? AxisRotationMarker { get; set; }

    // Where the preview part of this entry stands in the scene; identity when it is not loaded.
    [XmlIgnore]
    public Matrix4 TransformationOfPartInCurrentScene
    {
        // A part counts only when a preview part type exists and the tooth holds a part of that
        // type.
        get
        {
            var type = PreviewToothPartType;
            var part = type.HasValue ? Tooth?[type.Value] : null;
            if (part == null)
                return Matrix4.Identity;
            // When the part carries an "ImplantMatrixLibrary" mesh matrix, that matrix is combined
            // with the part's world matrix. Otherwise the world matrix is used alone.
            var libraryMatrix = part.GetMeshData_Matrix4("ImplantMatrixLibrary");
            return libraryMatrix.HasValue ? libraryMatrix.Value * part.MatrixToWorld : part.MatrixToWorld;
        }
    }

    /// <summary>
    /// Directions are mapped with MultDirMatrix and points with Mult. A null input stays null.
    /// </summary>
    private Vec3? DirectionInScene(Vec3? direction) => direction.HasValue ? TransformationOfPartInCurrentScene.MultDirMatrix(direction.Value) : null;

    private Vec3? PointInScene(Vec3? point) => point.HasValue ? TransformationOfPartInCurrentScene.Mult(point.Value) : null;

    [XmlIgnore]
    public Vec3? AxisOcclusalInCurrentScene => DirectionInScene(AxisOcclusal);

    [XmlIgnore]
    public Vec3? AxisAsymmetricInCurrentScene => DirectionInScene(AxisAsymmetric);

    /// <summary>
    /// The rotation marker is mapped as a point, not as a direction.
    /// </summary>
    [XmlIgnore]
    public Vec3? AxisRotationMarkerInCurrentScene => PointInScene(AxisRotationMarker);

    [XmlIgnore]
    public Vec3? ReferencePointInCurrentScene => PointInScene(ReferencePoint);

    #endregion

    #region Library type and caches (overridden by the entries)

    /// <summary>
    /// Entries that override PartInfoKeyInfo can change when it counts as given.
    /// </summary>
    [XmlIgnore]
    public virtual bool PartInfoKeyInfoSpecified => PartInfoKeyInfo != null;

    [XmlIgnore]
    public virtual IPartInfoKeyValue PartInfoKeyInfo { get; set; }

    /// <summary>
    /// Returns a new list on every read.
    /// </summary>
    [XmlIgnore]
    public virtual List<Type> GenericLibraryEntryTypes => new List<Type> { typeof(T) };

    [XmlIgnore]
    public virtual object ImplantLibraryType => EvreNor.ImplantLibraryType.SurgicalKit;

    [XmlIgnore]
    public virtual string ImplantLibraryTypeString => ImplantLibraryType?.ToString();

    /// <summary>
    /// For example, T = Drill gives "DrillLibraryCache".
    /// </summary>
    [XmlIgnore]
    public virtual string CacheFilePrefix => typeof(T).Name + "LibraryCache";

    // The installed library entry this entry was loaded from (same configuration), or null.
    public virtual ILibraryEntryWithSignature FindInstalled(bool checkSignature, out List<Type> missingCompatibilities)
    {
        // The base finds nothing and reports no missing compatibilities. Entries override this.
        missingCompatibilities = new List<Type>();
        return null;
    }

    // For FindInstalled: the installed entry found (or its reloaded copy when its library file changed); when none was found and
    // fast start may reload (and this entry was not itself reloaded), this entry read again from its file.
    protected ILibraryEntryWithSignature FindInstalledFrom(LibraryDataForDentalScene<T> installed, bool mayReloadOnFastStart, out List<Type> missingCompatibilities)
    {
        // The list is always non-null, including when the method returns null.
        missingCompatibilities = new List<Type>();
        try
        {
            if (installed != null)
            {
                // If the installed entry's file has changed, its reloaded copy is returned in its
                // place, and that copy may be null.
                if (!installed.CheckCacheIsValid(out var reloaded, false))
                    return reloaded;
            }
            else if (!WasReloadedFromFile && Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart && mayReloadOnFastStart)
            {
                // Only taken when nothing installed matched, fast start uses caches, the caller
                // allows it, and this entry was not itself produced by a reload.
                installed = ReLoadFromFile();
                if (installed != null)
                    installed.WasReloadedFromFile = true;
            }
            return installed;
        }
        catch (DentalConfig.Utils.FileUtils.CacheInvalidException)
        {
        }
        catch (BlacklistedLibraryException)
        {
        }
        catch (MissingLibraryTypeCompatibilityException e)
        {
            // Only this case reports missing compatibilities. The two cases above just give null,
            // and any other exception propagates.
            missingCompatibilities = new List<Type>(e.MissingCompatibleLibraryTypes);
        }
        return null;
    }

    /// <summary>
    /// The base cannot reload. CheckCacheIsValid then throws CacheInvalidException when the file
    /// has changed.
    /// </summary>
    public virtual LibraryDataForDentalScene<T> ReLoadFromFile() => null;

    public virtual void CheckCachesAndReloadIfNecesarry() { }

    // False when the library file changed since this entry was loaded; reloadedEntry is then the entry read again (or null).
    public virtual bool CheckCacheIsValid(out ILibraryDataForDentalScene reloadedEntry, bool mayShowUnsignedWarning = true)
    {
        // reloadedEntry stays null whenever the result is true.
        reloadedEntry = null;
        var loaded = LoadedFromFileInfo;
        // When there is no file, a failed load or a deleted file, there is nothing to compare
        // with, so the entry counts as valid.
        if (loaded?.Filename == null || loaded.FailedToLoad || !File.Exists(loaded.Filename))
            return true;
        // An entry whose hash was never stored is always treated as changed.
        if (loaded.Hash != null && loaded.Matches(loaded.Filename))
            return true;
        // Entry caches are refreshed before reading the file again.
        CheckCachesAndReloadIfNecesarry();
        var reloaded = ReLoadFromFile();
        if (reloaded == null)
            throw new DentalConfig.Utils.FileUtils.CacheInvalidException();
        // Acceptance of this entry carries over to its reloaded copy.
        if (UseAnyWay)
            reloaded.MarkAsUseAnyWay();
        // The reloaded copy is asked about only when it is unsigned and not yet accepted.
        if (mayShowUnsignedWarning && !reloaded.IsSigned && !reloaded.UseAnyWay)
            reloaded.ShowUnsignedWarning();
        reloadedEntry = reloaded;
        return false;
    }

    #endregion

    #region Signatures

    /// <summary>
    /// The signature strings stored with the entry. HasRecalledSignature checks every non-empty
    /// one.
    /// </summary>
    public string InfoSignature { get; set; }

    [XmlIgnore]
    public bool InfoSignatureSpecified => !string.IsNullOrEmpty(InfoSignature);

    public string InfoSignatureV2 { get; set; }

    [XmlIgnore]
    public bool InfoSignatureV2Specified => !string.IsNullOrEmpty(InfoSignatureV2);

    public string InfoSignatureV3 { get; set; }

    [XmlIgnore]
    public bool InfoSignatureV3Specified => !string.IsNullOrEmpty(InfoSignatureV3);

    public string InfoSignatureV4 { get; set; }

    [XmlIgnore]
    public bool InfoSignatureV4Specified => !string.IsNullOrEmpty(InfoSignatureV4);

    public string InfoSignatureV5 { get; set; }

    [XmlIgnore]
    public bool InfoSignatureV5Specified => !string.IsNullOrEmpty(InfoSignatureV5);

    public string InfoSignatureV6 { get; set; }

    [XmlIgnore]
    public bool InfoSignatureV6Specified => !string.IsNullOrEmpty(InfoSignatureV6);

    [XmlElement("FileSignature")]
    public List<DentalConfig.GenericLibrary.FileSignature> FileSignatures { get; set; }

    [XmlIgnore]
    public bool FileSignaturesSpecified => FileSignatures != null && FileSignatures.Count > 0;

    public string SignatureDate { get; set; }

    [XmlIgnore]
    public bool SignatureDateSpecified => !string.IsNullOrEmpty(SignatureDate);

    /// <summary>
    /// A UTC time in ISO 8601 form with a trailing Z. The invariant culture keeps the digits and
    /// separators the same on every machine.
    /// </summary>
    public string SignatureDateNow() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Signature versions that are empty are skipped.
    /// </summary>
    private IEnumerable<string> InfoSignatureValues => new[] { InfoSignature, InfoSignatureV2, InfoSignatureV3, InfoSignatureV4, InfoSignatureV5, InfoSignatureV6 }.Where(s => !string.IsNullOrEmpty(s));

    /// <summary>
    /// One recalled signature in any version is enough.
    /// </summary>
    [XmlIgnore]
    public bool HasRecalledSignature => InfoSignatureValues.Any(s => RecalledLibrarySignatureManager.IsRecalledLibrarySignature(s, LibrarySignatureType.GenericLibrary));

    /// <summary>
    /// False when there is no constraint or it holds no value.
    /// </summary>
    [XmlIgnore]
    public bool SoftwareVersionConstraintMismatch => SoftwareVersionConstraint != null && SoftwareVersionConstraint.HasValue && !SoftwareVersionConstraint.IsMatch;

    /// <summary>
    /// Null-safe: an entry without a source counts as unsigned.
    /// </summary>
    [XmlIgnore]
    public bool IsSigned => GenericLibraryEntrySource?.IsSignedConfig == true;

    // Signed and every signed file still has its signed content.
    [XmlIgnore]
    public bool IsSignedAndOfIntegrity => IsSigned && (FileSignatures == null || FileSignatures.Where(f => f != null).All(f => f.Matches(FullPathOfLibraryFile(f.Filename))));

    /// <summary>
    /// Takes the string values of non-indexed properties marked with TAttribute. Blanks are
    /// dropped, and duplicates are removed ignoring case, keeping the first.
    /// </summary>
    private List<string> FilenamesOfMembersWith<TAttribute>() where TAttribute : Attribute
        => _rcache.GetProperties(GetType(), BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.IsDefined(typeof(TAttribute), true) && p.GetIndexParameters().Length == 0)
            .Select(p => p.GetValue(this) as string)
            .Where(f => !string.IsNullOrWhiteSpace(f))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

    [XmlIgnore]
    public List<string> FilenamesToIncludeInFileSignatures => FilenamesOfMembersWith<IncludeInGenericFileSignaturesAttribute>();

    /// <summary>
    /// Duplicates are removed ignoring case.
    /// </summary>
    [XmlIgnore]
    public List<string> FilenamesForViewerObjects => ViewerObjectAttribute.FilenamesForViewerObjectsRecursive(this, true, false).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    [XmlIgnore]
    public List<string> FilenamesNotEncryptedByDefault => FilenamesOfMembersWith<NotEncryptedByDefaultAttribute>();

    /// <summary>
    /// Each marked property's value is read twice: once for the dummy test and once for the result.
    /// Nothing is removed from this list, neither blanks nor duplicates.
    /// </summary>
    [XmlIgnore]
    public List<string> FilenamesNotEncryptedBecauseMeshIsDummy =>
        _rcache.GetProperties(GetType(), BindingFlags.Public | BindingFlags.Instance)
            .Select(p => (Attribute: p.GetCustomAttribute<NotEncryptedIfDummyAttribute>(true), Property: p))
            .Where(x => x.Attribute != null)
            .Where(x => x.Attribute.IsFilenameConsideredDummy(x.Property.GetValue(this) as string))
            .Select(x => (string)x.Property.GetValue(this))
            .ToList();

    // True when the entry is signed or the user accepted it; asks once per entry otherwise.
    public bool SignatureCheck()
    {
        // A recalled signature throws even for a signed entry, so it is checked first.
        if (HasRecalledSignature)
            ShowBlacklistedLibraryErrorAndThrow();
        // Returns true only when the entry is signed.
        if (IsSigned)
            return true;
        // An unsigned entry returns false even after the user accepts it, so callers have to check
        // UseAnyWay as well, as LoadToTooth does.
        if (!_warningsChecked && !UseAnyWay)
        {
            _warningsChecked = true;
            ShowUnsignedWarning();
        }
        return false;
    }

    public void ShowUnsignedWarning()
    {
        // Starts from the current acceptance, so an accepted entry is not asked again.
        bool useAnyWay = UseAnyWay;
        try
        {
            ShowUnsignedWarning(LibraryDisplayInformation, LoadedFromFileInfo, PreviewToothPartType, ref useAnyWay);
        }
        finally
        {
            // Runs in finally so an acceptance is recorded even if the call throws afterwards.
            if (useAnyWay)
                MarkAsUseAnyWay();
        }
    }

    /// <summary>
    /// The user is informed first; the method then always throws.
    /// </summary>
    public void ShowBlacklistedLibraryErrorAndThrow()
    {
        var name = LibraryDisplayInformation;
        LibraryPromptService?.InformUserBlacklistedLibraryCannotBeUsed(name);
        throw new BlacklistedLibraryException(this, name);
    }

    /// <summary>
    /// Entries match only when they have the same closed type and the same keyword path, compared
    /// ordinally.
    /// </summary>
    public bool ConfigurationEquals(ILibraryEntryWithSignature configToCompare, bool alsoCheckSignature, bool useSignatureHashCaching = false)
    {
        if (!(configToCompare is LibraryDataForDentalScene<T> other))
            return false;
        if (!string.Equals(CAMDescriptorForSelected, other.CAMDescriptorForSelected, StringComparison.Ordinal))
            return false;
        if (!alsoCheckSignature)
            return true;
        // The signature comparison reads the cached required signatures of both sources.
        var signature1 = GenericLibraryEntrySource?.RequiredInfoSignatureCached;
        var signature2 = other.GenericLibraryEntrySource?.RequiredInfoSignatureCached;
        // Two entries without signatures count as equal.
        if (signature1 == null && signature2 == null)
            return true;
        // Signatures of different versions never match.
        if (signature1 == null || signature2 == null || signature1.Version != signature2.Version)
            return false;
        // The two signatures match when their hashes are equal byte for byte.
        return useSignatureHashCaching
            ? signature1.CreateHashCached().SequenceEqual(signature2.CreateHashCached())
            : signature1.CreateHash().SequenceEqual(signature2.CreateHash());
    }

    /// <summary>
    /// With haltOnFirstProblem the method returns at the first problem, leaving the later lists
    /// incomplete.
    /// </summary>
    public bool IsLibraryAvailableAndOfIntegrity(object tooth, bool haltOnFirstProblem,
        out bool? configNotAvailable, out bool? configSignatureChanged,
        out List<object> partsChanged, out List<object> partsWithChangedPartInfo, out List<string> nonPartFilesChanged,
        out List<Type> missingCompatibilities)
    {
        // configNotAvailable and configSignatureChanged stay null when their check found nothing,
        // so null means "no problem".
        configNotAvailable = null;
        configSignatureChanged = null;
        partsChanged = new List<object>();
        partsWithChangedPartInfo = new List<object>();
        nonPartFilesChanged = new List<string>();

        var installed = FindInstalled(false, out missingCompatibilities) as LibraryDataForDentalScene<T>;
        if (installed == null)
        {
            // configNotAvailable is true only when nothing is installed and no compatibility is
            // missing. A missing compatibility sets it to false.
            configNotAvailable = !missingCompatibilities.Any();
            return false;
        }
        // The installed entry has to match this one in keyword path and signature.
        if (!installed.ConfigurationEquals(this, true))
        {
            configSignatureChanged = true;
            if (haltOnFirstProblem)
                return false;
        }

        // Part file names collected here are left out of the non-part check below.
        var partFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // If the tooth is not a Tooth, no part names are collected, so the loop below checks every
        // signed file, part meshes included.
        if (tooth is Tooth t)
        {
            foreach (var (property, attribute) in PartProperties)
            {
                var filename = FilenameOfPartProperty(property, attribute);
                if (string.IsNullOrWhiteSpace(filename))
                    continue;
                partFiles.Add(filename);
                var part = t[attribute.PartType];
                var fullName = installed.FullPathOfLibraryFile(filename);
                if (part == null || fullName == null)
                    continue;
                // The signature is matched by file name only, ignoring case and folders.
                var signature = installed.FileSignatures?.FirstOrDefault(f => f != null && string.Equals(f.Filename, Path.GetFileName(filename), StringComparison.OrdinalIgnoreCase));
                if (signature != null && !signature.Matches(fullName))
                {
                    partsChanged.Add(part);
                    if (haltOnFirstProblem)
                        return false;
                }
                var partInfoFile = fullName + LibraryPartInfo.FileExtension;
                // This goes through the part-info cache, so an already parsed part info is
                // compared with the file on disk.
                var partInfo = LoadPartInfoFromFilename(fullName);
                // A part counts as changed when its part-info file exists but cannot be read or no
                // longer matches its load hash. A missing part-info file is not reported.
                if (File.Exists(partInfoFile) && (partInfo == null || !partInfo.HashOnLoadMatchesFileOnDisk(partInfoFile)))
                {
                    partsWithChangedPartInfo.Add(part);
                    if (haltOnFirstProblem)
                        return false;
                }
            }
        }
        // A null FileSignatures list means no non-part files to check.
        foreach (var signature in installed.FileSignatures ?? new List<DentalConfig.GenericLibrary.FileSignature>())
        {
            // The skip compares the signature name with the raw property value, ignoring case.
            if (signature == null || partFiles.Contains(signature.Filename))
                continue;
            var fullName = installed.FullPathOfLibraryFile(signature.Filename);
            if (fullName != null && !signature.Matches(fullName))
            {
                nonPartFilesChanged.Add(signature.Filename);
                if (haltOnFirstProblem)
                    return false;
            }
        }
        // True only when no check found anything and no compatibility is missing.
        return configSignatureChanged != true && !partsChanged.Any() && !partsWithChangedPartInfo.Any() && !nonPartFilesChanged.Any() && !missingCompatibilities.Any();
    }

    #endregion

    #region Part info

    /// <summary>
    /// A ViewerObjectName redirects the file name to the property with that name. If no such
    /// property exists, the attributed property is used.
    /// </summary>
    private string FilenameOfPartProperty(PropertyInfo property, ToothPartTypeAttribute attribute)
    {
        var source = property;
        // The redirect is looked up on the runtime type.
        if (!string.IsNullOrEmpty(attribute.ViewerObjectName))
            source = _rcache.GetProperty(GetType(), attribute.ViewerObjectName, BindingFlags.Public | BindingFlags.Instance) ?? property;
        return source.GetValue(this) as string;
    }

    public string FilenameOfPart(ToothPartType partType)
    {
        // The first property mapped to the part type wins. When none matches, the default tuple's
        // null Property gives null.
        var entry = PartProperties.FirstOrDefault(p => p.Attribute.PartType == partType);
        return entry.Property == null ? null : FilenameOfPartProperty(entry.Property, entry.Attribute);
    }

    public object LoadPartInfo(object toothPartType, bool ignoreSoftwareVersionConstraint)
    {
        // Any other argument gives null.
        if (!(toothPartType is ToothPartType partType))
            return null;
        var fullName = FullPathOfLibraryFile(FilenameOfPart(partType));
        if (fullName == null)
            return null;
        var partInfoFile = fullName + LibraryPartInfo.FileExtension;
        // Without a part-info file on disk, this still parses content kept earlier in the content
        // cache.
        if (!File.Exists(partInfoFile))
            return LoadPartInfoFromFilename(fullName);
        // This direct read skips both caches, and its exceptions are not caught.
        return LibraryPartInfo.LoadFromFile(partInfoFile, GenericLibraryEntrySource, ignoreSoftwareVersionConstraint);
    }

    public PartInfo GetPreviewPartInfo()
    {
        var type = PreviewToothPartType;
        if (!type.HasValue)
            return null;
        var partInfo = LoadPartInfo(type.Value, false) as LibraryPartInfo;
        // Only the first part of the part info is used.
        return partInfo?.Parts?.FirstOrDefault()?.GetTranslatedPartInfo();
    }

    public IEnumerable<string> GetToothPartFilesLoadedFromThisConfig(bool withPath)
    {
        var names = PartProperties.Select(p => FilenameOfPartProperty(p.Property, p.Attribute)).Where(f => !string.IsNullOrWhiteSpace(f)).Distinct(StringComparer.OrdinalIgnoreCase);
        // With paths, names that cannot be resolved are dropped, for example when the entry was
        // not loaded from a file.
        return withPath ? names.Select(FullPathOfLibraryFile).Where(f => f != null).ToList() : names.ToList();
    }

    /// <summary>
    /// Matches by file name alone, ignoring folders and case. The result holds at most one item,
    /// this entry's source.
    /// </summary>
    public List<IConfigWithPartInfo> FindSelectionsUsingToothPartFilename(string filename)
    {
        var result = new List<IConfigWithPartInfo>();
        if (string.IsNullOrWhiteSpace(filename) || GenericLibraryEntrySource == null)
            return result;
        var name = Path.GetFileName(filename);
        if (GetToothPartFilesLoadedFromThisConfig(false).Any(f => string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase)))
            result.Add(GenericLibraryEntrySource);
        return result;
    }

    // Throws when the library file is not inside the current surgical guide library folder.
    public void CheckLibraryIsInCurrentLibDir()
    {
        var file = LoadedFromFileInfo?.Filename;
        var libDir = Config.ApplicationSettings.SurgicalGuideLibDir;
        if (string.IsNullOrEmpty(file) || string.IsNullOrEmpty(libDir))
            throw new InvalidOperationException("The library entry " + LibraryDisplayInformation + " was not loaded from a library folder.");
        // A separator is appended so that "C:\Lib2\x" does not pass for the folder "C:\Lib".
        var fullDir = Path.GetFullPath(libDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (!Path.GetFullPath(file).StartsWith(fullDir, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("The library " + file + " is not in the current library folder " + libDir + ".");
    }

    #endregion

    #region Loading onto a tooth

    /// <summary>
    /// The base gives no dummy, so LoadPart throws when a mesh file is missing.
    /// </summary>
    public virtual ViewerObject CreateDummyObject(Viewer viewer, ToothPartType tp) => null;

    // The entry in the tooth's configuration that this entry would replace.
    public virtual LibraryDataForDentalScene<T> GetAlreadyLoadedConfig(Tooth t) => null;

    // Loads a copy of this entry (or the reloaded entry when the library file changed) onto the tooth and returns it.
    public virtual T LoadToTooth(Tooth t, ToothPartTypeCollection onlyLoadThese = null, Scene scene = null)
    {
        // Steps run in order: possible auto-acceptance, the signature check (which throws for
        // recalled libraries), the cache check, cloning, removing what this replaces, then
        // attaching and loading.
        if (t == null)
            throw new ArgumentNullException(nameof(t));
        if (Config.ApplicationSettings.AlwaysMarkImplantLibraryAsUseAnyWay)
            MarkAsUseAnyWay();
        // An unsigned library the user did not accept is refused as a recalled one is.
        if (!SignatureCheck() && !UseAnyWay)
            throw new BlacklistedLibraryException(this, "The unsigned library " + LibraryDisplayInformation + " was not accepted.");

        LibraryDataForDentalScene<T> source = this;
        // This may prompt about a reloaded unsigned copy. It throws CacheInvalidException when the
        // file changed and cannot be read again.
        if (!CheckCacheIsValid(out var reloaded) && reloaded is LibraryDataForDentalScene<T> reloadedEntry)
            source = reloadedEntry;
        // A clone is attached, so this library entry itself is never bound to a tooth.
        var loadedEntry = (LibraryDataForDentalScene<T>)source.CloneDeep();
        // Acceptance of this entry carries to the copy, whichever entry it was cloned from.
        if (UseAnyWay)
            loadedEntry.MarkAsUseAnyWay();

        var previous = GetAlreadyLoadedConfig(t);
        // The previous parts go before the new ones load, since LoadPart replaces parts by type
        // anyway.
        if (previous != null && !ReferenceEquals(previous, loadedEntry))
            previous.RemoveFromTooth();

        // The tooth has to be set before LoadParts, which does nothing without one.
        loadedEntry.Tooth = t;
        scene ??= t.Jaw?.SceneOfFirstPart;
        // Without a scene the entry is attached but loads no meshes.
        if (scene != null)
            loadedEntry.LoadParts(scene, onlyLoadThese);
        SetAsLastSelectedLibrary(loadedEntry.LoadedFromFileInfo);
        // The cast gives null when the runtime type is not T.
        return loadedEntry as T;
    }

    public virtual List<ToothPart> LoadParts(Scene s, ToothPartTypeCollection onlyLoadThese = null)
    {
        var parts = new List<ToothPart>();
        if (Tooth == null)
            return parts;
        foreach (var type in ToothPartTypes)
        {
            // A null or empty collection loads every part type.
            if (onlyLoadThese != null && onlyLoadThese.Count > 0 && !onlyLoadThese.Contains(type))
                continue;
            var part = LoadPart(s, type);
            // Part types that LoadPart refuses or cannot resolve are left out of the result.
            if (part != null)
                parts.Add(part);
        }
        return parts;
    }

    // Loads the mesh of one part type onto this entry's tooth, replacing a part of that type.
    protected virtual ToothPart LoadPart(Scene s, ToothPartType tp)
    {
        if (Tooth == null || s == null)
            return null;
        // A blank file name or an entry not loaded from a file gives null, with no part and no
        // exception.
        var filename = FilenameOfPart(tp);
        var fullName = FullPathOfLibraryFile(filename);
        if (fullName == null)
            return null;

        ToothPart part;
        if (File.Exists(fullName))
        {
            // The signature is found by file name only, ignoring case.
            var signature = FileSignatures?.FirstOrDefault(f => f != null && string.Equals(f.Filename, Path.GetFileName(filename), StringComparison.OrdinalIgnoreCase));
            // A mesh that does not match the signed file signature is only loaded when the user accepts it.
            if (!UseAnyWay && IsSigned && (signature == null || !signature.Matches(fullName)))
            {
                ShowUnsignedWarning();
                if (!UseAnyWay)
                    return null;
            }
            part = new ToothPart(tp, s, fullName);
            // The hash of the mesh file is stored at load time.
            part.HashFromFileOnLoad_StoreNow(fullName);
        }
        else
        {
            var dummy = CreateDummyObject(s, tp);
            // A missing mesh without a dummy throws and leaves the tooth unchanged.
            if (dummy == null)
                throw new FileNotFoundException("Library mesh not found", fullName);
            part = new ToothPart(tp, s);
            part.CopyMeshFrom(dummy);
            // The dummy is only a mesh source and is disposed once its mesh is copied.
            dummy.Dispose();
        }

        // Stored as 1 or 0, depending on whether the feature was enabled at load time.
        part.SetMeshData_Int(SurgicalGuideDesignWasSupportedOnLoadKeyword, SurgicalGuideDesignIsSupported ? 1 : 0);
        part.SetMeshData_String("LibraryCAMDescriptor", CAMDescriptorForSelected);

        // The old part is removed only after the new one is built, so a failure above keeps the
        // old part in place.
        var existing = Tooth[tp];
        if (existing != null)
        {
            Tooth.RemovePart(existing);
            existing.Dispose();
        }
        Tooth.AddPart(part);
        return part;
    }

    // Removes this entry's parts from its tooth.
    public virtual void RemoveFromTooth()
    {
        // Removes any part of this entry's part types, whoever loaded it.
        var tooth = Tooth;
        if (tooth == null)
            return;
        foreach (var type in ToothPartTypes)
        {
            var part = tooth[type];
            if (part == null)
                continue;
            tooth.RemovePart(part);
            part.Dispose();
        }
        // Clearing Tooth raises PropertyChanged.
        Tooth = null;
    }

    // Remembers visibility and transparency of this entry's parts on the tooth (first backup wins).
    public void BackupPartVisibility(Tooth tooth, ref Dictionary<ToothPartType, Tuple<bool, double>> partVisibilityBackup)
    {
        // The dictionary is created even when there is no tooth.
        partVisibilityBackup ??= new Dictionary<ToothPartType, Tuple<bool, double>>();
        if (tooth == null)
            return;
        foreach (var type in ToothPartTypes)
        {
            var part = tooth[type];
            // A type that is already saved is skipped, so repeated backups keep the first state.
            if (part != null && !partVisibilityBackup.ContainsKey(type))
                partVisibilityBackup[type] = Tuple.Create(part.Visible, (double)part.Transparency);
        }
    }

    #endregion

    #region Cloning

    // A copy with the same data; the tooth, the event handlers and the load state are not shared.
    public virtual object CloneDeep(ReflectionCache rcache = null)
    {
        // MemberwiseClone copies every field, including acceptance and the warning flag. The lines
        // below replace the members that must not be shared.
        var clone = (LibraryDataForDentalScene<T>)MemberwiseClone();
        // The clone starts with no subscribers.
        clone.PropertyChanged = null;
        // Set through the field, so no PropertyChanged is raised.
        clone._tooth = null;
        clone.LoadedFromFileInfo = LoadedFromFileInfo?.CloneDeep(rcache) as LibraryFileLoadedFromDisk;
        // Each FileSignature is rebuilt from its file name, signature and validity flag.
        clone.FileSignatures = FileSignatures?.Select(f => f == null ? null : new DentalConfig.GenericLibrary.FileSignature(f.Filename, f.Signature) { InfoIsValid = f.InfoIsValid }).ToList();
        clone.SoftwareVersionConstraint = SoftwareVersionConstraint?.CloneDeep(rcache) as EvreNorSoftwareVersionConstraint;
        // PartInfoKeyInfo and GenericLibraryEntrySource stay shared by reference with the source.
        // Entries copy their own lists in CloneDeepMembers.
        clone.CloneDeepMembers(this, rcache ?? _rcache);
        return clone;
    }

    // Lets an entry copy its own reference-type members (lists) after the memberwise copy.
    protected virtual void CloneDeepMembers(LibraryDataForDentalScene<T> source, ReflectionCache rcache) { }

    #endregion
}
