/*
 * Keeps the in-memory list of drill protocols, loading one protocol group from each config.xml in
 * a subdirectory of a library folder, either straight from disk or from a file-content cache of
 * those subdirectories. Each load first checks that the XML is a drill protocol library. It then
 * builds entries and rejects any file whose keywords or CAM descriptors collide with ones already
 * loaded. A background path can recheck the cache: it builds a full replacement list into a static
 * pending slot and raises a static event on the WPF dispatcher, and the list is swapped only when
 * ApplyPendingLibraryUpdate is called. The protocol list is also the lock object used around list
 * additions, the pending slot and the refresh-thread marker.
 */
using DentalBase;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;
using DentalConfig.Utils;
using DentalConfig.Utils.FileUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using EvreNor;
using EvreNor.LibraryPartInfoNS;

namespace EvreNor.SurgicalGuide
{
	public class DrillProtocolLibrary : IGenericLibrary<DrillProtocol>, INotifyPropertyChanged
	{
		#region new

		/// <summary>
		/// Static, so handlers subscribe once for every library instance; UpdateCache raises it
		/// through the dispatcher with a null sender after a refreshed list is waiting in
		/// _entriesReadyToBeUpdated.
		/// </summary>
		public static event EventHandler DrillProtocolLibraryCanBeUpdated;
		/// <summary>
		/// Holds the keyword and name of the first entry from the file loaded most recently, or of
		/// the last entry after a pending update is applied.
		/// </summary>
		public KeywordAndDisplayInformation LastLoaded { get; private set; } = null;

		/// <summary>
		/// Descriptors and keywords already taken by loaded libraries; they grow only when
		/// LoadFromFile runs without caller-supplied sets and the file loads with no duplicates and
		/// at least one entry.
		/// </summary>
		HashSet<string> _camdescriptorsOfLoadedLibraries = new HashSet<string>();
		HashSet<string> _topLevelkeywordsOfLoadedLibraries = new HashSet<string>();
		/// <summary>
		/// Static replacement list filled by a background refresh and consumed by
		/// ApplyPendingLibraryUpdate; while it is non-empty, CheckCachesAndReloadIfNecesarry starts
		/// no new refresh.
		/// </summary>
		static List<DrillProtocol> _entriesReadyToBeUpdated;

		/// <summary>
		/// Reads the bytes when given, otherwise the file on disk, and accepts only an implant
		/// library entry whose library kind is a drill protocol.
		/// </summary>
		private bool CheckLibraryType(string filename, byte[] content = null)
		{
			Type t = null;
			object o;
			if (content != null)
				t = LibraryTesterTools.DetermineLibraryTypeOfXmlStream(
					new MemoryStream(content), filename, out o,
					new LibraryTesterTools.Settings());
			else
				t = LibraryTesterTools.DetermineLibraryTypeOfXmlFile(filename, out o,
						new LibraryTesterTools.Settings());
			// The && short-circuits, so the cast of o is reached only after the type test has
			// passed.
			return t == typeof(ImplantLibraryEntry) && (ImplantLibraryType)o == ImplantLibraryType.DrillProtocol;
		}

