/*
 * Loads the sleeve config.xml files of the library folder into the shared list of the base class
 * and rejects every file whose sleeves collide with the keywords or CAM descriptors of sleeves
 * already loaded. LoadFromFile checks a file against all loaded sleeves, adds its sleeves under
 * the lock on Loaded, records the first as LastLoaded and raises Entries. ReLoadFromFile rebuilds
 * one file, leaving that file's own sleeves out of the duplicate check, puts the result in their
 * place and hands back a deep copy of the matching sleeve. SurgicalGuideLibraryFiles finds config
 * files of one library type, spots changed ones, maps paths into the current library folder and
 * shows the duplicate error.
 */
using System.Diagnostics;
using System.Windows;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;

namespace EvreNor.SurgicalGuide;

/// <summary>
/// The catalogue of sleeves: every config.xml of library type Sleeve in the library folder's subfolders.
/// </summary>
public partial class SleeveLibrary : SurgicalGuideLibraryBase<Sleeve>, IGenericLibrary<Sleeve>
{
    /// <summary>
    /// The base class uses the type to pick config files, and the name only in trace messages.
    /// </summary>
    public SleeveLibrary() : base(ImplantLibraryType.Sleeve, "sleeve") { }

    /// <summary>
    /// The live list of loaded sleeves.
    /// </summary>
    public IEnumerable<Sleeve> Entries
    {
        get
        {
            // The copy is taken under the same lock that the background update and
            // ApplyPendingLibraryUpdate use, so callers can enumerate it while Loaded is being
            // replaced.
            lock (Loaded)
                return Loaded.ToList();
        }
    }

    /// <summary>
    /// Static, so every SleeveLibrary instance shares one handler list; the base class raises it
    /// through CanBeUpdated once a background rebuild has pending entries.
    /// </summary>
    public static event EventHandler SleeveLibraryCanBeUpdated;

    protected override EventHandler CanBeUpdated => SleeveLibraryCanBeUpdated;

    /// <summary>
    /// A sleeve without keywords gets a null keyword here.
    /// </summary>
    protected override KeywordAndDisplayInformation KeyOf(Sleeve sleeve) => new KeywordAndDisplayInformation(sleeve.Keywords.FirstOrDefault(), sleeve.LibraryDisplayInformation);

    public override bool LoadFromFile(string path)
    {
        // Passing null makes every loaded sleeve count in the duplicate check.
        var loaded = BuildFromFile(path, ExistingKeys(null));
        if (loaded == null || loaded.Count == 0)
            return false;
        lock (Loaded)
        {
            Loaded.AddRange(loaded);
            LastLoaded = KeyOf(loaded[0]);
        }
        // This resolves to the single-sleeve overload, which does not persist; LoadFolder persists
        // once after all files are read.
        loaded.ForEach(RegisterStatistics);
        RaisePropertyChanged(nameof(Entries));
        return true;
    }

    /// <summary>
    /// Sleeves loaded from exceptFile (compared without case) are left out, so reloading a file
    /// does not flag its own sleeves as duplicates.
    /// </summary>
    private (HashSet<string> CamDescriptors, HashSet<string> Keywords) ExistingKeys(string exceptFile)
    {
        lock (Loaded)
            return KeysOf(Loaded.Where(s => exceptFile == null || !string.Equals(s.LoadedFromFileInfo?.Filename, exceptFile, StringComparison.OrdinalIgnoreCase)).ToList());
    }

    /// <summary>
    /// Null keywords are dropped, while CAM descriptors are all kept.
    /// </summary>
    private static (HashSet<string> CamDescriptors, HashSet<string> Keywords) KeysOf(List<Sleeve> sleeves)
        => (new HashSet<string>(sleeves.Select(s => s.CAMDescriptorForSelected)), new HashSet<string>(sleeves.Select(s => s.Keywords.FirstOrDefault()).Where(k => k != null)));

    /// <summary>
    /// Null when the file cannot be read or holds duplicates of libraries already loaded.
    /// </summary>
    private static List<Sleeve> BuildFromFile(string path, (HashSet<string> CamDescriptors, HashSet<string> Keywords) existing)
    {
        var entry = new GenericLibraryEntry<Sleeve>(Enum.GetName(typeof(ImplantLibraryType), ImplantLibraryType.Sleeve));
        if (!entry.LoadFromFile(path))
        {
            Trace.WriteLine("Error: sleeve library " + path + " could not be loaded. " + entry.LoadError);
            return null;
        }
        // Sleeves that collide with the existing keys come back in failed.
        var valid = entry.BuildLibrary(out var failed, existing.CamDescriptors, existing.Keywords, new ReflectionCache()).ToList();
        // One collision rejects the whole file, including its valid sleeves.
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
        // A null sleeve or a sleeve without file info gives a null path and so a null result.
        var file = SurgicalGuideLibraryFiles.FileInCurrentLibraryFolder(sleeve?.LoadedFromFileInfo?.Filename);
        if (file == null || !File.Exists(file))
            return null;
        var reloaded = BuildFromFile(file, ExistingKeys(sleeve.LoadedFromFileInfo.Filename));
        // When no rebuilt sleeve matches, Loaded is left as it was.
        var match = reloaded?.FirstOrDefault(s => s.ConfigurationEquals(sleeve, false));
        if (match == null)
        {
            Trace.WriteLine("Error: Could not find any sleeve library with this CAM descriptor");
            return null;
        }
        ReplaceEntriesOfFile(sleeve.LoadedFromFileInfo.Filename, reloaded);
        match.WasReloadedFromFile = true;
        RaisePropertyChanged(nameof(Entries));
        // The caller gets a deep copy, not the instance now held in Loaded.
        return match.CloneDeep() as Sleeve;
    }

