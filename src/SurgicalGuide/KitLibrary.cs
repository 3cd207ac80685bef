/*
 * Loads kits from config.xml files. For each supported part type the file is read as a generic
 * library of that type, its parts are checked against the kit keywords of other files, and then
 * all parts are grouped by kit keyword into Kit objects. Loaded kits live in the base class's
 * Loaded list, which is locked on each access here. Entries returns a snapshot with the generic
 * kit appended. Reloading one part rebuilds its whole file, replaces that file's kits and returns
 * the matching part.
 */
using System.Diagnostics;
using System.Reflection;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;

namespace EvreNor.SurgicalGuide;

/// <summary>
/// The catalogue of surgical kits: the config.xml files of library type SurgicalKit hold the kits' drills, handles,
/// tissue punches and implant drivers; the parts are grouped into kits by their kit keyword. The generic kit is always offered.
/// </summary>
public partial class KitLibrary : SurgicalGuideLibraryBase<Kit>, IGenericLibrary<Kit>
{
    private readonly Kit _genericKit = Kit.CreateGenericKit();

    public KitLibrary() : base(ImplantLibraryType.SurgicalKit, "kit") { }

    /// <summary>
    /// The loaded kits followed by the generic kit.
    /// </summary>
    public IEnumerable<Kit> Entries
    {
        get
        {
            // The list is copied under the lock, so callers can enumerate it while another thread
            // loads.
            lock (Loaded)
                return Loaded.Concat(new[] { _genericKit }).ToList();
        }
    }

    public static event EventHandler KitLibraryCanBeUpdated;

    protected override EventHandler CanBeUpdated => KitLibraryCanBeUpdated;

    private static string LibraryTypeString => Enum.GetName(typeof(ImplantLibraryType), ImplantLibraryType.SurgicalKit);

    protected override KeywordAndDisplayInformation KeyOf(Kit kit) => new KeywordAndDisplayInformation(kit.KitKeyword, kit.KitName);

    public override bool LoadFromFile(string path)
    {
        List<string> existingKits;
        // Keywords are taken under the lock, but the file is parsed outside it, so parsing does
        // not block readers.
        lock (Loaded)
            existingKits = Loaded.Select(k => k.KitKeyword).ToList();
        var loaded = BuildKitsFromFile(path, existingKits);
        // A null result (unreadable file or duplicate keyword) and an empty result both count as
        // not loaded.
        if (loaded == null || loaded.Count == 0)
            return false;
        lock (Loaded)
        {
            Loaded.AddRange(loaded);
            // LastLoaded names the first kit of the file.
            LastLoaded = KeyOf(loaded[0]);
        }
        RegisterStatistics(loaded);
        RaisePropertyChanged(nameof(Entries));
        return true;
    }

