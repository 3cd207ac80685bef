/*
 * Keeps the in-memory list of drill protocols for the surgical guide, loaded from one config.xml
 * per subdirectory of a library folder. Files are read either directly from disk or from a
 * file-content cache built by FileContentInSubdirectoriesCache. Every load path checks a file's
 * library type and builds its protocols through LoadFromFile, using sets of CAM descriptors and
 * keywords for duplicate detection. The result is appended to _drillProtocols under a lock on that
 * list, each protocol is registered with the statistics service, and PropertyChanged is raised for
 * Entries. A background refresh (CheckCachesAndReloadIfNecesarry, then UpdateCache) rebuilds the
 * whole list from a refreshed cache into a static pending list and raises a static event on the UI
 * dispatcher; ApplyPendingLibraryUpdate must then be called to swap that list in.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.Ioc;
using DentalConfig.TypeExtensions;
using DentalConfig.Utils;
using static DentalConfig.Utils.FileUtils;
using EvreNor.LibraryPartInfoNS;
using EvreNor.LibraryServices;
using EnumerableExtensions;
using System.Threading.Tasks;

namespace EvreNor.SurgicalGuide
{
  /// <summary>
  /// Implements IGenericLibrary over DrillProtocol and notifies bound clients under the property
  /// name Entries. The instance list is the lock object for its own contents and also for the
  /// static update-thread and pending-entries fields.
  /// </summary>
  public class DrillProtocolLibrary : IGenericLibrary<DrillProtocol>, INotifyPropertyChanged
  {
    /// <summary>
    /// Keyword and display name of the first protocol of the most recently loaded config; after
    /// ApplyPendingLibraryUpdate it holds the last protocol of the swapped-in list instead.
    /// </summary>
    public KeywordAndDisplayInformation LastLoaded { get; private set; }

    /// <summary>
    /// CAM descriptors collected from libraries loaded so far. LoadFromFile unions the working copy
    /// it passed to BuildLibrary back into this set only when the file yields at least one valid
    /// protocol; ReLoadFromFile reads it but leaves it unchanged.
    /// </summary>
    private HashSet<string> _camdescriptorsOfLoadedLibraries = new HashSet<string>();
    /// <summary>
    /// Top-level keywords, handled the same way as the CAM descriptor set above.
    /// </summary>
    private HashSet<string> _topLevelkeywordsOfLoadedLibraries = new HashSet<string>();
    /// <summary>
    /// Backing list for Entries and the object every lock in this class takes.
    /// </summary>
    private List<DrillProtocol> _drillProtocols = new List<DrillProtocol>();

    /// <summary>
    /// Checks if the file found in filename is of type ImplantLibraryEntry and of the specialization DrillProtocol
    /// </summary>
    /// <param name="filename">filename of the config.xml</param>
    /// <returns>true if the file found in filename is of type ImplantLibraryEntry and of the specialization DrillProtocol</returns>
    private bool CheckLibraryType(string filename, byte[] content = null)
    {
      object libSpType = null;
      Type type = null;

      // With content given, the XML is read from the cached bytes instead of the file system, and
      // filename is still passed along with it.
      if(content != null)
      {
        type = LibraryTesterTools.DetermineLibraryTypeOfXmlStream(new MemoryStream(content), filename, out libSpType, new LibraryTesterTools.Settings());
      }
      else
      {
        type = LibraryTesterTools.DetermineLibraryTypeOfXmlFile(filename, out libSpType, new LibraryTesterTools.Settings());
      }

      // The && short-circuits, so libSpType is unboxed to ImplantLibraryType only once the type
      // has matched; unboxing a null libSpType would throw.
      return type == typeof(ImplantLibraryEntry) && (ImplantLibraryType)libSpType == ImplantLibraryType.DrillProtocol;
    }

    /// <summary>
    /// Parses one config.xml, from disk or from content when given, and returns its valid
    /// protocols. It returns null when parsing fails, when any protocol is rejected as a duplicate,
    /// or when the directory is missing. It adds nothing to _drillProtocols; callers do that.
    /// </summary>
    private List<DrillProtocol> LoadFromFile(string filename, ReflectionCache rcache, byte[] content = null, HashSet<string> camDescriptorsForDuplicateCheck = null, HashSet<string> keywordsForDuplicateCheck = null)
    {
      try
      {
        // A null cache gets a fresh ReflectionCache; the folder loaders share one cache across all
        // files of a run.
        if (rcache == null)
        {
          rcache = new ReflectionCache();
        }

        // The entry is keyed by the name of the DrillProtocol member of ImplantLibraryType.
        GenericLibraryEntry<DrillProtocol> entry = new GenericLibraryEntry<DrillProtocol>(Enum.GetName(typeof(ImplantLibraryType), ImplantLibraryType.DrillProtocol));
        bool success = false;

        if (content != null)
        {
          success = entry.LoadFromCachedMemory(filename, content: content);
        }
        else
        {
          success = entry.LoadFromFile(filename);
        }        

        if (!success)
        {
          return null;
        }

        List<DrillProtocol> failed;
        // When the caller supplies no sets, BuildLibrary works on copies of the instance sets, so
        // a file rejected for duplicates leaves the instance sets as they were. When the caller
        // supplies sets, the same instances are used on both sides, and the union below merges
        // each set with itself.
        var catalogCamDescriptorsForDuplicateCheck = camDescriptorsForDuplicateCheck != null ? camDescriptorsForDuplicateCheck : new HashSet<string>(_camdescriptorsOfLoadedLibraries);
        var catalogKeywordsForDuplicateCheck = keywordsForDuplicateCheck != null ? keywordsForDuplicateCheck : new HashSet<string>(_topLevelkeywordsOfLoadedLibraries);
        // These two lines retarget the parameters at the instance sets, so the later UnionWith
        // writes the working copies back into this library's own state.
        if (camDescriptorsForDuplicateCheck == null) camDescriptorsForDuplicateCheck = _camdescriptorsOfLoadedLibraries;
        if (keywordsForDuplicateCheck == null) keywordsForDuplicateCheck = _topLevelkeywordsOfLoadedLibraries;

        var valid = entry.BuildLibrary(failed: out failed, camDescriptorsForDuplicateCheck: catalogCamDescriptorsForDuplicateCheck, keywordsForDuplicateCheck: catalogKeywordsForDuplicateCheck, rcache: rcache);

        // Any duplicate rejects the whole file: nothing from it is returned, not even the
        // protocols that were valid.
        if (failed.Count > 0)
        {
          Trace.WriteLine("Error: drill protocol config.xml (" + filename + ") contains duplicate keywords: " + string.Join("\n", failed.Select(dp => dp.CAMDescriptorForSelected)));
          // In library tester mode only the trace line above is written and no dialog is shown.
          if (!Config.ApplicationSettings.LibraryTesterMode)
          {
            SolverenMessageBox.Show(ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Description1"] +
              " \n" + filename +
              " \n\n" + ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Description2"],
              ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
          }
          return null;
        }

        // The merge happens only when at least one valid protocol came out; an empty result leaves
        // the sets untouched and returns an empty list, which every caller treats as a failure.
        if (valid.Count() > 0)
        {
          camDescriptorsForDuplicateCheck.UnionWith(catalogCamDescriptorsForDuplicateCheck);
          keywordsForDuplicateCheck.UnionWith(catalogKeywordsForDuplicateCheck);
        }

        return valid.ToList();
      }
      catch (DirectoryNotFoundException e)
      {
        // Only a missing directory is swallowed here, returning null; other exceptions propagate
        // to the caller.
        Trace.WriteLine("Error: drill protocol directory missing. " + e);
      }
      return null;
    }

    /// <summary>
    /// Public entry for cache-driven loads; it is LoadFromFile fed with the bytes of a cached
    /// config.xml.
    /// </summary>
    public List<DrillProtocol> LoadFromCachedMemory(string path, ReflectionCache rcache, byte[] content, HashSet<string> camDescriptorsForDuplicateCheck = null, HashSet<string> keywordsForDuplicateCheck = null)
    {
      return LoadFromFile(path, rcache, content, camDescriptorsForDuplicateCheck, keywordsForDuplicateCheck);
    }
    /// <summary>
    /// Protocol list built by the last background refresh and waiting for
    /// ApplyPendingLibraryUpdate; static, so it is shared by every instance.
    /// </summary>
    static List<DrillProtocol> _entriesReadyToBeUpdated = null;
    /// <summary>
    /// Raised on the WPF dispatcher after a background refresh has stored new entries in
    /// _entriesReadyToBeUpdated.
    /// </summary>
    public static event EventHandler DrillProtocolLibraryCanBeUpdated;
    /// <summary>
    /// Thread currently running UpdateCache, or null. CheckCachesAndReloadIfNecesarry refuses to
    /// start another refresh while it is set, and UpdateCache clears it in its finally block.
    /// </summary>
    static Thread _UpdateCacheThread = null;
    /// <summary>
    /// Rebuilds the complete protocol list from the cache without touching _drillProtocols, and
    /// publishes it only if the cache was refreshed and every config loaded.
    /// </summary>
    private void UpdateCache(string path)
    {
      try
      {
        string cacheFileDir = FileContentInSubdirectoriesCache.GenerateStandardCacheFullFileName(new DrillProtocol().CacheFilePrefix); 
        var extensions = new List<string>() { "\\config.xml" };
        if(Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartAlsoLoadPartInfo)
        {
          extensions.Add(LibraryPartInfo.FileExtension.ToLowerInvariant());
        }
        // Passes false in the two positions where LoadFolder passes the DontLookForChanged
        // settings, with the same extension list, cache prefix and icon width as LoadFolder.
        var cacheFile = FileContentInSubdirectoriesCache.OpenOrCreate(path, cacheFileDir, extensions.ToArray(), 1, null,
          false,
          false,
          Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);
        // A cache that cannot be opened only records a session event; no pending list is produced.
        if (cacheFile == null)
        {
          ErrorReporting.AddSessionEvent("DrillProtocolLibrary.UpdateCacheFailed(LibDir=" + path + ", CacheFileDir=" + cacheFileDir + ")");
          return;
        }
        else
        {
          // If the cache was not refreshed, nothing is published and the currently loaded list
          // stays.
          if (cacheFile.JustRefreshed)
          {
            ReflectionCache rcache = new ReflectionCache();
            // Fresh local duplicate sets mean the rebuilt list is checked only against itself, not
            // against the protocols already loaded in this instance.
            HashSet<string> camDescriptorsForDuplicateCheck = new HashSet<string>();
            HashSet<string> keywordsForDuplicateCheck = new HashSet<string>();
            List<DrillProtocol> refreshedEntries = new List<DrillProtocol>();
            // The part info cache is cleared before the part info files of every directory below
            // are reloaded into it.
            LibraryDataForDentalScene<DrillProtocol>.ClearPartInfoCache();
            foreach (var dir in cacheFile.Directories)
            {
              var configFile = dir.Files.FirstOrDefault(f => f.Name.ToLowerInvariant() == "config.xml");
              if (configFile != null)
              {
                var fullName = configFile.FullName;
                if (CheckLibraryType(fullName, configFile.FileContent))
                {
                  var loaded = LoadFromCachedMemory(fullName, rcache: rcache, content: configFile.FileContent, camDescriptorsForDuplicateCheck: camDescriptorsForDuplicateCheck, keywordsForDuplicateCheck: keywordsForDuplicateCheck);
                  // One failing config aborts the whole refresh through the general catch, so a
                  // partial list is never published.
                  if (loaded == null || loaded.Count <= 0)
                  {
                    throw new Exception("Failed to load " + fullName);
                  }
                  refreshedEntries.AddRange(loaded);
                  foreach (var partInfoFile in dir.Files.Where(f => f.Name.ToLowerInvariant().EndsWith(LibraryPartInfo.FileExtension)))
                  {
                    // Strips the part info extension from the full name to get the name
                    // LoadPartInfoFromFilename takes; a full name 30 characters long with a
                    // 4-character extension keeps its first 26 characters.
                    var pvrName = partInfoFile.FullName.Substring(0, partInfoFile.FullName.Length - LibraryPartInfo.FileExtension.Length);
                    LibraryDataForDentalScene<DrillProtocol>.LoadPartInfoFromFilename(pvrName, forContentCache: false, content: partInfoFile.FileContent);
                  }
                  foreach (var preview in dir.Files)
                  {
                    if(Path.GetExtension(preview.Name).ToLowerInvariant() == LibraryPartInfo.FileExtension.ToLowerInvariant())
                    {
                      var pvrName = preview.FullName.Substring(0, preview.FullName.Length - LibraryPartInfo.FileExtension.Length);
                      LibraryDataForDentalScene<DrillProtocol>.LoadPartInfoFromFilename(pvrName, forContentCache: false, content: preview.FileContent);
                    }
                  }
                }
              }
            }
            // The pending list is stored under the same lock that CheckCachesAndReloadIfNecesarry
            // and ApplyPendingLibraryUpdate take.
            lock (_drillProtocols)
            {
              _entriesReadyToBeUpdated = refreshedEntries;
            }
            // Copying the event into a local keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            var lcbu = DrillProtocolLibraryCanBeUpdated;
            if(lcbu != null)
            {
              // BeginInvoke queues the handlers on the UI thread and returns at once, so this
              // background thread does not wait for subscribers.
              Application.Current.Dispatcher.BeginInvoke(lcbu, null, new EventArgs());
            }
          }
        }
      }
      catch (DirectoryNotFoundException e)
      {
        Trace.WriteLine("Error: protocol directory missing. " + e);
      }
      catch (Exception e)
      {
        // Every failure other than a missing directory shows a dialog and goes to error reporting;
        // nothing is rethrown.
        if (Config.ApplicationSettings.UnitTestMode) Trace.WriteLine(e.GetExceptionMessageIncludingInnerExceptions());
        SolverenMessageBox.Show("Error Initializing Protocol Library!");
        ErrorReporting.HandleException(e);
      }
      finally
      {
        // Clearing the thread field in finally lets a later check start a new refresh, however
        // UpdateCache ended.
        lock (_drillProtocols)
        {
          _UpdateCacheThread = null;
        }
      }
    }
    /// <summary>
    /// Starts a cache refresh unless one is already running, a previous refresh's entries are still
    /// waiting to be applied, or startup did not skip change detection. For example, with
    /// ImplantLibraryUseCacheForFastStart on and both DontLookForChanged settings off, the method
    /// returns without refreshing.
    /// </summary>
    public void CheckCachesAndReloadIfNecesarry(string path, bool startNewThread)
    {
      lock(_drillProtocols)
      {
        if (_UpdateCacheThread != null)
          return;
        if (_entriesReadyToBeUpdated != null)
          if(_entriesReadyToBeUpdated.Count > 0)
            return;
        if (!(Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart && (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles || Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders)))
          return;
        // A lowest-priority background thread is recorded as the updater before it starts, all
        // inside the lock, so two callers cannot both pass the null check.
        if (startNewThread)
        {
          _UpdateCacheThread = new Thread((o) => { UpdateCache(path); }) { IsBackground = true };
          _UpdateCacheThread.Priority = ThreadPriority.Lowest;
          _UpdateCacheThread.Start();
        }
        else
        {
          // For a synchronous refresh the caller's own thread is recorded as the updater, so a
          // concurrent call returns early while UpdateCache runs below, outside the lock.
          _UpdateCacheThread = Thread.CurrentThread;
        }
      }
      if (!startNewThread) UpdateCache(path);


    }
    /// <summary>
    /// Loads every drill protocol config under path into this library. It reads from the
    /// file-content cache when ImplantLibraryUseCacheForFastStart is set, and reads each
    /// subdirectory's config.xml from disk when that setting is off or the cache cannot be opened.
    /// </summary>
    public void LoadFolder(string path)
    {
      try
      {
        bool loadUncached = false;
        if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart)
        {
          string cacheFileDir = FileContentInSubdirectoriesCache.GenerateStandardCacheFullFileName(new DrillProtocol().CacheFilePrefix);
          var extensions = new List<string>() { "\\config.xml" };
          if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartAlsoLoadPartInfo)
          {
            extensions.Add(LibraryPartInfo.FileExtension.ToLowerInvariant());
          }
          var cacheFile = FileContentInSubdirectoriesCache.OpenOrCreate(path, cacheFileDir, extensions.ToArray(), 1, null,
            Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles,
            Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders,
            Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);
          // A null cache is not an error here: loadUncached makes the disk pass below run instead.
          if (cacheFile == null)
          {
            ErrorReporting.AddSessionEvent("DrillProtocolLibrary.LoadFolderFromCacheFailed(LibDir=" + path + ", CacheFileDir=" + cacheFileDir + ")");
            loadUncached = true;
          }
          else
          {
            var rcache = new ReflectionCache();
            foreach (var dir in cacheFile.Directories)
            {
              var configFile = dir.Files.FirstOrDefault(f => f.Name.ToLowerInvariant() == "config.xml");
              if (configFile != null)
              {
                var fullName = configFile.FullName;
                if (CheckLibraryType(fullName, configFile.FileContent))
                {
                  // No duplicate sets are passed, so LoadFromFile checks against, and then
                  // updates, this instance's own sets.
                  var loaded = LoadFromCachedMemory(fullName, rcache: rcache, content: configFile.FileContent);
                  if (loaded == null || loaded.Count <= 0)
                  {

                    // The first config that fails aborts the rest of the folder; protocols already
                    // added for earlier directories stay in the list.
                    throw new Exception("Failed to load " + fullName);
                  }
                  lock (_drillProtocols)
                  {
                    _drillProtocols.AddRange(loaded);
                    loaded.ForEach(LibraryStatisticsService.RegisterInstalledLibrary);
                    LastLoaded = new KeywordAndDisplayInformation(loaded.First().DrillProtocolKeyword, loaded.First().DrillProtocolName);
                  }
                  // Raised per directory in the cached path, so bound views see entries arrive one
                  // config at a time.
                  RaisePropertyChanged("Entries");
                  foreach (var partInfoFile in dir.Files.Where(f => f.Name.ToLowerInvariant().EndsWith(LibraryPartInfo.FileExtension)))
                  {
                    var pvrName = partInfoFile.FullName.Substring(0, partInfoFile.FullName.Length - LibraryPartInfo.FileExtension.Length);
                    LibraryDataForDentalScene<DrillProtocol>.LoadPartInfoFromFilename(pvrName, forContentCache: false, content: partInfoFile.FileContent);
                  }
                  foreach (var preview in dir.Files)
                  {
                    if (Path.GetExtension(preview.Name).ToLowerInvariant() == LibraryPartInfo.FileExtension.ToLowerInvariant())
                    {
                      var pvrName = preview.FullName.Substring(0, preview.FullName.Length - LibraryPartInfo.FileExtension.Length);
                      LibraryDataForDentalScene<DrillProtocol>.LoadPartInfoFromFilename(pvrName, forContentCache: false, content: preview.FileContent);
                    }
                  }
                }
              }
            }
            // When startup trusted the cache without checking for changes, a background refresh is
            // started against the configured SurgicalGuideLibDir rather than path.
            if (Config.ApplicationSettings.SurgicalGuideLibraryPrefetchInBackground && Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartUpdateCacheInBackground)
              if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles || Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders)
              {
                CheckCachesAndReloadIfNecesarry(Config.ApplicationSettings.SurgicalGuideLibDir, true);
              }
          }
        }
        // The disk pass loads no part info files; only the cached path does.
        if (!Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart || loadUncached)
        {
          ReflectionCache rcache = new ReflectionCache();
          foreach (var di in Directory.GetDirectories(path))
          {
            var configPath = Path.Combine(di, "config.xml");
            if (File.Exists(configPath))
            {
              // Directories without a config.xml, or whose config is another library type, are
              // skipped silently.
              if (CheckLibraryType(configPath))
              {
                var loaded = LoadFromFile(configPath, rcache);
                if (loaded == null || loaded.Count <= 0)
                {

                  throw new Exception("Failed to load " + configPath);
                }
                lock (_drillProtocols)
                {
                  _drillProtocols.AddRange(loaded);
                  loaded.ForEach(LibraryStatisticsService.RegisterInstalledLibrary);
                  LastLoaded = new KeywordAndDisplayInformation(loaded.First().DrillProtocolKeyword, loaded.First().DrillProtocolName);
                }
              }
            }
          }
        }
        // Statistics are persisted once for the whole folder on a pool thread, without waiting for
        // it.
        Task.Run(() => LibraryStatisticsService.Persist<DrillProtocol>());
        RaisePropertyChanged("Entries");
      }
      catch (DirectoryNotFoundException e)
      {
        Trace.WriteLine("Error: drill protocol directory missing. " + e);
      }
      catch (Exception e)
      {
        // Failures other than a missing directory show a dialog with the message and go to error
        // reporting; nothing is rethrown.
        if (Config.ApplicationSettings.UnitTestMode) Trace.WriteLine(e.GetExceptionMessageIncludingInnerExceptions());
        SolverenMessageBox.Show("Error Initializing DrillProtocol Library! " + e.Message);
        ErrorReporting.HandleException(e);
      }
    }

    /// <summary>
    /// True from the start of LoadFolderAsync until it finishes, including when it fails.
    /// </summary>
    public bool IsLoading { get; private set; }

    /// <summary>
    /// Follows the same steps as LoadFolder, but opening the cache and loading each config run on
    /// the thread pool. Each Task.Run is awaited before the next directory, so configs still load
    /// one after another. It does not start the background refresh that LoadFolder may start.
    /// </summary>
    public async Task LoadFolderAsync(string path)
    {
      IsLoading = true;
      try
      {
        bool loadUncached = false;
        if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart)
        {
          var cacheFileDir = FileContentInSubdirectoriesCache.GenerateStandardCacheFullFileName(new DrillProtocol().CacheFilePrefix);
          var extensions = new List<string>() { "\\config.xml" };
          if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartAlsoLoadPartInfo)
          {
            extensions.Add(LibraryPartInfo.FileExtension.ToLowerInvariant());
          }
          var cacheFile = await Task.Run(() => FileContentInSubdirectoriesCache.OpenOrCreate(path, cacheFileDir, extensions.ToArray(), 1, null,
                        Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles,
                        Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders,
                        Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth));
          if (cacheFile == null)
          {
            ErrorReporting.AddSessionEvent("DrillProtocolLibrary.LoadFolderFromCacheFailed(LibDir=" + path + ", CacheFileDir=" + cacheFileDir + ")");
            loadUncached = true;
          }
          else
          {
            var rcache = new ReflectionCache();
            foreach (var dir in cacheFile.Directories)
            {
              var configFile = dir.Files.FirstOrDefault(f => f.Name.ToLowerInvariant() == "config.xml");
              if (configFile != null)
              {
                var fullName = configFile.FullName;
                if (CheckLibraryType(fullName, configFile.FileContent))
                {
                  // Exceptions thrown inside this task surface at the await and reach the catch
                  // blocks below.
                  await Task.Run(() =>
                  {
                    var loaded = LoadFromCachedMemory(fullName, rcache: rcache, content: configFile.FileContent);
                    if (loaded == null || loaded.Count <= 0)
                    {

                      throw new Exception("Failed to load " + fullName);
                    }

                    lock (_drillProtocols)
                    {
                      _drillProtocols.AddRange(loaded);
                      loaded.ForEach(LibraryStatisticsService.RegisterInstalledLibrary);
                      LastLoaded = new KeywordAndDisplayInformation(loaded.First().DrillProtocolKeyword, loaded.First().DrillProtocolName);
                    }
                    // Persist and PropertyChanged run here for each directory on a pool thread, so
                    // PropertyChanged handlers are called from that thread.
                    LibraryStatisticsService.Persist<DrillProtocol>();
                    RaisePropertyChanged("Entries");
                    foreach (var partInfoFile in dir.Files.Where(f => f.Name.ToLowerInvariant().EndsWith(LibraryPartInfo.FileExtension)))
                    {
                      var pvrName = partInfoFile.FullName.Substring(0, partInfoFile.FullName.Length - LibraryPartInfo.FileExtension.Length);
                      LibraryDataForDentalScene<DrillProtocol>.LoadPartInfoFromFilename(pvrName, forContentCache: false, content: partInfoFile.FileContent);
                    }
                    foreach (var preview in dir.Files)
                    {
                      if (Path.GetExtension(preview.Name).ToLowerInvariant() == LibraryPartInfo.FileExtension.ToLowerInvariant())
                      {
                        var pvrName = preview.FullName.Substring(0, preview.FullName.Length - LibraryPartInfo.FileExtension.Length);
                        LibraryDataForDentalScene<DrillProtocol>.LoadPartInfoFromFilename(pvrName, forContentCache: false, content: preview.FileContent);
                      }
                    }
                  });
                }
              }
            }
          }
        }
        if (!Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart || loadUncached)
        {
          ReflectionCache rcache = new ReflectionCache();
          foreach (var di in Directory.GetDirectories(path))
          {
            var configPath = Path.Combine(di, "config.xml");
            if (File.Exists(configPath))
            {
              if (CheckLibraryType(configPath))
              {
                await Task.Run(() =>
                {
                  var loaded = LoadFromFile(configPath, rcache);
                  if (loaded == null || loaded.Count <= 0)
                  {
                    throw new Exception("Failed to load " + configPath);
                  }
                  lock (_drillProtocols)
                  {
                    _drillProtocols.AddRange(loaded);
                    loaded.ForEach(LibraryStatisticsService.RegisterInstalledLibrary);
                    LastLoaded = new KeywordAndDisplayInformation(loaded.First().DrillProtocolKeyword, loaded.First().DrillProtocolName);
                  }
                  LibraryStatisticsService.Persist<DrillProtocol>();
                  RaisePropertyChanged("Entries");
                });
              }
            }
          }
        }
        // A final persist and notification run after all directories, on top of the per-directory
        // ones.
        await Task.Run(() => LibraryStatisticsService.Persist<DrillProtocol>());
        RaisePropertyChanged("Entries");
      }
      catch (DirectoryNotFoundException e)
      {
        Trace.WriteLine("Error: drill protocol directory missing. " + e);
      }
      catch (Exception e)
      {
        if (Config.ApplicationSettings.UnitTestMode) Trace.WriteLine(e.GetExceptionMessageIncludingInnerExceptions());
        SolverenMessageBox.Show("Error Initializing DrillProtocol Library! " + e.Message);
        ErrorReporting.HandleException(e);
      }
      finally
      {
        IsLoading = false;
      }
    }

    /// <summary>
    /// Loads a single config.xml from disk into the library and throws when it yields no protocols;
    /// unlike the folder loaders it raises no PropertyChanged. The return expression is true
    /// whenever it is reached, because the null and empty cases have already thrown.
    /// </summary>
    public bool LoadFromFile(string path)
    {
      List<DrillProtocol> loaded = LoadFromFile(path, null);
      if (loaded == null || loaded.Count <= 0)
      {
        throw new Exception("Failed to load " + path);
      }
      lock (_drillProtocols)
      {
        _drillProtocols.AddRange(loaded);
        loaded.ForEach(LibraryStatisticsService.RegisterInstalledLibrary);
        LastLoaded = new KeywordAndDisplayInformation(loaded.First().DrillProtocolKeyword, loaded.First().DrillProtocolName);
        // Persist runs on a pool thread, so the lock is released without waiting for it.
        Task.Run(() => LibraryStatisticsService.Persist<DrillProtocol>());
      }
      return loaded != null && loaded.Count > 0;
    }

    /// <summary>
    /// Re-reads the config.xml a protocol came from and replaces every loaded entry sharing its
    /// keyword with the freshly built protocols. It returns a clone of the rebuilt protocol whose
    /// configuration matches, or null.
    /// </summary>
    public DrillProtocol ReLoadFromFile(DrillProtocol protocol)
    {
      try
      {
        ReflectionCache rcache = new ReflectionCache();
        // Matched by keyword, so every protocol from the same config is replaced, not only the one
        // passed in.
        List<DrillProtocol> oldDPs = _drillProtocols.Where(p => p.DrillProtocolKeyword == protocol.DrillProtocolKeyword).ToList();
        var oldCamDescriptors = oldDPs.Select(p => p.CAMDescriptorForSelected);
        var oldKeywords = oldDPs.Select(p => p.DrillProtocolKeyword);

        // The file is looked up under the current SurgicalGuideLibDir, keeping only its folder and
        // file names. For example, a protocol loaded from D:\Old\ProtoA\config.xml is reread from
        // SurgicalGuideLibDir\ProtoA\config.xml.
        var originalPath = protocol.LoadedFromFileInfo.Filename;
        var fileNameWithoutPath = Path.GetFileName( protocol.LoadedFromFileInfo.Filename );
        var fileName = Path.GetFileName(Path.GetDirectoryName(protocol.LoadedFromFileInfo.Filename));
        originalPath = Path.Combine(Config.ApplicationSettings.SurgicalGuideLibDir, fileName, fileNameWithoutPath);

        GenericLibraryEntry<DrillProtocol> entry = new GenericLibraryEntry<DrillProtocol>(Enum.GetName(typeof(ImplantLibraryType), ImplantLibraryType.DrillProtocol));
        if (!entry.LoadFromFile(originalPath))
        {
          return null;
        }
        List<DrillProtocol> failed;
        // The duplicate sets leave out the old entries' descriptors and keywords, so the reloaded
        // file does not collide with its own previous version. These are new sets, so the instance
        // sets stay unchanged.
        HashSet<string> camDescriptorsForDuplicateCheck = new HashSet<string>(_camdescriptorsOfLoadedLibraries.Where(cd => !oldCamDescriptors.Contains(cd)));
        HashSet<string> keywordsForDuplicateCheck = new HashSet<string>(_topLevelkeywordsOfLoadedLibraries.Where(k => !oldKeywords.Contains(k)));
        var valid = entry.BuildLibrary(failed: out failed, camDescriptorsForDuplicateCheck: camDescriptorsForDuplicateCheck, keywordsForDuplicateCheck: keywordsForDuplicateCheck, rcache: rcache).ToList();

        // Picks the rebuilt protocol whose configuration equals that of the protocol passed in.
        var newProtocol = valid.FirstOrDefault(s => s.ConfigurationEquals(protocol, false, false));
        bool hadDuplicates = failed.Any();
        if (hadDuplicates)
        {
          Trace.WriteLine("Error: drill protocol config.xml (" + originalPath + ") contains duplicate keywords: " + string.Join("\n", failed.Select(s => s.CAMDescriptorForSelected)));

          // The dialog appears only when a matching protocol was found; either way, duplicates
          // make the method return null below.
          if (!Config.ApplicationSettings.LibraryTesterMode && newProtocol != null)
          {
            SolverenMessageBox.Show(ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Description1"] +
              " \n" + originalPath +
              " \n\n" + ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Description2"],
              ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Title"], MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }
        if (newProtocol == null || hadDuplicates)
        {
          Trace.WriteLine("Error: Could not find any drill protocol library with this CAM descriptor");
          return null;
        }

        // Old entries are removed only after the new build succeeded, so a failed reload leaves
        // the library as it was.
        foreach (var old in oldDPs)
        {
          _drillProtocols.Remove(old);
        }

        _drillProtocols.AddRange(valid);
        valid.ForEach(LibraryStatisticsService.RegisterInstalledLibrary);
        // The flag is set on the instance kept in the library before the clone below is made.
        newProtocol.WasReloadedFromFile = true;

        Task.Run(() => LibraryStatisticsService.Persist<DrillProtocol>());

        RaisePropertyChanged("Entries");
        return newProtocol.CloneDeep(rcache) as DrillProtocol;
      }
      catch (DirectoryNotFoundException e)
      {
        Trace.WriteLine("Error: protocol directory missing. " + e);
      }

      // Reached only after a missing directory; other exceptions propagate.
      return null;
    }

    /// <summary>
    /// Clears warnings on every loaded protocol; the list itself is unchanged.
    /// </summary>
    public void ResetLibrary()
    {
      foreach (DrillProtocol entry in _drillProtocols)
      {
        entry.ResetWarnings();
      }
    }

    /// <summary>
    /// Looks up by CAMDescriptorForSelected and returns the first match, or null when no protocol
    /// has that identifier.
    /// </summary>
    public object GetLibraryItemFromIdentifier(string identifier)
    {
      return Entries.FirstOrDefault(e => e.CAMDescriptorForSelected == identifier);
    }

    /// <summary>
    /// Returns the backing list itself, not a snapshot.
    /// </summary>
    public IEnumerable<DrillProtocol> Entries
    {
      get { return _drillProtocols; }
    }

    /// <summary>
    /// Appends entries without duplicate checks and without touching the descriptor and keyword
    /// sets. A null argument adds nothing but still persists statistics and raises PropertyChanged.
    /// </summary>
    public void AddEntries(IEnumerable<DrillProtocol> entriesToAdd)
    {
      if (entriesToAdd != null)
      {
        _drillProtocols.AddRange(entriesToAdd);
        entriesToAdd.ForEach(LibraryStatisticsService.RegisterInstalledLibrary);
      }

      Task.Run(() => LibraryStatisticsService.Persist<DrillProtocol>());

      RaisePropertyChanged("Entries");
    }

    /// <summary>
    /// Swaps the whole list for the one prepared by the last background refresh; a null or empty
    /// pending list leaves the library alone. Afterwards the pending list is null, which lets
    /// CheckCachesAndReloadIfNecesarry start another refresh.
    /// </summary>
    public void ApplyPendingLibraryUpdate()
    {
      if (_entriesReadyToBeUpdated != null)
      {
        if (_entriesReadyToBeUpdated.Count > 0)
        {
          lock (_drillProtocols)
          {
            // Clear drops every protocol, including any added through AddEntries or LoadFromFile
            // after the refresh was built.
            _drillProtocols.Clear();
            _drillProtocols.AddRange(_entriesReadyToBeUpdated);
            _entriesReadyToBeUpdated.ForEach(LibraryStatisticsService.RegisterInstalledLibrary);
            LastLoaded = new KeywordAndDisplayInformation(_drillProtocols.Last().DrillProtocolKeyword, _drillProtocols.Last().DrillProtocolName);
            _entriesReadyToBeUpdated = null;
            Task.Run(() => LibraryStatisticsService.Persist<DrillProtocol>());
          }
        }
      }
    }
    #region NotifyPropertyChanged string Impl
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// With CallerMemberName the default name is that of the calling member; every call in this
    /// class passes Entries explicitly.
    /// </summary>
    private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string pname = null)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(pname));
    }
    #endregion
    #region Dependencies
    /// <summary>
    /// Resolved from the dependency locator when the instance is constructed; the internal setter
    /// allows another service to be put in its place.
    /// </summary>
    internal IImplantLibraryStatisticsService LibraryStatisticsService { get; set; } = DependencyLocator.GetDependency<IImplantLibraryStatisticsService>();
    #endregion Dependencies
  }
}
