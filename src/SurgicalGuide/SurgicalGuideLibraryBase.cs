using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.Ioc;
using EvreNor.LibraryServices;

namespace EvreNor.SurgicalGuide;

/// <summary>
/// What the kit and sleeve libraries share: the loaded entries, loading a folder, and rebuilding the entries of changed library
/// files on a background thread, applied later by ApplyPendingLibraryUpdate.
/// </summary>
public abstract class SurgicalGuideLibraryBase<TEntry> : INotifyPropertyChanged where TEntry : class, ILibraryFileLoadedFromDisk
{
    protected readonly List<TEntry> Loaded = new List<TEntry>();
    private List<TEntry> _pendingEntries;
    private Thread _updateThread;

    public KeywordAndDisplayInformation LastLoaded { get; protected set; }

    internal IImplantLibraryStatisticsService LibraryStatisticsService { get; set; } = DependencyLocator.GetDependency<IImplantLibraryStatisticsService>();

    private readonly string _name;

    protected SurgicalGuideLibraryBase(ImplantLibraryType libraryType, string name)
    {
        LibraryType = libraryType;
        _name = name;
    }

    protected ImplantLibraryType LibraryType { get; }

    /// <summary>
    /// The library's static event telling that ApplyPendingLibraryUpdate has entries to apply.
    /// </summary>
    protected abstract EventHandler CanBeUpdated { get; }

    protected abstract KeywordAndDisplayInformation KeyOf(TEntry entry);

    public abstract bool LoadFromFile(string path);

    /// <summary>
    /// Builds the entries of the given (changed) library files and adds them to entries, checking duplicates against what is there.
    /// </summary>
    protected abstract void AddEntriesOfFiles(List<TEntry> entries, IEnumerable<string> files);

    protected abstract void RegisterStatistics(TEntry entry);

    protected abstract void PersistStatistics();

    /// <summary>
    /// The folder scanned for changed library files when a check is asked for path.
    /// </summary>
    protected virtual string FolderToScan(string path) => path;

    protected void RegisterStatistics(IEnumerable<TEntry> entries)
    {
        foreach (var entry in entries)
            RegisterStatistics(entry);
        PersistStatistics();
    }

    public void LoadFolder(string path)
    {
        try
        {
            foreach (var configPath in SurgicalGuideLibraryFiles.ConfigFilesOfType(path, LibraryType))
                LoadFromFile(configPath);
        }
        catch (DirectoryNotFoundException e)
        {
            Trace.WriteLine("Error: " + _name + " library directory missing. " + e.Message);
        }
        catch (Exception e)
        {
            if (Config.ApplicationSettings.UnitTestMode)
                Trace.WriteLine(e.ToString());
            ErrorReporting.HandleException(e);
        }
        PersistStatistics();
        RaisePropertyChanged(nameof(IGenericLibrary<TEntry>.Entries));
    }

    public Task LoadFolderAsync(string path) => Task.Run(() => LoadFolder(path));

    /// <summary>
    /// Puts the entries of one library file in place of those loaded from it before.
    /// </summary>
    protected void ReplaceEntriesOfFile(string file, List<TEntry> replacement)
    {
        lock (Loaded)
        {
            Loaded.RemoveAll(e => string.Equals(e.LoadedFromFileInfo?.Filename, file, StringComparison.OrdinalIgnoreCase));
            Loaded.AddRange(replacement);
        }
        RegisterStatistics(replacement);
    }

    /// <summary>
    /// Rebuilds the entries of the library files below path that changed since they were loaded; the result waits for
    /// ApplyPendingLibraryUpdate.
    /// </summary>
    public void CheckCachesAndReloadIfNecesarry(string path, bool startNewThread)
    {
        lock (Loaded)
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
            List<TEntry> current;
            lock (Loaded)
                current = Loaded.ToList();
            var changed = SurgicalGuideLibraryFiles.ChangedFiles(FolderToScan(path), LibraryType, current.Select(e => e.LoadedFromFileInfo));
            if (changed.Count == 0)
                return;
            var refreshed = current.Where(e => !changed.Contains(e.LoadedFromFileInfo?.Filename ?? "")).ToList();
            AddEntriesOfFiles(refreshed, changed.Where(File.Exists));
            lock (Loaded)
                _pendingEntries = refreshed;
            var handler = CanBeUpdated;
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
            lock (Loaded)
                _updateThread = null;
        }
    }

    public void ApplyPendingLibraryUpdate()
    {
        List<TEntry> pending;
        lock (Loaded)
        {
            pending = _pendingEntries;
            if (pending == null || pending.Count == 0)
                return;
            _pendingEntries = null;
            Loaded.Clear();
            Loaded.AddRange(pending);
            LastLoaded = KeyOf(pending.Last());
        }
        RegisterStatistics(pending);
        RaisePropertyChanged(nameof(IGenericLibrary<TEntry>.Entries));
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
