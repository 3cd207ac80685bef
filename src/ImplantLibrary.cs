using System.Diagnostics;
using DentalBaseDotNet;
using DentalConfig;

namespace EvreNor;

/// <summary>
/// The implant library: every implant/abutment config.xml in the implant library folders, its signature and
/// blacklist state, and lookups into it.
/// </summary>
public static partial class ImplantLibrary
{
    private static readonly object _lock = new object();
    private static List<ImplantLibraryEntry> _entries;
    private static readonly Dictionary<string, (DateTime WriteTimeUtc, long Length)> _loadedFiles = new Dictionary<string, (DateTime, long)>(StringComparer.OrdinalIgnoreCase);
    private static Thread _updateThread;
    private static string _libDir;

    /// <summary>
    /// Keyword of the stand-in library used by the manual screw channel workflow.
    /// </summary>
    public const string CAMDescriptorForImplantManual = "RotateToAxisImplantManual";

    /// <summary>
    /// When true, an unsigned library is only reported once instead of asking each time.
    /// </summary>
    public static bool? OnlyShowNotificationForUnsignedLibraries { get; set; }

    public static string LibDir
    {
        get => _libDir ?? Config.ApplicationSettings.ImplantLibDir;
        set => _libDir = value;
    }

    /// <summary>
    /// An optional second implant library folder.
    /// </summary>
    public static string LibDir2 { get; set; }

    /// <summary>
    /// Library types kept in the surgical guide catalogues, not here.
    /// </summary>
    private static readonly ImplantLibraryType[] GenericLibraryTypes = { ImplantLibraryType.Sleeve, ImplantLibraryType.SurgicalKit, ImplantLibraryType.DrillProtocol };

    public static List<ImplantLibraryEntry> Entries
    {
        get
        {
            lock (_lock)
                return _entries ??= LoadAll();
        }
        set
        {
            lock (_lock)
                _entries = value;
        }
    }

    public static IEnumerable<ImplantLibraryEntry> ImplantForImplantPlanningEntries =>
        Entries.Where(e => e != null && e.LibraryType == ImplantLibraryType.Implant).ToList();

    private static IEnumerable<string> LibraryDirectories => new[] { LibDir, LibDir2 }.Where(d => !string.IsNullOrWhiteSpace(d) && Directory.Exists(d)).Distinct(StringComparer.OrdinalIgnoreCase);

    private static IEnumerable<string> ConfigFiles() =>
        LibraryDirectories.SelectMany(Directory.GetDirectories)
            .Select(d => Path.Combine(d, "config.xml"))
            .Where(File.Exists)
            .Where(IsImplantLibraryConfig);

    private static bool IsImplantLibraryConfig(string configPath)
    {
        var type = LibraryTesterTools.DetermineLibraryTypeOfXmlFile(configPath, out var subType, new LibraryTesterTools.Settings());
        return type == typeof(ImplantLibraryEntry) && !(subType is ImplantLibraryType t && GenericLibraryTypes.Contains(t));
    }

    private static List<ImplantLibraryEntry> LoadAll()
    {
        var result = new List<ImplantLibraryEntry>();
        foreach (var file in ConfigFiles())
        {
            var entry = TryLoad(file);
            if (entry != null)
                result.Add(entry);
        }
        return result;
    }

