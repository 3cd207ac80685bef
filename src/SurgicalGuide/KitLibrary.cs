// Part G. The catalogue of surgical kits: the config.xml files of library type SurgicalKit hold the kits' drills, handles,
// tissue punches and implant drivers; the parts are grouped into kits by their kit keyword. The generic kit is always offered.
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.Ioc;
using DentalConfig.TypeExtensions;
using EvreNor.LibraryServices;

namespace EvreNor.SurgicalGuide;

public partial class KitLibrary : IGenericLibrary<Kit>
{
    private readonly List<Kit> _kits = new List<Kit>();
    private List<Kit> _pendingEntries;
    private Thread _updateThread;
    private readonly Kit _genericKit = Kit.CreateGenericKit();

    public KeywordAndDisplayInformation LastLoaded { get; private set; }

    // The loaded kits followed by the generic kit.
    public IEnumerable<Kit> Entries
    {
        get
        {
            lock (_kits)
                return _kits.Concat(new[] { _genericKit }).ToList();
        }
    }

    public static event EventHandler KitLibraryCanBeUpdated;

    internal IImplantLibraryStatisticsService LibraryStatisticsService { get; set; } = DependencyLocator.GetDependency<IImplantLibraryStatisticsService>();

    private static string LibraryTypeString => Enum.GetName(typeof(ImplantLibraryType), ImplantLibraryType.SurgicalKit);

    public void LoadFolder(string path)
    {
        try
        {
            foreach (var configPath in SurgicalGuideLibraryFiles.ConfigFilesOfType(path, ImplantLibraryType.SurgicalKit))
                LoadFromFile(configPath);
        }
        catch (DirectoryNotFoundException e)
        {
            Trace.WriteLine("Error: kit library directory missing. " + e.Message);
        }
        catch (Exception e)
        {
            ErrorReporting.HandleException(e);
        }
        PersistStatistics();
        RaisePropertyChanged(nameof(Entries));
    }

    public Task LoadFolderAsync(string path) => Task.Run(() => LoadFolder(path));

    public bool LoadFromFile(string path)
    {
        List<string> existingKits;
        lock (_kits)
            existingKits = _kits.Select(k => k.KitKeyword).ToList();
        var loaded = BuildKitsFromFile(path, existingKits);
        if (loaded == null || loaded.Count == 0)
            return false;
        lock (_kits)
        {
            _kits.AddRange(loaded);
            LastLoaded = new KeywordAndDisplayInformation(loaded[0].KitKeyword, loaded[0].KitName);
        }
        RegisterStatistics(loaded);
        RaisePropertyChanged(nameof(Entries));
        return true;
    }

