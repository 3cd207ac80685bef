// Part G. The catalogue of sleeves: every config.xml of library type Sleeve in the library folder's subfolders.
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.Ioc;
using DentalConfig.TypeExtensions;
using EvreNor.LibraryServices;

namespace EvreNor.SurgicalGuide;

public partial class SleeveLibrary : IGenericLibrary<Sleeve>
{
    private readonly List<Sleeve> _sleeves = new List<Sleeve>();
    private List<Sleeve> _pendingEntries;
    private Thread _updateThread;

    public KeywordAndDisplayInformation LastLoaded { get; private set; }

    // The live list of loaded sleeves.
    public IEnumerable<Sleeve> Entries
    {
        get
        {
            lock (_sleeves)
                return _sleeves.ToList();
        }
    }

    public static event EventHandler SleeveLibraryCanBeUpdated;

    internal IImplantLibraryStatisticsService LibraryStatisticsService { get; set; } = DependencyLocator.GetDependency<IImplantLibraryStatisticsService>();

    public void LoadFolder(string path)
    {
        try
        {
            foreach (var configPath in SurgicalGuideLibraryFiles.ConfigFilesOfType(path, ImplantLibraryType.Sleeve))
                LoadFromFile(configPath);
        }
        catch (DirectoryNotFoundException e)
        {
            Trace.WriteLine("Error: sleeve library directory missing. " + e.Message);
        }
        catch (Exception e)
        {
            if (Config.ApplicationSettings.UnitTestMode)
                Trace.WriteLine(e.ToString());
            ErrorReporting.HandleException(e);
        }
        Task.Run(() => LibraryStatisticsService?.Persist<Sleeve>());
        RaisePropertyChanged(nameof(Entries));
    }

    public Task LoadFolderAsync(string path) => Task.Run(() => LoadFolder(path));

    public bool LoadFromFile(string path)
    {
        var loaded = BuildFromFile(path, ExistingKeys(null));
        if (loaded == null || loaded.Count == 0)
            return false;
        lock (_sleeves)
        {
            _sleeves.AddRange(loaded);
            LastLoaded = new KeywordAndDisplayInformation(loaded[0].Keywords.FirstOrDefault(), loaded[0].LibraryDisplayInformation);
        }
        loaded.ForEach(s => LibraryStatisticsService?.RegisterInstalledLibrary(s));
        RaisePropertyChanged(nameof(Entries));
        return true;
    }

    private (HashSet<string> CamDescriptors, HashSet<string> Keywords) ExistingKeys(string exceptFile)
    {
        lock (_sleeves)
        {
            var others = _sleeves.Where(s => exceptFile == null || !string.Equals(s.LoadedFromFileInfo?.Filename, exceptFile, StringComparison.OrdinalIgnoreCase)).ToList();
            return (new HashSet<string>(others.Select(s => s.CAMDescriptorForSelected)), new HashSet<string>(others.Select(s => s.Keywords.FirstOrDefault()).Where(k => k != null)));
        }
    }

    // Null when the file cannot be read or holds duplicates of libraries already loaded.
    private static List<Sleeve> BuildFromFile(string path, (HashSet<string> CamDescriptors, HashSet<string> Keywords) existing)
    {
        var entry = new GenericLibraryEntry<Sleeve>(Enum.GetName(typeof(ImplantLibraryType), ImplantLibraryType.Sleeve));
        if (!entry.LoadFromFile(path))
        {
            Trace.WriteLine("Error: sleeve library " + path + " could not be loaded. " + entry.LoadError);
            return null;
        }
        var valid = entry.BuildLibrary(out var failed, existing.CamDescriptors, existing.Keywords, new ReflectionCache()).ToList();
        if (failed.Count > 0)
        {
            Trace.WriteLine("Error: sleeve config.xml (" + path + ") contains duplicate keywords: " + string.Join("\n", failed.Select(s => s.CAMDescriptorForSelected)));
            SurgicalGuideLibraryFiles.ShowDuplicateError(path);
            return null;
        }
        return valid;
    }

    public Sleeve ReLoadFromFile(Sleeve sleeve)
    {
        var file = SurgicalGuideLibraryFiles.FileInCurrentLibraryFolder(sleeve?.LoadedFromFileInfo?.Filename);
        if (file == null || !File.Exists(file))
            return null;
        var reloaded = BuildFromFile(file, ExistingKeys(sleeve.LoadedFromFileInfo.Filename));
        var match = reloaded?.FirstOrDefault(s => s.ConfigurationEquals(sleeve, false));
        if (match == null)
        {
            Trace.WriteLine("Error: Could not find any sleeve library with this CAM descriptor");
            return null;
        }
        ReplaceEntriesOfFile(sleeve.LoadedFromFileInfo.Filename, reloaded);
        match.WasReloadedFromFile = true;
        RaisePropertyChanged(nameof(Entries));
        return match.CloneDeep() as Sleeve;
    }

    private void ReplaceEntriesOfFile(string file, List<Sleeve> replacement)
    {
        lock (_sleeves)
        {
            _sleeves.RemoveAll(s => string.Equals(s.LoadedFromFileInfo?.Filename, file, StringComparison.OrdinalIgnoreCase));
            _sleeves.AddRange(replacement);
        }
        replacement.ForEach(s => LibraryStatisticsService?.RegisterInstalledLibrary(s));
        Task.Run(() => LibraryStatisticsService?.Persist<Sleeve>());
    }