    private static ImplantLibraryEntry TryLoad(string file)
    {
        try
        {
            return LoadConfigFile(file);
        }
        catch (Exception e) when (e is IOException || e is InvalidOperationException || e is UnauthorizedAccessException)
        {
            Trace.WriteLine("Error: implant library " + file + " could not be loaded. " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Reads one library config.xml; the entry's keyword becomes its folder name (the keyword in the file is kept).
    /// </summary>
    public static ImplantLibraryEntry LoadConfigFile(string configFile)
    {
        ImplantLibraryEntry entry;
        using (var stream = new MemoryStream(File.ReadAllBytes(configFile)))
            entry = ImplantLibraryEntry.DeserializeObjectFromXml(stream);
        entry.Initialize();
        entry.FullDirectoryName = Path.GetDirectoryName(Path.GetFullPath(configFile));
        entry.RootKeywordFromXMLFilePublic = entry.Keyword;
        entry.Keyword = new DirectoryInfo(entry.FullDirectoryName).Name;
        var info = new FileInfo(configFile);
        lock (_loadedFiles)
            _loadedFiles[info.FullName] = (info.LastWriteTimeUtc, info.Length);
        return entry;
    }

    public static ImplantLibraryEntry GetByKeyword(string keyword)
    {
        if (string.IsNullOrEmpty(keyword))
            return null;
        return Entries.FirstOrDefault(e => e != null && e.Keyword == keyword);
    }

    /// <summary>
    /// Reloads the config files that changed (or appeared, or vanished) since they were read.
    /// </summary>
    public static void CheckCachesAndReloadIfNecesarry(bool startNewThread)
    {
        lock (_lock)
        {
            if (_updateThread != null || _entries == null)
                return;
            _updateThread = startNewThread ? new Thread(ReloadChanged) { IsBackground = true, Priority = ThreadPriority.Lowest } : Thread.CurrentThread;
        }
        if (startNewThread)
            _updateThread.Start();
        else
            ReloadChanged();
    }

    private static void ReloadChanged()
    {
        try
        {
            var files = ConfigFiles().Select(Path.GetFullPath).ToList();
            List<ImplantLibraryEntry> current;
            lock (_lock)
                current = _entries?.ToList() ?? new List<ImplantLibraryEntry>();
            bool changed = false;
            var result = new List<ImplantLibraryEntry>();
            foreach (var entry in current)
            {
                var file = Path.Combine(entry.FullDirectoryName ?? "", "config.xml");
                if (!files.Contains(file, StringComparer.OrdinalIgnoreCase))
                {
                    changed = true;
                    continue;
                }
                if (IsUnchanged(file))
                {
                    result.Add(entry);
                    continue;
                }
                changed = true;
                var reloaded = TryLoad(file);
                if (reloaded != null)
                    result.Add(reloaded);
            }
            foreach (var file in files.Where(f => !current.Any(e => string.Equals(Path.Combine(e.FullDirectoryName ?? "", "config.xml"), f, StringComparison.OrdinalIgnoreCase))))
            {
                changed = true;
                var added = TryLoad(file);
                if (added != null)
                    result.Add(added);
            }
            if (changed)
                lock (_lock)
                    _entries = result;
        }
        catch (Exception e)
        {
            ErrorReporting.HandleException(e);
        }
        finally
        {
            lock (_lock)
                _updateThread = null;
        }
    }

    private static bool IsUnchanged(string file)
    {
        var info = new FileInfo(file);
        lock (_loadedFiles)
            return _loadedFiles.TryGetValue(info.FullName, out var known) && info.Exists && known.WriteTimeUtc == info.LastWriteTimeUtc && known.Length == info.Length;
    }

    /// <summary>
    /// Signed: the signature the entry needs verifies, is not recalled, and the entry's software constraint fits this program.
    /// </summary>
    public static bool IsSigned(ImplantLibraryEntry entry, bool ignoreSoftwareVersionConstraint)
    {
        if (entry == null)
            return false;
        if (HasRecalledSignature(entry))
            return false;
        if (!ignoreSoftwareVersionConstraint && entry.SoftwareVersionConstraint != null && entry.SoftwareVersionConstraint.HasValue && !entry.SoftwareVersionConstraint.IsMatch)
            return false;
        var required = InfoSignatureBase.RequiredInfoSignatureVersion(entry);
        return required != null && required.VerifySignature();
    }

    /// <summary>
    /// Every signature version counts, as in ImplantDataQualityAnalysis.CheckSignaturesAndIntegrity.
    /// </summary>
    private static bool HasRecalledSignature(ImplantLibraryEntry entry) =>
        InfoSignatureBase.AllSignatureVersionsOrderedDescending.Select(t => entry.InfoSignatureByType(t)?.Signature)
            .Where(s => !string.IsNullOrEmpty(s))
            .Any(s => RecalledLibrarySignatureManager.IsRecalledLibrarySignature(s, LibrarySignatureType.Implant));

    /// <summary>
    /// Blacklisted: a signature of the selected library is recalled, or its software constraint excludes this program.
    /// </summary>
    public static bool IsImplantLibraryBlacklisted(ImplantConfig implantConfig, EvreNorSoftwareVersionConstraint softwareVersionConstraint)
    {
        var entry = implantConfig?.SelectedLibraryEntry;
        if (entry == null)
            return false;
        if (HasRecalledSignature(entry))
            return true;
        return softwareVersionConstraint != null && softwareVersionConstraint.HasValue && !softwareVersionConstraint.IsMatch;
    }

    /// <summary>
    /// The installed selection equal to the given one (same library, type and subtype, and signature when asked), or null.
    /// </summary>
    public static ImplantConfig FindAvailableImplantConfig(ImplantConfig implantConfig, bool checkSignature)
    {
        if (implantConfig?.SelectedLibraryEntry == null)
            return null;
        var installed = new ImplantConfig();
        if (!installed.SelectByKeywords(implantConfig.SelectedLibraryEntry.Keyword, implantConfig.SelectedType?.Keyword, implantConfig.SelectedSubtype?.Keyword, null))
            return null;
        if (implantConfig.SelectedSubtype != null && installed.SelectedSubtype == null)
            return null;
        return installed.ConfigurationEquals(implantConfig, checkSignature) ? installed : null;
    }

    /// <summary>
    /// A point on the screw channel axis of the implant support's tooth (centre of its screw channel part) and its
    /// distance from the support; false when the tooth has no screw channel part.
    /// </summary>
    public static bool FindImplantScrewChannel(ToothPart support, out Vec3 screwChannelPosition, out double distanceFromSupport)
    {
        screwChannelPosition = Vec3.NaN;
        distanceFromSupport = double.NaN;
        var tooth = support?.Tooth;
        if (tooth == null)
            return false;
        var channel = new[] { ToothPartType.AbutmentScrewChannel, ToothPartType.AbutmentScrewChannelManual, ToothPartType.AbutmentScrew }
            .Select(t => tooth[t])
            .FirstOrDefault(p => p != null && p.TriangleCount > 0);
        if (channel == null)
            return false;
        var box = channel.BoundingBoxO;
        screwChannelPosition = box.Center;
        distanceFromSupport = screwChannelPosition.distanceTo(support.Location);
        return !screwChannelPosition.isNaN_Or_Infinity;
    }
}