    // The kits of one file; null when it cannot be read or repeats a kit already loaded.
    private static List<Kit> BuildKitsFromFile(string path, IEnumerable<string> kitKeywordsAlreadyLoaded)
    {
        var otherKits = new HashSet<string>(kitKeywordsAlreadyLoaded.Where(k => k != null));
        var parts = new List<ISurgicalKitComponent>();
        var rcache = new ReflectionCache();
        bool anyLoaded = false;
        foreach (var partType in Kit.SupportedGenericLibraryEntryTypes)
        {
            var method = typeof(KitLibrary).GetMethod(nameof(BuildPartsFromFile), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(partType);
            var result = ((bool Loaded, List<ISurgicalKitComponent> Parts, List<ISurgicalKitComponent> Failed))method.Invoke(null, new object[] { path, otherKits, rcache });
            anyLoaded |= result.Loaded;
            if (result.Failed.Count > 0)
            {
                Trace.WriteLine("Error: kit config.xml (" + path + ") contains duplicate keywords: " + string.Join("\n", result.Failed.Select(p => ((ILibraryDataForDentalScene)p).CAMDescriptorForSelected)));
                SurgicalGuideLibraryFiles.ShowDuplicateError(path);
                return null;
            }
            parts.AddRange(result.Parts);
        }
        if (!anyLoaded)
            return null;

        var kits = new List<Kit>();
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

    // Reloads the file a kit part was loaded from and returns that part's new copy.
    public ILibraryDataForDentalScene ReLoadFromFile(ILibraryDataForDentalScene component)
    {
        var loadedFrom = component?.LoadedFromFileInfo?.Filename;
        var file = SurgicalGuideLibraryFiles.FileInCurrentLibraryFolder(loadedFrom);
        if (file == null || !File.Exists(file))
            return null;
        List<string> otherKits;
        lock (_kits)
            otherKits = _kits.Where(k => !string.Equals(k.LoadedFromFileInfo?.Filename, loadedFrom, StringComparison.OrdinalIgnoreCase)).Select(k => k.KitKeyword).ToList();
        var reloaded = BuildKitsFromFile(file, otherKits);
        if (reloaded == null)
            return null;
        var match = reloaded.SelectMany(k => k.Parts.Values.Where(p => p.Item1).SelectMany(p => p.Item2))
            .FirstOrDefault(p => p.GetType() == component.GetType() && p.CAMDescriptorForSelected == component.CAMDescriptorForSelected);
        if (match == null)
        {
            Trace.WriteLine("Error: Could not find any kit library part with this CAM descriptor");
            return null;
        }
        lock (_kits)
        {
            _kits.RemoveAll(k => string.Equals(k.LoadedFromFileInfo?.Filename, loadedFrom, StringComparison.OrdinalIgnoreCase));
            _kits.AddRange(reloaded);
        }
        RegisterStatistics(reloaded);
        RaisePropertyChanged(nameof(Entries));
        match.GetType().GetProperty(nameof(ILibraryDataForDentalScene.WasReloadedFromFile))?.SetValue(match, true);
        return match.CloneDeep() as ILibraryDataForDentalScene;
    }

    public void CheckCachesAndReloadIfNecesarry(string path) => CheckCachesAndReloadIfNecesarry(path, true);

    // Rebuilds the kits of the library files below path that changed since they were loaded; applied by ApplyPendingLibraryUpdate.
    public void CheckCachesAndReloadIfNecesarry(string path, bool startNewThread)
    {
        lock (_kits)
        {
            if (_updateThread != null || (_pendingEntries != null && _pendingEntries.Count > 0))
                return;
            _updateThread = startNewThread ? new Thread(() => UpdateCache(path)) { IsBackground = true, Priority = ThreadPriority.Lowest } : Thread.CurrentThread;
        }
        if (startNewThread)
            _updateThread.Start();
        else
            UpdateCache(path);
    }

    private void UpdateCache(string path)
    {
        try
        {
            List<Kit> current;
            lock (_kits)
                current = _kits.ToList();
            // A kit part's folder is passed for one kit; its library folder is scanned then.
            var scanPath = File.Exists(Path.Combine(path ?? "", "config.xml")) ? Path.GetDirectoryName(path) : path;
            var changed = SurgicalGuideLibraryFiles.ChangedFiles(scanPath, ImplantLibraryType.SurgicalKit, current.Select(k => k.LoadedFromFileInfo));
            if (changed.Count == 0)
                return;
            var refreshed = current.Where(k => !changed.Contains(k.LoadedFromFileInfo?.Filename ?? "")).ToList();
            foreach (var file in changed.Where(File.Exists))
            {
                var loaded = BuildKitsFromFile(file, refreshed.Select(k => k.KitKeyword));
                if (loaded != null)
                    refreshed.AddRange(loaded);
            }
            lock (_kits)
                _pendingEntries = refreshed;
            var handler = KitLibraryCanBeUpdated;
            if (handler != null)
            {
                var dispatcher = Application.Current?.Dispatcher;
                if (dispatcher != null)
                    dispatcher.BeginInvoke(handler, null, EventArgs.Empty);
                else
                    handler(null, EventArgs.Empty);
            }
        }
        catch (Exception e)
        {
            ErrorReporting.HandleException(e);
        }
        finally
        {
            lock (_kits)
                _updateThread = null;
        }
    }

    public void ApplyPendingLibraryUpdate()
    {
        List<Kit> pending;
        lock (_kits)
        {
            pending = _pendingEntries;
            if (pending == null || pending.Count == 0)
                return;
            _pendingEntries = null;
            _kits.Clear();
            _kits.AddRange(pending);
            LastLoaded = new KeywordAndDisplayInformation(pending.Last().KitKeyword, pending.Last().KitName);
        }
        RegisterStatistics(pending);
        RaisePropertyChanged(nameof(Entries));
    }

    private void RegisterStatistics(IEnumerable<Kit> kits)
    {
        foreach (var kit in kits)
            foreach (var (exists, parts) in kit.Parts.Values)
                if (exists)
                    foreach (var part in parts)
                        LibraryStatisticsService?.RegisterInstalledLibrary(part);
        PersistStatistics();
    }

    private void PersistStatistics() => Task.Run(() =>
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

    public object GetLibraryItemFromIdentifier(string identifier) => Entries.FirstOrDefault(k => k.KitKeyword == identifier);

    public event PropertyChangedEventHandler PropertyChanged;

    private void RaisePropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