    // Rebuilds the entries of the library files below path that changed since they were loaded; the result waits for
    // ApplyPendingLibraryUpdate.
    public void CheckCachesAndReloadIfNecesarry(string path, bool startNewThread)
    {
        lock (_sleeves)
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
            var current = Entries.ToList();
            var changed = SurgicalGuideLibraryFiles.ChangedFiles(path, ImplantLibraryType.Sleeve, current.Select(s => s.LoadedFromFileInfo));
            if (changed.Count == 0)
                return;
            var refreshed = current.Where(s => !changed.Contains(s.LoadedFromFileInfo?.Filename)).ToList();
            var keys = (new HashSet<string>(refreshed.Select(s => s.CAMDescriptorForSelected)), new HashSet<string>(refreshed.Select(s => s.Keywords.FirstOrDefault()).Where(k => k != null)));
            foreach (var file in changed.Where(File.Exists))
            {
                var loaded = BuildFromFile(file, keys);
                if (loaded != null)
                    refreshed.AddRange(loaded);
            }
            lock (_sleeves)
                _pendingEntries = refreshed;
            var handler = SleeveLibraryCanBeUpdated;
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
            lock (_sleeves)
                _updateThread = null;
        }
    }

    public void ApplyPendingLibraryUpdate()
    {
        List<Sleeve> pending;
        lock (_sleeves)
        {
            pending = _pendingEntries;
            if (pending == null || pending.Count == 0)
                return;
            _pendingEntries = null;
            _sleeves.Clear();
            _sleeves.AddRange(pending);
            var last = pending.Last();
            LastLoaded = new KeywordAndDisplayInformation(last.Keywords.FirstOrDefault(), last.LibraryDisplayInformation);
        }
        pending.ForEach(s => LibraryStatisticsService?.RegisterInstalledLibrary(s));
        Task.Run(() => LibraryStatisticsService?.Persist<Sleeve>());
        RaisePropertyChanged(nameof(Entries));
    }

    public void ResetLibrary() => Entries.ToList().ForEach(s => s.ResetWarnings());

    public object GetLibraryItemFromIdentifier(string identifier) => Entries.FirstOrDefault(e => e.CAMDescriptorForSelected == identifier);

    public event PropertyChangedEventHandler PropertyChanged;

    private void RaisePropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

// Finding and checking the config.xml files of the surgical guide library folder.
internal static class SurgicalGuideLibraryFiles
{
    public static bool IsConfigOfType(string configPath, ImplantLibraryType libraryType)
    {
        var type = LibraryTesterTools.DetermineLibraryTypeOfXmlFile(configPath, out var subType, new LibraryTesterTools.Settings());
        return type == typeof(ImplantLibraryEntry) && subType is ImplantLibraryType t && t == libraryType;
    }

    // config.xml of the given type in path itself and in its direct subfolders.
    public static List<string> ConfigFilesOfType(string path, ImplantLibraryType libraryType)
    {
        var result = new List<string>();
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            throw new DirectoryNotFoundException(path);
        var own = Path.Combine(path, "config.xml");
        if (File.Exists(own) && IsConfigOfType(own, libraryType))
            result.Add(own);
        foreach (var dir in Directory.GetDirectories(path).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
        {
            var config = Path.Combine(dir, "config.xml");
            if (File.Exists(config) && IsConfigOfType(config, libraryType))
                result.Add(config);
        }
        return result;
    }

    // Library files below path that are new, gone or differ from what was loaded.
    public static HashSet<string> ChangedFiles(string path, ImplantLibraryType libraryType, IEnumerable<LibraryFileLoadedFromDisk> loaded)
    {
        var changed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            return changed;
        var root = Path.GetFullPath(path);
        var loadedByFile = loaded.Where(l => l?.Filename != null)
            .GroupBy(l => Path.GetFullPath(l.Filename), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        var onDisk = ConfigFilesOfType(path, libraryType).Select(Path.GetFullPath).ToList();
        foreach (var file in onDisk)
        {
            if (!loadedByFile.TryGetValue(file, out var info) || !info.Matches(file))
                changed.Add(file);
        }
        foreach (var file in loadedByFile.Keys.Where(f => f.StartsWith(root, StringComparison.OrdinalIgnoreCase) && !onDisk.Contains(f, StringComparer.OrdinalIgnoreCase)))
            changed.Add(file);
        return changed;
    }

    // The same library folder and file name inside the current surgical guide library folder.
    public static string FileInCurrentLibraryFolder(string loadedFrom)
    {
        if (string.IsNullOrEmpty(loadedFrom))
            return null;
        var libDir = Config.ApplicationSettings.SurgicalGuideLibDir;
        if (string.IsNullOrEmpty(libDir))
            return loadedFrom;
        return Path.Combine(libDir, Path.GetFileName(Path.GetDirectoryName(loadedFrom)), Path.GetFileName(loadedFrom));
    }

    public static void ShowDuplicateError(string path)
    {
        if (Config.ApplicationSettings.LibraryTesterMode)
            return;
        SolverenMessageBox.Show(ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Description1"] + " \n" + path + " \n\n" + ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Description2"],
            ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
    }
}