    protected override void AddEntriesOfFiles(List<Sleeve> entries, IEnumerable<string> files)
    {
        // The keys are taken once from the entries passed in, before any file in the loop is
        // added.
        var keys = KeysOf(entries);
        foreach (var file in files)
        {
            var loaded = BuildFromFile(file, keys);
            // A rejected file adds nothing, and the loop goes on with the next file.
            if (loaded != null)
                entries.AddRange(loaded);
        }
    }

    protected override void RegisterStatistics(Sleeve sleeve) => LibraryStatisticsService?.RegisterInstalledLibrary(sleeve);

    /// <summary>
    /// Persists on the thread pool; the task is not awaited.
    /// </summary>
    protected override void PersistStatistics() => Task.Run(() => LibraryStatisticsService?.Persist<Sleeve>());

    /// <summary>
    /// Runs on a snapshot, so ResetWarnings does not enumerate the locked list.
    /// </summary>
    public void ResetLibrary() => Entries.ToList().ForEach(s => s.ResetWarnings());

    /// <summary>
    /// Exact ordinal match on the CAM descriptor; null when no sleeve matches.
    /// </summary>
    public object GetLibraryItemFromIdentifier(string identifier) => Entries.FirstOrDefault(e => e.CAMDescriptorForSelected == identifier);
}

/// <summary>
/// Finding and checking the config.xml files of the surgical guide library folder.
/// </summary>
internal static class SurgicalGuideLibraryFiles
{
    private static bool IsConfigOfType(string configPath, ImplantLibraryType libraryType)
    {
        var type = LibraryTesterTools.DetermineLibraryTypeOfXmlFile(configPath, out var subType, new LibraryTesterTools.Settings());
        // Only implant library entries whose subtype is the asked library type pass.
        return type == typeof(ImplantLibraryEntry) && subType is ImplantLibraryType t && t == libraryType;
    }

    /// <summary>
    /// config.xml of the given type in path itself and in its direct subfolders.
    /// </summary>
    public static List<string> ConfigFilesOfType(string path, ImplantLibraryType libraryType)
    {
        var result = new List<string>();
        // LoadFolder catches this exception and writes it to the trace.
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            throw new DirectoryNotFoundException(path);
        var own = Path.Combine(path, "config.xml");
        if (File.Exists(own) && IsConfigOfType(own, libraryType))
            result.Add(own);
        // Only one level of subfolders is searched, sorted without case so the load order stays
        // the same between runs.
        foreach (var dir in Directory.GetDirectories(path).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
        {
            var config = Path.Combine(dir, "config.xml");
            if (File.Exists(config) && IsConfigOfType(config, libraryType))
                result.Add(config);
        }
        return result;
    }

    /// <summary>
    /// Library files below path that are new, gone or differ from what was loaded.
    /// </summary>
    public static HashSet<string> ChangedFiles(string path, ImplantLibraryType libraryType, IEnumerable<LibraryFileLoadedFromDisk> loaded)
    {
        var changed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            return changed;
        var root = Path.GetFullPath(path);
        // Entries are keyed by full path without case; several entries from one file collapse to
        // the first one, and entries with no file name are skipped.
        var loadedByFile = loaded.Where(l => l?.Filename != null)
            .GroupBy(l => Path.GetFullPath(l.Filename), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        var onDisk = ConfigFilesOfType(path, libraryType).Select(Path.GetFullPath).ToList();
        foreach (var file in onDisk)
        {
            // A file counts as changed when nothing was loaded from it or its recorded info no
            // longer matches it.
            if (!loadedByFile.TryGetValue(file, out var info) || !info.Matches(file))
                changed.Add(file);
        }
        // Files loaded from under the scanned folder but no longer found count as changed too, so
        // UpdateCache drops their entries and finds no file to rebuild.
        foreach (var file in loadedByFile.Keys.Where(f => f.StartsWith(root, StringComparison.OrdinalIgnoreCase) && !onDisk.Contains(f, StringComparer.OrdinalIgnoreCase)))
            changed.Add(file);
        return changed;
    }

    /// <summary>
    /// The same library folder and file name inside the current surgical guide library folder.
    /// </summary>
    public static string FileInCurrentLibraryFolder(string loadedFrom)
    {
        if (string.IsNullOrEmpty(loadedFrom))
            return null;
        var libDir = Config.ApplicationSettings.SurgicalGuideLibDir;
        // With no library folder set, the original path is used unchanged.
        if (string.IsNullOrEmpty(libDir))
            return loadedFrom;
        // For example "C:\Old\SleeveA\config.xml" with library folder "C:\Guides" becomes
        // "C:\Guides\SleeveA\config.xml".
        return Path.Combine(libDir, Path.GetFileName(Path.GetDirectoryName(loadedFrom)), Path.GetFileName(loadedFrom));
    }

    public static void ShowDuplicateError(string path)
    {
        // In tester mode no dialog is shown; the caller has already traced the error.
        if (Config.ApplicationSettings.LibraryTesterMode)
            return;
        SolverenMessageBox.Show(ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Description1"] + " \n" + path + " \n\n" + ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Description2"],
            ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
    }
}