		/// <summary>
		/// Returns null when the XML fails to load, when duplicate keywords are found, or when the
		/// directory is missing; other exceptions reach the caller.
		/// </summary>
		private List<DrillProtocol> LoadFromFile(string filename, ReflectionCache rcache, byte[] content = null, HashSet<string> camDescriptorsForDuplicateCheck = null, HashSet<string> keywordsForDuplicateCheck = null)
		{
			try
			{
				if (rcache == null)
					rcache = new ReflectionCache();
				GenericLibraryEntry<DrillProtocol> testDrillProtocolEntry
					= new GenericLibraryEntry<DrillProtocol>(Enum.GetName(typeof(ImplantLibraryType), ImplantLibraryType.DrillProtocol));
				bool success = false;
				if (content != null)
					success = testDrillProtocolEntry.LoadFromCachedMemory(filename, content);
				else
					success = testDrillProtocolEntry.LoadFromFile(filename);
				if (!success)
					return null;

				List<DrillProtocol> duplicateKeywordEntries;
				// With no caller sets, BuildLibrary works on copies of the instance sets, so a
				// rejected file leaves them untouched. With caller sets, the copy is that same
				// object, and the later UnionWith merges a set with itself.
				var camDescriptorsForDuplicateCheckCopy = camDescriptorsForDuplicateCheck != null ? camDescriptorsForDuplicateCheck : new HashSet<string>(_camdescriptorsOfLoadedLibraries);
				var keywordsForDuplicateCheckCopy = keywordsForDuplicateCheck != null ? keywordsForDuplicateCheck : new HashSet<string>(_topLevelkeywordsOfLoadedLibraries);
				if (camDescriptorsForDuplicateCheck == null)
					camDescriptorsForDuplicateCheck = _camdescriptorsOfLoadedLibraries;
				if (keywordsForDuplicateCheck == null)
					keywordsForDuplicateCheck = _topLevelkeywordsOfLoadedLibraries;
				IEnumerable<DrillProtocol> loadedDrillProtocols
					= testDrillProtocolEntry.BuildLibrary(out duplicateKeywordEntries, camDescriptorsForDuplicateCheckCopy, keywordsForDuplicateCheckCopy, rcache);
				if (duplicateKeywordEntries.Count > 0)
				{
					Trace.WriteLine("Error: drill protocol config.xml (" + filename + ") contains duplicate keywords: " +
						String.Join("\n", duplicateKeywordEntries.Select(dp => dp.CAMDescriptorForSelected)));
					if (!Config.ApplicationSettings.LibraryTesterMode)
						SolverenMessageBox.Show(
					ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Description1"] + " \n" + filename +
							" \n\n" + ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Description2"],
							ConfigBase.Translation["DrillProtocolLibrary.ErrorLoading.Title"],
							MessageBoxButton.OK, MessageBoxImage.Error);
					return null;
				}
				else
				{
					// An empty result adds nothing to the shared sets.
					if (loadedDrillProtocols.Count() > 0)
					{
						camDescriptorsForDuplicateCheck.UnionWith(camDescriptorsForDuplicateCheckCopy);
						keywordsForDuplicateCheck.UnionWith(keywordsForDuplicateCheckCopy);
					}
					return loadedDrillProtocols.ToList();
				}
			}
			catch (DirectoryNotFoundException e)
			{
				Trace.WriteLine("Error: drill protocol directory missing. " + e.ToString());
			}

			return null;
		}

		/// <summary>
		/// Public entry point for content already read into memory, such as the file bytes held by
		/// the subdirectory cache.
		/// </summary>
		public List<DrillProtocol> LoadFromCachedMemory(string path, ReflectionCache rcache, byte[] content, HashSet<string> camDescriptorsForDuplicateCheck = null, HashSet<string> keywordsForDuplicateCheck = null)
		{
			return LoadFromFile(path, rcache, content, camDescriptorsForDuplicateCheck, keywordsForDuplicateCheck);
		}