    /// <summary>
    /// The kits of one file; null when it cannot be read or repeats a kit already loaded.
    /// </summary>
    private static List<Kit> BuildKitsFromFile(string path, IEnumerable<string> kitKeywordsAlreadyLoaded)
    {
        var otherKits = new HashSet<string>(kitKeywordsAlreadyLoaded.Where(k => k != null));
        var parts = new List<ISurgicalKitComponent>();
        var rcache = new ReflectionCache();
        bool anyLoaded = false;
        foreach (var partType in Kit.SupportedGenericLibraryEntryTypes)
        {
            // BuildPartsFromFile is generic, so reflection closes it over each part type before
            // invoking it; one ReflectionCache is shared by all the types.
            var method = typeof(KitLibrary).GetMethod(nameof(BuildPartsFromFile), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(partType);
            var result = ((bool Loaded, List<ISurgicalKitComponent> Parts, List<ISurgicalKitComponent> Failed))method.Invoke(null, new object[] { path, otherKits, rcache });
            anyLoaded |= result.Loaded;
            // A duplicate in any part type rejects the whole file, including parts already
            // gathered for earlier types.
            if (result.Failed.Count > 0)
            {
                Trace.WriteLine("Error: kit config.xml (" + path + ") contains duplicate keywords: " + string.Join("\n", result.Failed.Select(p => ((ILibraryDataForDentalScene)p).CAMDescriptorForSelected)));
                SurgicalGuideLibraryFiles.ShowDuplicateError(path);
                return null;
            }
            parts.AddRange(result.Parts);
        }
        // A file that no part type can read gives null. A file that reads but holds no parts gives
        // an empty list.
        if (!anyLoaded)
            return null;

        var kits = new List<Kit>();
        // For example, drills D1 and D2 with keyword K1 and handle H1 with K2 give two kits: K1
        // with two drills and K2 with one handle. Each kit takes its name from the first part of
        // its group.
        foreach (var group in parts.GroupBy(p => p.KitKeyword))
        {
            var first = group.First();
            kits.Add(new Kit
            {
                KitKeyword = group.Key,
                KitName = first.KitName,
                Drills = group.OfType<Drill>().ToList(),
                Handles = group.OfType<DrillHandle>().ToList(),
                TissuePunches = group.OfType<TissuePunch>().ToList(),
                ImplantDrivers = group.OfType<ImplantDriver>().ToList(),
            });
        }
        return kits;
    }

    private static (bool Loaded, List<ISurgicalKitComponent> Parts, List<ISurgicalKitComponent> Failed) BuildPartsFromFile<T>(string path, HashSet<string> otherKits, ReflectionCache rcache)
        where T : class
    {
        // The entry is read under the SurgicalKit library type name. A read failure returns Loaded
        // false with empty part and failure lists, so it neither adds parts nor rejects the file.
        var entry = new GenericLibraryEntry<T>(LibraryTypeString);
        if (!entry.LoadFromFile(path))
        {
            Trace.WriteLine("Error: kit library " + path + " could not be loaded. " + entry.LoadError);
            return (false, new List<ISurgicalKitComponent>(), new List<ISurgicalKitComponent>());
        }
        // Parts of one kit share the top-level (kit) keyword, so only other files' kits count as duplicates here.
        var valid = entry.BuildLibrary(out var failed, null, new HashSet<string>(otherKits), rcache).OfType<ISurgicalKitComponent>().ToList();
        return (true, valid, failed.OfType<ISurgicalKitComponent>().ToList());
    }

    /// <summary>
    /// Reloads the file a kit part was loaded from and returns that part's new copy.
    /// </summary>
    public ILibraryDataForDentalScene ReLoadFromFile(ILibraryDataForDentalScene component)
    {
        var loadedFrom = component?.LoadedFromFileInfo?.Filename;
        var file = SurgicalGuideLibraryFiles.FileInCurrentLibraryFolder(loadedFrom);
        if (file == null || !File.Exists(file))
            return null;
        List<string> otherKits;
        lock (Loaded)
            otherKits = Loaded.Where(k => !string.Equals(k.LoadedFromFileInfo?.Filename, loadedFrom, StringComparison.OrdinalIgnoreCase)).Select(k => k.KitKeyword).ToList();
        var reloaded = BuildKitsFromFile(file, otherKits);
        if (reloaded == null)
            return null;
        // Searches all kits of the file, but only part lists flagged as present, for a part of
        // exactly the same type and CAM descriptor.
        var match = reloaded.SelectMany(k => k.Parts.Values.Where(p => p.Item1).SelectMany(p => p.Item2))
            .FirstOrDefault(p => p.GetType() == component.GetType() && p.CAMDescriptorForSelected == component.CAMDescriptorForSelected);
        if (match == null)
        {
            Trace.WriteLine("Error: Could not find any kit library part with this CAM descriptor");
            return null;
        }
        // The file's old kits are replaced only after the part is found, so a failed reload leaves
        // the library as it was.
        ReplaceEntriesOfFile(loadedFrom, reloaded);
        RaisePropertyChanged(nameof(Entries));
        // WasReloadedFromFile is set by reflection on the part's runtime type; a type without that
        // property is skipped.
        match.GetType().GetProperty(nameof(ILibraryDataForDentalScene.WasReloadedFromFile))?.SetValue(match, true);
        // The caller receives the CloneDeep result rather than the part stored in the library.
        return match.CloneDeep() as ILibraryDataForDentalScene;
    }

    public void CheckCachesAndReloadIfNecesarry(string path) => CheckCachesAndReloadIfNecesarry(path, true);

    /// <summary>
    /// A kit part's folder is passed for one kit; its library folder is scanned then.
    /// </summary>
    protected override string FolderToScan(string path) => File.Exists(Path.Combine(path ?? "", "config.xml")) ? Path.GetDirectoryName(path) : path;

    protected override void AddEntriesOfFiles(List<Kit> entries, IEnumerable<string> files)
    {
        foreach (var file in files)
        {
            // Keywords are read from entries again for each file, so kits added from earlier files
            // count as duplicates for later ones. A rejected file is skipped without affecting the
            // others.
            var loaded = BuildKitsFromFile(file, entries.Select(k => k.KitKeyword));
            if (loaded != null)
                entries.AddRange(loaded);
        }
    }

    protected override void RegisterStatistics(Kit kit)
    {
        // Only part lists flagged as present are registered.
        foreach (var (exists, parts) in kit.Parts.Values)
            if (exists)
                foreach (var part in parts)
                    LibraryStatisticsService?.RegisterInstalledLibrary(part);
    }

    /// <summary>
    /// Persisting runs on a thread-pool task that is not awaited, so the call returns before the
    /// statistics are written.
    /// </summary>
    protected override void PersistStatistics() => Task.Run(() =>
    {
        LibraryStatisticsService?.Persist<Drill>();
        LibraryStatisticsService?.Persist<DrillHandle>();
        LibraryStatisticsService?.Persist<TissuePunch>();
        LibraryStatisticsService?.Persist<ImplantDriver>();
    });

    public void ResetLibrary()
    {
        foreach (var kit in Entries)
            foreach (var (exists, parts) in kit.Parts.Values)
                if (exists)
                    foreach (var part in parts)
                        part.ResetWarnings();
    }

    /// <summary>
    /// Compares kit keywords exactly (ordinal) across the loaded kits and the generic kit; gives
    /// null when none matches.
    /// </summary>
    public object GetLibraryItemFromIdentifier(string identifier) => Entries.FirstOrDefault(k => k.KitKeyword == identifier);
}