		/// <summary>
		/// Runs on the refresh thread or inline. The cache is opened with both skip-change flags
		/// false so it compares against the folder. Only when it reports a refresh is the whole
		/// library rebuilt, and that rebuild goes into the pending slot rather than the live list.
		/// </summary>
		private void UpdateCache(string path)
		{
			try
			{
				string cacheFileDir = FileContentInSubdirectoriesCache.GenerateStandardCacheFullFileName(new DrillProtocol().CacheFilePrefix);
				List<string> extensions = new List<string>() { @"\config.xml" };
				if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartAlsoLoadPartInfo)
					extensions.Add(LibraryPartInfo.FileExtension.ToLowerInvariant());
				FileContentInSubdirectoriesCache cache = FileContentInSubdirectoriesCache.OpenOrCreate(path, cacheFileDir, extensions.ToArray(), 1, null,
					false,
					false,
					Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);
				// A null cache is only logged; the finally block still clears the thread marker so
				// a later check can retry.
				if (cache == null)
				{
					ErrorReporting.AddSessionEvent("DrillProtocolLibrary.UpdateCacheFailed(LibDir=" + path + ", CacheFileDir=" + cacheFileDir + ")");
					return;
				}
				if (cache.JustRefreshed)
				{
					ReflectionCache rcache = new ReflectionCache();
					// Fresh sets shared across all groups of this rebuild, so groups are checked
					// against each other and not against the live library being replaced.
					HashSet<string> camDescriptorsForDuplicateCheck = new HashSet<string>();
					HashSet<string> keywordsForDuplicateCheck = new HashSet<string>();
					List<DrillProtocol> newDpList = new List<DrillProtocol>();
					// Part info is cleared before reloading so stale entries from the old cache do
					// not survive.
					LibraryDataForDentalScene<DrillProtocol>.ClearPartInfoCache();

					foreach (var dir in cache.Directories)
					{
						var configFile = dir.Files.FirstOrDefault(f => f.Name.ToLowerInvariant() == "config.xml");
						if (configFile == null)
							continue;
						string FullName = configFile.FullName;

						if (CheckLibraryType(FullName, configFile.FileContent))
						{
							var dps = LoadFromCachedMemory(FullName, rcache, configFile.FileContent, camDescriptorsForDuplicateCheck, keywordsForDuplicateCheck);
							// One failing group throws into the catch below, so nothing is
							// published and the current list stays in use.
							if (dps == null || dps.Count <= 0)
								throw new Exception("Failed to load " + FullName);
							newDpList.AddRange(dps);

							// The substring strips the part-info extension to get the base
							// filename the loader expects; for example a file named base plus that
							// extension passes just base.
							foreach (var f in dir.Files.Where(f => f.Name.ToLowerInvariant().EndsWith(LibraryPartInfo.FileExtension)))
								LibraryDataForDentalScene<DrillProtocol>.LoadPartInfoFromFilename(f.FullName.Substring(0, f.FullName.Length - LibraryPartInfo.FileExtension.Length), config: null, forceRefresh: false, overrideFileContent: f.FileContent);
							foreach (var f in dir.Files)
								if (Path.GetExtension(f.Name).ToLowerInvariant() == LibraryPartInfo.FileExtension.ToLowerInvariant())
									LibraryDataForDentalScene<DrillProtocol>.LoadPartInfoFromFilename(f.FullName.Substring(0, f.FullName.Length - LibraryPartInfo.FileExtension.Length), config: null, forceRefresh: false, overrideFileContent: f.FileContent);
						}
					}
					// The pending list is set under the same lock that
					// CheckCachesAndReloadIfNecesarry and ApplyPendingLibraryUpdate use.
					lock (_drillProtocols)
						_entriesReadyToBeUpdated = newDpList;
					// Copying the delegate first keeps the null test and the call on the same
					// handler list; BeginInvoke queues the handlers on the UI thread and does not
					// wait.
					EventHandler eh = DrillProtocolLibraryCanBeUpdated;
					if (eh != null)
						Application.Current.Dispatcher.BeginInvoke(eh, null, new EventArgs());
				}
			}
			catch (DirectoryNotFoundException e)
			{
				Trace.WriteLine("Error: protocol directory missing. " + e.ToString());
			}
			catch (Exception e)
			{
				if (Config.ApplicationSettings.UnitTestMode)
					Trace.WriteLine(e.GetExceptionMessageIncludingInnerExceptions());
				SolverenMessageBox.Show("Error Initializing Protocol Library!");
				ErrorReporting.HandleException(e, showMessage: false);
			}
			finally
			{
				// Clearing the marker in finally lets the next CheckCachesAndReloadIfNecesarry
				// start a refresh even after an error.
				lock (_drillProtocols)
					_UpdateCacheThread = null;
			}
		}

		/// <summary>
		/// Static marker of the thread running UpdateCache; it is set under the lock before the
		/// refresh starts and cleared when it ends.
		/// </summary>
		static Thread _UpdateCacheThread = null;
		/// <summary>
		/// Starts a refresh only when none is running, none is waiting to be applied, fast start is
		/// enabled, and at least one of the skip-changed-files or skip-changed-folders flags is
		/// set.
		/// </summary>
		public void CheckCachesAndReloadIfNecesarry(string path, bool startNewThread)
		{
			lock (_drillProtocols)
			{
				if (_UpdateCacheThread != null)
					return; //already started
				if (_entriesReadyToBeUpdated != null && _entriesReadyToBeUpdated.Count > 0)
					return;
				if (!Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart ||
					(!Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles && !Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders))
					return;
				if (startNewThread)
				{
					// Background, lowest-priority thread, so the refresh does not keep the process
					// alive or compete with the UI.
					Thread t = new Thread(o => UpdateCache(path)) { IsBackground = true };
					_UpdateCacheThread = t;
					t.Priority = ThreadPriority.Lowest;
					t.Start();
					return;
				}
				else
				{
					// In the inline case the current thread is recorded as the marker, and
					// UpdateCache then runs after the lock is released so the long rebuild does
					// not block other lock users.
					_UpdateCacheThread = Thread.CurrentThread;
				}
			}
			UpdateCache(path);
		}

		/// <summary>
		/// Synchronous load. It tries the cache first, falls back to scanning the folder when fast
		/// start is off or the cache could not be opened, and raises the Entries change notice
		/// after each cached group and once at the end.
		/// </summary>
		public void LoadFolder(string path)
		{
			try
			{
				bool failedFastStart = false;
				if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart)
				{
					string cacheFileDir = FileContentInSubdirectoriesCache.GenerateStandardCacheFullFileName(new DrillProtocol().CacheFilePrefix);
					List<string> extensions = new List<string>() { @"\config.xml" };
					if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartAlsoLoadPartInfo)
						extensions.Add(LibraryPartInfo.FileExtension.ToLowerInvariant());
					FileContentInSubdirectoriesCache cache =
						FileContentInSubdirectoriesCache.OpenOrCreate(path, cacheFileDir, extensions.ToArray(), 1, null,
							Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles,
							Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders,
							(int)Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth);
					if (cache == null)
					{
						ErrorReporting.AddSessionEvent("DrillProtocolLibrary.LoadFolderFromCacheFailed(LibDir=" + path + ", CacheFileDir=" + cacheFileDir + ")");
						failedFastStart = true;
					}
					else
					{
						ReflectionCache rcache = new ReflectionCache();
						foreach (var dir in cache.Directories)
						{
							var configFile = dir.Files.FirstOrDefault(f => f.Name.ToLowerInvariant() == "config.xml");
							if (configFile != null)
							{
								string FullName = configFile.FullName;
								if (CheckLibraryType(FullName, configFile.FileContent))
								{
									var dps = LoadFromCachedMemory(FullName, rcache, configFile.FileContent, null, null);
									// A group that cannot be loaded throws. Groups added before it
									// stay in the list, and the folder fallback is not tried,
									// because the exception goes straight to the catch.
									if (dps == null || dps.Count <= 0)
										throw new Exception("Failed to load " + FullName);
									lock (_drillProtocols)
									{
										_drillProtocols.AddRange(dps);
										LastLoaded = new KeywordAndDisplayInformation(dps.First().DrillProtocolKeyword, dps.First().DrillProtocolName);
									}
									RaisePropertyChanged("Entries");
									foreach (var f in dir.Files.Where(f => f.Name.ToLowerInvariant().EndsWith(LibraryPartInfo.FileExtension)))
										LibraryDataForDentalScene<DrillProtocol>.LoadPartInfoFromFilename(f.FullName.Substring(0, f.FullName.Length - LibraryPartInfo.FileExtension.Length), config: null, forceRefresh: false, overrideFileContent: f.FileContent);
									foreach (var f in dir.Files)
										if (Path.GetExtension(f.Name).ToLowerInvariant() == LibraryPartInfo.FileExtension.ToLowerInvariant())
											LibraryDataForDentalScene<DrillProtocol>.LoadPartInfoFromFilename(f.FullName.Substring(0, f.FullName.Length - LibraryPartInfo.FileExtension.Length), config: null, forceRefresh: false, overrideFileContent: f.FileContent);
								}
							}
						}
						// Queues a background recheck of the configured surgical guide library
						// folder only when prefetching and background cache updates are both on
						// and change detection was skipped.
						if (Config.ApplicationSettings.SurgicalGuideLibraryPrefetchInBackground && Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartUpdateCacheInBackground)
							if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles ||
								Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders)
								CheckCachesAndReloadIfNecesarry(Config.ApplicationSettings.SurgicalGuideLibDir, startNewThread: true);
					}
				}
				// The non-short-circuit | evaluates both bools, which gives the same result as ||
				// here.
				if (!Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart |
						failedFastStart)
				{
					ReflectionCache rcache = new ReflectionCache();
					// Only direct subdirectories are scanned, and a subdirectory without a
					// config.xml is skipped.
					foreach (var groupPath in Directory.GetDirectories(path))
					{
						string filename = Path.Combine(groupPath, "config.xml");
						if (File.Exists(filename))
							if (CheckLibraryType(filename))
							{
								var dps = LoadFromFile(filename, rcache);
								if (dps == null || dps.Count <= 0)
									throw new Exception("Failed to load " + filename);
								lock (_drillProtocols)
								{
									_drillProtocols.AddRange(dps);
									LastLoaded = new KeywordAndDisplayInformation(dps.First().DrillProtocolKeyword, dps.First().DrillProtocolName);
								}
							}
					}
				}
				RaisePropertyChanged("Entries");
			}
			catch (DirectoryNotFoundException e)
			{
				Trace.WriteLine("Error: drill protocol directory missing. " + e.ToString());
			}
			catch (Exception e)
			{
				if (Config.ApplicationSettings.UnitTestMode)
					Trace.WriteLine(e.GetExceptionMessageIncludingInnerExceptions());
				SolverenMessageBox.Show("Error Initializing DrillProtocol Library! " + e.Message);
				ErrorReporting.HandleException(e, showMessage: false);
			}
		}
		#endregion

		List<DrillProtocol> _drillProtocols = new List<DrillProtocol>();

		/// <summary>
		/// Set only by LoadFolderAsync, true from its start until its finally block.
		/// </summary>
		public bool IsLoading { get; private set; }

		/// <summary>
		/// Async form of LoadFolder. Cache opening and each group load run on the thread pool,
		/// while the library-type check runs on the calling context. It never starts the background
		/// recheck.
		/// </summary>
		async public Task LoadFolderAsync(string path)
		{
			IsLoading = true;
			bool failedFastStart = false;
			try
			{
				if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart)
				{
					string cacheFileDir = FileContentInSubdirectoriesCache.GenerateStandardCacheFullFileName(new DrillProtocol().CacheFilePrefix);
					List<string> extensions = new List<string>() { @"\config.xml" };
					if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartAlsoLoadPartInfo)
						extensions.Add(LibraryPartInfo.FileExtension.ToLowerInvariant());
					FileContentInSubdirectoriesCache cache = await Task.Run(() =>
						FileContentInSubdirectoriesCache.OpenOrCreate(path, cacheFileDir, extensions.ToArray(), 1, null,
							Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles,
							Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders,
							(int)Config.ApplicationSettings.ImplantLibraryIconDecodePixelWidth)
					);
					if (cache == null)
					{
						ErrorReporting.AddSessionEvent("DrillProtocolLibrary.LoadFolderFromCacheFailed(LibDir=" + path + ", CacheFileDir=" + cacheFileDir + ")");
						failedFastStart = true;
					}
					else
					{
						ReflectionCache rcache = new ReflectionCache();
						foreach (var dir in cache.Directories)
						{
							var configFile = dir.Files.FirstOrDefault(f => f.Name.ToLowerInvariant() == "config.xml");
							if (configFile == null)
								continue;
							string FullName = configFile.FullName;
							if (CheckLibraryType(FullName, configFile.FileContent))
							{
								await Task.Run(() =>
									{
										var dps = LoadFromCachedMemory(FullName, rcache, configFile.FileContent, null, null);
										if (dps == null || dps.Count <= 0)
											throw new Exception("Failed to load " + FullName);
										lock (_drillProtocols)
										{
											_drillProtocols.AddRange(dps);
											LastLoaded = new KeywordAndDisplayInformation(dps.First().DrillProtocolKeyword, dps.First().DrillProtocolName);
										}
										// Raised from the pool thread inside the task, then again
										// after the await on the calling context.
										RaisePropertyChanged("Entries");
										foreach (var f in dir.Files)
											if (Path.GetExtension(f.Name).ToLowerInvariant() == LibraryPartInfo.FileExtension.ToLowerInvariant())
												LibraryDataForDentalScene<DrillProtocol>.LoadPartInfoFromFilename(f.FullName.Substring(0, f.FullName.Length - LibraryPartInfo.FileExtension.Length), config: null, forceRefresh: false, overrideFileContent: f.FileContent);
									});
								RaisePropertyChanged("Entries");
							}
						}
					}
				}
				if (!Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart | failedFastStart)
				{
					ReflectionCache rcache = new ReflectionCache();
					foreach (var groupPath in Directory.GetDirectories(path))
					{
						string filename = Path.Combine(groupPath, "config.xml");
						// This branch has no File.Exists test, so every subdirectory's config.xml
						// path goes to CheckLibraryType.
						if (CheckLibraryType(filename))
						{
							await Task.Run(() =>
							 {
								 var dps = LoadFromFile(filename, rcache: rcache);
								 if (dps == null || dps.Count <= 0)
									 throw new Exception("Failed to load " + filename);
								 lock (_drillProtocols)
								 {
									 _drillProtocols.AddRange(dps);
									 LastLoaded = new KeywordAndDisplayInformation(dps.First().DrillProtocolKeyword, dps.First().DrillProtocolName);
								 }
							 });
							RaisePropertyChanged("Entries");
						}
					}
				}
			}
			catch (DirectoryNotFoundException e)
			{
				Trace.WriteLine("Error: drill protocol directory missing. " + e.ToString());
			}
			catch (Exception e)
			{
				if (Config.ApplicationSettings.UnitTestMode)
					Trace.WriteLine(e.GetExceptionMessageIncludingInnerExceptions());
				SolverenMessageBox.Show("Error Initializing DrillProtocol Library!");
				ErrorReporting.HandleException(e, showMessage: false);
			}
			finally
			{
				IsLoading = false;
			}
		}

		/// <summary>
		/// Never returns false: a failed load throws, so a normal return always yields true. It
		/// does not raise the Entries change notice.
		/// </summary>
		public bool LoadFromFile(string path)
		{
			var dps = LoadFromFile(path, null);
			if (dps == null || dps.Count <= 0)
				throw new Exception("Failed to load " + path);
			lock (_drillProtocols)
			{
				_drillProtocols.AddRange(dps);
				LastLoaded = new KeywordAndDisplayInformation(dps.First().DrillProtocolKeyword, dps.First().DrillProtocolName);
			}
			return dps != null && dps.Count > 0;
		}

		/// <summary>
		/// Rereads the group file that produced the given protocol. It replaces every loaded entry
		/// sharing its keyword and returns a deep clone of the matching new entry, or null when
		/// loading fails, duplicates appear or no entry matches.
		/// </summary>
		public DrillProtocol ReLoadFromFile(DrillProtocol protocol)
		{
			try
			{
				ReflectionCache rcache = new ReflectionCache();
				// Old entries are materialized first, so the descriptor and keyword projections
				// below keep working after they are removed from the list.
				var oldProtocols = _drillProtocols.Where(p => p.DrillProtocolKeyword == protocol.DrillProtocolKeyword).ToList();
				var oldCamDescriptors = oldProtocols.Select(p => p.CAMDescriptorForSelected);
				var oldKeywords = oldProtocols.Select(p => p.DrillProtocolKeyword);

				string filenameOrig = protocol.LoadedFromFileInfo.Filename; //configSourceDirectory\ProtocolGroup\config.xml
				string filenameOnly = Path.GetFileName(protocol.LoadedFromFileInfo.Filename);
				string groupPathOnly = Path.GetFileName(Path.GetDirectoryName(protocol.LoadedFromFileInfo.Filename));
				string filename = filenameOnly;
				// Rebuilt under the current library folder from the recorded group folder and file
				// name, for example a recorded ...\GroupA\config.xml becomes
				// SurgicalGuideLibDir\GroupA\config.xml.
				filename = Path.Combine(Config.ApplicationSettings.SurgicalGuideLibDir, groupPathOnly, filenameOnly);
				GenericLibraryEntry<DrillProtocol> testDrillProtocolEntry
					= new GenericLibraryEntry<DrillProtocol>(Enum.GetName(typeof(ImplantLibraryType), ImplantLibraryType.DrillProtocol));
				if (!testDrillProtocolEntry.LoadFromFile(filename))
					return null;
				List<DrillProtocol> duplicateKeywordEntries;
				// The old entries' own descriptors and keywords are removed from the check sets so
				// the reloaded file does not collide with itself.
				HashSet<string> verifiedCamDescriptors = new HashSet<string>(_camdescriptorsOfLoadedLibraries.Where(cd => !oldCamDescriptors.Contains(cd)));
				HashSet<string> verifiedKeywords = new HashSet<string>(_topLevelkeywordsOfLoadedLibraries.Where(k => !oldKeywords.Contains(k)));
				IEnumerable<DrillProtocol> loadedDrillProtocols = testDrillProtocolEntry.BuildLibrary(out duplicateKeywordEntries, verifiedCamDescriptors, verifiedKeywords, rcache);
				if (duplicateKeywordEntries.Any())
				{
					Trace.WriteLine("Error: drill protocol config.xml (" + filename + ") contains duplicate keywords: " +
						String.Join("\n", duplicateKeywordEntries.Select(s => s.CAMDescriptorForSelected)));
					if (!Config.ApplicationSettings.LibraryTesterMode)
						SolverenMessageBox.Show(ConfigBase.Translation["ProtocolLibrary.ErrorLoading.Description1"] + " \n" +
							filename + " \n\n" + ConfigBase.Translation["ProtocolLibrary.ErrorLoading.Description2"],
							ConfigBase.Translation["ProtocolLibrary.ErrorLoading.Title"],
							MessageBoxButton.OK, MessageBoxImage.Error);
					return null;
				}
				else if (loadedDrillProtocols.Any())
				{
					// When no new entry has the same configuration, null is returned and the list
					// is left unchanged.
					DrillProtocol newProtocol = loadedDrillProtocols.Where(s => s.ConfigurationEquals(protocol)).FirstOrDefault();
					if (newProtocol != null)
					{
						foreach (var p in oldProtocols)
							_drillProtocols.Remove(p);
						_drillProtocols.AddRange(loadedDrillProtocols);
						newProtocol.WasReloadedFromFile = true;
						RaisePropertyChanged("Entries");
						// The flag is set on the entry kept in the library, and the caller gets a
						// separate deep copy.
						return newProtocol.CloneDeep(rcache) as DrillProtocol;
					}
				}
			}
			catch (DirectoryNotFoundException e)
			{
				Trace.WriteLine("Error: protocol directory missing. " + e.ToString());
			}
			return null;
		}

		/// <summary>
		/// Clears the warning state on every loaded protocol and keeps the entries themselves.
		/// </summary>
		public void ResetLibrary()
		{
			foreach (var s in _drillProtocols)
				s.ResetWarnings();
		}

		/// <summary>
		/// Matches on CAMDescriptorForSelected; returns null when nothing matches.
		/// </summary>
		public object GetLibraryItemFromIdentifier(string identifier)
		{
			return Entries.FirstOrDefault(e => e.CAMDescriptorForSelected == identifier);
		}

		/// <summary>
		/// Returns the live list itself, so callers see later additions and replacements.
		/// </summary>
		public IEnumerable<DrillProtocol> Entries { get { return _drillProtocols; } }

		/// <summary>
		/// A null argument adds nothing, but the change notice is still raised.
		/// </summary>
		public void AddEntries(IEnumerable<DrillProtocol> entriesToAdd)
		{
			if (entriesToAdd != null)
				_drillProtocols.AddRange(entriesToAdd);
			RaisePropertyChanged("Entries");
		}

		/// <summary>
		/// Swaps in the list built by a background refresh, typically from a
		/// DrillProtocolLibraryCanBeUpdated handler. Clearing the pending slot lets
		/// CheckCachesAndReloadIfNecesarry start again. No change notice is raised here.
		/// </summary>
		public void ApplyPendingLibraryUpdate()
		{
			if (_entriesReadyToBeUpdated != null && _entriesReadyToBeUpdated.Count > 0)
				lock (_drillProtocols)
				{
					_drillProtocols.Clear();
					_drillProtocols.AddRange(_entriesReadyToBeUpdated);
					LastLoaded = new KeywordAndDisplayInformation(_drillProtocols.Last().DrillProtocolKeyword, _drillProtocols.Last().DrillProtocolName);
					_entriesReadyToBeUpdated = null;
				}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Every call in this class passes "Entries" explicitly, so the caller-name default is not
		/// used.
		/// </summary>
		private void RaisePropertyChanged([CallerMemberName] string pname = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pname));
		}
	}
}
