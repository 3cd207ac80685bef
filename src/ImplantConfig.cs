/*
 * Holds one selection of a library entry, a type and a subtype from an implant library tree, and
 * resolves each setting of that selection by checking the subtype first, then the type, then the
 * entry. LoadImplantPart is the main path. It checks the cache, blacklisting, file signatures and
 * regulatory clearance, and asks the user through the prompt service where needed. It then loads
 * the mesh through TryAddToothPartToScene, post-processes it, moves it into the normalized library
 * coordinate system and records per-file size measurements. Warning flags and IsSigned are state
 * shared across successive load calls: setting SelectedLibraryEntry clears them, and
 * AskUserToLoadSelectedUnsignedImplantLibraryOrLibraryWithUnimplementedProperties consults and
 * fills them before the real loads. A static constructor maps each part type to the filename
 * property that names its mesh.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.Utils;
using EvreNor.ImplantPlanning;
using EvreNor.LibraryPartInfoNS;
using EvreNor.LibraryServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace EvreNor
{ 
    /// <summary>
    /// this class stores current user settings for the library
    /// objects of this type will be created by CurrentConfigForLibrary
    /// </summary>
    [Serializable]
    public class ImplantConfig : global::DentalConfig.GenericLibrary.IConfigWithPartInfo
    {
        /// <summary>
        /// The service fields are NonSerialized and start out null. Each property resolves its
        /// service from the dependency locator on first use. The internal setters let a caller
        /// inject its own instance, which the getter then returns without touching the locator.
        /// </summary>
        [NonSerialized]
        private LibraryServices.ITiBaseLibraryPartGenerationService _tiBaseLibraryPartGenerationService;
        internal LibraryServices.ITiBaseLibraryPartGenerationService TiBaseLibraryPartGenerationService
        {
            // The ?? assignment looks the service up once and caches it in the field, so later
            // reads return the same instance.
            get => _tiBaseLibraryPartGenerationService ?? (_tiBaseLibraryPartGenerationService = global::DentalConfig.Ioc.DependencyLocator.GetDependency<LibraryServices.ITiBaseLibraryPartGenerationService>());
            set => _tiBaseLibraryPartGenerationService = value;
        }

        [NonSerialized]
        private global::DentalConfig.ITranslationProvider _translationProvider;
        /// <summary>
        /// Supplies localized texts by key and formats them. It is used for the regulatory
        /// clearance messages and for the locked-library messages in the DRM load path.
        /// </summary>
        internal global::DentalConfig.ITranslationProvider TranslationProvider
        {
            get => _translationProvider ?? (_translationProvider = global::DentalConfig.Ioc.DependencyLocator.GetDependency<global::DentalConfig.ITranslationProvider>());
            set => _translationProvider = value;
        }

        [NonSerialized]
        private  global::DentalConfig.Services.UI.IUIMessagingService _uIMessagingService;
        /// <summary>
        /// Shows the message boxes for clearance failures, locked DRM libraries and any exception
        /// caught in LoadImplantPart.
        /// </summary>
        internal  global::DentalConfig.Services.UI.IUIMessagingService UIMessagingService
        {
            get => _uIMessagingService ?? (_uIMessagingService = global::DentalConfig.Ioc.DependencyLocator.GetDependency<  global::DentalConfig.Services.UI.IUIMessagingService>());
            set => _uIMessagingService = value;
        }

        [NonSerialized]
        private LibraryServices.IImplantLibraryStatisticsService _libraryStatisticsService;
        /// <summary>
        /// LoadImplantPart calls RegisterUsedLibrary on it only after a part has loaded completely.
        /// </summary>
        internal LibraryServices.IImplantLibraryStatisticsService LibraryStatisticsService
        {
            get => _libraryStatisticsService ?? (_libraryStatisticsService = global::DentalConfig.Ioc.DependencyLocator.GetDependency<LibraryServices.IImplantLibraryStatisticsService>());
            set => _libraryStatisticsService = value;
        }

        [NonSerialized]
        private LibraryServices.ILibraryPromptService _libraryPromptService;
        /// <summary>
        /// Asks the user about blacklisted and unsigned libraries. Its boolean answers decide the
        /// warning flags and whether a load continues.
        /// </summary>
        internal LibraryServices.ILibraryPromptService LibraryPromptService
        {
            get => _libraryPromptService ?? (_libraryPromptService = global::DentalConfig.Ioc.DependencyLocator.GetDependency<LibraryServices.ILibraryPromptService>());
            set => _libraryPromptService = value;
        }



        /// <summary>
        /// Maps each part type to the getter-only property whose value is the relative mesh
        /// filename for that part. The static constructor fills it once, and
        /// SelectedFileNameForToothpartType reads it by reflection. Dictionary.Add throws on a
        /// repeated key, so two properties carrying the same ToothPartTypeAttribute would make type
        /// initialization fail.
        /// </summary>
        private static readonly Dictionary<ToothPartType, PropertyInfo> _toothPartTypeProperties = new Dictionary<ToothPartType, PropertyInfo>();

        /// <summary>
        /// Maps a library type to the part type whose mesh is its default preview. Only
        /// IsPreviewMesh attributes marked as default contribute. PreviewToothPartType reads it.
        /// </summary>
        private static readonly Dictionary<ImplantLibraryType, ToothPartType> _previewMeshToothPartTypes = new Dictionary<ImplantLibraryType, ToothPartType>();

        /// <summary>
        /// A copy of the part types found by the static constructor, in dictionary key order.
        /// </summary>
        public static IReadOnlyCollection<ToothPartType> AllImplantConfigToothPartTypes { get; }

        /// <summary>
        /// Runs once per application domain, before the first use of the type, and builds both
        /// lookup tables from attributes on this class's public properties.
        /// </summary>
        static ImplantConfig()
        {
            // Only properties without a setter are scanned. A ToothPartTypeAttribute placed on a
            // writable property would therefore be ignored, and its part type would have no
            // filename.
            foreach (var property in typeof(ImplantConfig).GetProperties().Where(prop => !prop.CanWrite))
            {
                var toothPartTypeAttribute = property.GetCustomAttribute<ToothPartTypeAttribute>();
                if (toothPartTypeAttribute == null)
                    continue;

                // A duplicate part type throws here, and the runtime then wraps it in a
                // TypeInitializationException on any later use of ImplantConfig.
                _toothPartTypeProperties.Add(toothPartTypeAttribute.ToothPartType, property);

                // SelectedSupportFilename and SelectedPremillAbutmentColliderFilename both carry a
                // non-default CADProsthetic mark. This filter drops them, so
                // SelectedInterfaceFilename, the only default for CADProsthetic, becomes that
                // library type's preview.
                var isPreviewMeshAttributes = property.GetCustomAttributes<IsPreviewMeshAttribute>().Where(att => att.IsDefaultPreviewMesh);
                foreach (var isPreviewMeshAttribute in isPreviewMeshAttributes)
                {
                    // The first default mark found for a library type is kept. GetProperties
                    // returns properties in no guaranteed order, so two default marks for one
                    // library type would make the winner depend on reflection order.
                    if (!_previewMeshToothPartTypes.ContainsKey(isPreviewMeshAttribute.LibraryType))
                        _previewMeshToothPartTypes.Add(isPreviewMeshAttribute.LibraryType, toothPartTypeAttribute.ToothPartType);
                }
            }

            // ToArray takes a snapshot, so the public collection cannot be changed through the
            // private dictionary.
            AllImplantConfigToothPartTypes = _toothPartTypeProperties.Keys.ToArray();
        }

        /// <summary>
        /// Field initializers set the starting state: IsSigned is true, nothing is selected, the
        /// per-file dictionaries are empty and every warning flag is cleared.
        /// </summary>
        public ImplantConfig()
        {
        }

        /// <summary>
        /// Copies the selection, warning flags and signature state into a new instance. The three
        /// per-file dictionaries are assigned by reference, so the clone and this config share
        /// them, and measurements recorded on one show up in the other. _isBlacklisted is not
        /// copied and starts as false in the clone.
        /// </summary>
        public ImplantConfig Clone()
        {
            ImplantConfig newConfig = new ImplantConfig();
            newConfig._warningDisplayed = _warningDisplayed;
            newConfig._warningDisplayed_ImplantLibraryAllowAbutmentUnimplementedProperties = _warningDisplayed_ImplantLibraryAllowAbutmentUnimplementedProperties;
            newConfig.IsSigned = IsSigned;
            newConfig._ImplantLengthForFile = _ImplantLengthForFile;
            newConfig._ImplantLengthFromReferenceForFile = _ImplantLengthFromReferenceForFile;
            newConfig._ImplantDiameterForFile = _ImplantDiameterForFile;
            // SelectedType and SelectedSubtype are plain fields. The entry is written through
            // _selectedLibraryEntry rather than the property, because the property setter would
            // call ResetWarnings and wipe the flags copied just above.
            newConfig.SelectedType = SelectedType;
            newConfig.SelectedSubtype = SelectedSubtype;
            newConfig._selectedLibraryEntry = _selectedLibraryEntry;
            newConfig._warningDisplayed_doNotUseUnsigned = _warningDisplayed_doNotUseUnsigned;
            newConfig._WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart = _WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart;
            // The use-anyway state is stored on the library entry itself, which the clone shares.
            // Calling MarkAsUseAnyWay again targets the same entry, unless the clone's copied
            // do-not-use flag makes it return early.
            if (this.UseAnyWay)
                newConfig.MarkAsUseAnyWay();

            return newConfig;
        }


        /// <summary>
        /// Becomes true after the unsigned or blacklisted prompt has been handled for the current
        /// entry. From then on, LoadImplantPart skips the unsigned prompt and treats blacklisting
        /// as final without asking again.
        /// </summary>
        private bool _warningDisplayed = false;
        [XmlIgnore]
        public bool WarningDisplayed { get { return _warningDisplayed; } }

        
        /// <summary>
        /// False when no entry is selected. Because the value comes from the entry, every config
        /// that selects the same entry instance sees the same answer.
        /// </summary>
        [XmlIgnore]
        public bool UseAnyWay
        {
            get
            {
                return SelectedLibraryEntry?.UseAnyWay ?? false;
            }
        }

        /// <summary>
        /// Forwards the user's consent to the selected entry. If the user has already declined this
        /// unsigned library, it only raises a debug assertion when CustomerID is 0 and leaves the
        /// entry unmarked. On the forwarding path, SelectedLibraryEntry must not be null.
        /// </summary>
        internal void MarkAsUseAnyWay()
        {
            if (_warningDisplayed_doNotUseUnsigned == true)
            {
                if (global::DentalBaseDotNet.Viewer.CustomerID == 0)
                    System.Diagnostics.Trace.Assert(false, "Dear developer, you have somehow just ignored a user input to not use the unsigned " + CAMDescriptorForSelected);
                return;
            }
                
            SelectedLibraryEntry.MarkAsUseAnyWay();
        }

        /// <summary>
        /// For the unsigned-library question, true means the user declined, and false means the
        /// user accepted or has not been asked. LoadImplantPart stores the negated answer here, and
        /// ResetWarnings puts it back to false.
        /// </summary>
        private bool? _warningDisplayed_doNotUseUnsigned = false;
        /// <summary>
        /// Null until LoadImplantPart has shown a regulatory clearance message for this selection,
        /// then true. ResetWarnings clears it to null.
        /// </summary>
        private bool? _WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart = null;
        /// <summary>
        /// The only flag not serialized.
        /// AskUserToLoadSelectedUnsignedImplantLibraryOrLibraryWithUnimplementedProperties stops
        /// with false whenever it holds false. Within this class it is only copied or reset to
        /// null.
        /// </summary>
        [NonSerialized]
        private bool? _warningDisplayed_ImplantLibraryAllowAbutmentUnimplementedProperties = null;

        /// <summary>
        /// Set by LoadImplantPart when the library is blacklisted or its part info is recalled.
        /// While it is set, the ask method returns false at once.
        /// </summary>
        private bool _isBlacklisted = false;

        /// <summary>
        /// Reads true only for a stored true, so both null and false read as "no clearance warning
        /// shown".
        /// </summary>
        [XmlIgnore]
        public bool WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart { get { return _WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart == true; } }

        /// <summary>
        /// True only after the user explicitly declined the unsigned library. LoadImplantPart then
        /// refuses every part of this selection.
        /// </summary>
        [XmlIgnore]
        public bool DoNotUseUnsigned
        {
            get
            {
                return _warningDisplayed_doNotUseUnsigned == true;
            }
        }

        // warning to user if meshes are not sign
        public bool? AskUserToLoadSelectedUnsignedImplantLibraryOrLibraryWithUnimplementedProperties(ToothPartTypeCollection partsToLoadFromLibrary, bool forceAskAgain = false)
        {
            // With forceAskAgain every cached outcome is discarded, so all checks and prompts
            // below run again. Otherwise the earlier outcomes answer without loading anything. The
            // method returns false to stop loading, true when the user has agreed to use the
            // library, and null when every part passed.
            if (forceAskAgain)
                ResetWarnings();
            else
            {
                // The order matters: blacklisting wins over an earlier decline, and a decline wins
                // over an earlier acceptance.
                if (_isBlacklisted)
                    return false;

                // The user declined before, so the signature is marked invalid again and no part
                // is checked.
                if (DoNotUseUnsigned)
                {
                    IsSigned = false;
                    return false;
                }
                // A stored false stops loading. If a warning was already shown, the signature is
                // also marked invalid so callers treat the library as unsigned.
                if (_warningDisplayed_ImplantLibraryAllowAbutmentUnimplementedProperties == false)
                {
                    if (_warningDisplayed)
                        IsSigned = false;
                    return false;
                }
                // A warning was shown and was neither declined nor blacklisted, which means the
                // user accepted earlier. The existing inline comment covers the signature reset.
                if (_warningDisplayed)
                {
                    IsSigned = false; // if warning wass already displayed and user wanted to use the library anyway signed = false;
                    return true;
                }
            }
            

            // dont alter signature state
            bool UseAnyWay_before = UseAnyWay;
            // The UseAnyWay snapshot above lets the loop notice when one of the dry-run loads has
            // just obtained the user's consent. Clearing CacheVerified makes the CheckCacheIsValid
            // call inside each load re-check this entry's cache.
            if(SelectedLibraryEntry != null)
                SelectedLibraryEntry.CacheVerified = false;

            // A null collection falls back to the default implant part list. Each part is loaded
            // in check-only mode: LoadImplantPart runs the cache, blacklist, signature and
            // clearance checks and their prompts, then returns null before any mesh is created.
            // That is why a null scene is allowed here.
            foreach (ToothPartType tp in partsToLoadFromLibrary ?? ToothPartTypeCollection.ImplantPartsToLoadFromLibrary)
            {

                LoadImplantPart(null, tp, null, true);

                // Example: the entry is not marked and the first part's file hash does not match.
                // The prompt appears, the user accepts, MarkAsUseAnyWay flips UseAnyWay to true,
                // and the method returns true without checking the remaining parts.
                if(!UseAnyWay_before && UseAnyWay) //yep, ask user again please  
                    return true;

                // After each part, a decline, a false unimplemented-properties flag or a blacklist
                // ends the scan with false.
                if (DoNotUseUnsigned || _warningDisplayed_ImplantLibraryAllowAbutmentUnimplementedProperties == false || _isBlacklisted)
                    return false;
            }
            

            // Null tells the caller that every listed part passed without a new decision, so
            // loading may go on.
            return null; // sorry no message for the user
        }

        /// <summary>
        /// Chooses the cache file prefix from the root directory that contains the entry's folder,
        /// using a plain string prefix match on the full directory name. The surgical-guide
        /// directory is tested first, and only when it is set and differs from LibDir. LibDir2 is
        /// tested next, and anything else gets the default prefix. SelectedLibraryEntry must be set
        /// once either directory setting is non-blank.
        /// </summary>
        public string CacheFilePrefix
        {
            get
            {
                // Example: with SurgicalGuideLibDir set to D:\Guides and an entry folder
                // D:\Guides\Pin3, the result is "implantLibraryCacheFixation". With that setting
                // blank and the folder under LibDir2, the result is "implantLibraryCache2".
                if (!string.IsNullOrWhiteSpace(Config.ApplicationSettings.SurgicalGuideLibDir) && Config.ApplicationSettings.SurgicalGuideLibDir != ImplantLibrary.LibDir
                    && SelectedLibraryEntry.FullDirectoryName.StartsWith(Config.ApplicationSettings.SurgicalGuideLibDir))
                    return CacheFilePrefixForAnchorPins;
                if (!string.IsNullOrWhiteSpace(ImplantLibrary.LibDir2) && SelectedLibraryEntry.FullDirectoryName.StartsWith(ImplantLibrary.LibDir2))
                    return CacheFilePrefixForImplantPlanning;

                return CacheFilePrefixForDentalCAD;
            }
        }

        /// <summary>
        /// These prefixes become the first part of the cache file name that CheckCacheIsValid
        /// builds as prefix-hash.cache in the file cache directory.
        /// </summary>
        public const string CacheFilePrefixForDentalCAD = "implantLibraryCache";
        public const string CacheFilePrefixForImplantPlanning = "implantLibraryCache2";
        public const string CacheFilePrefixForAnchorPins = "implantLibraryCacheFixation";

        /// <summary>
        /// The type and subtype chosen inside the selected entry. Writing these fields does not
        /// reset warnings. IsSelectionValid checks that they belong to the selected entry through
        /// their Parent links.
        /// </summary>
        public ImplantTypeConfig SelectedType;
        public ImplantSubtypeConfig SelectedSubtype;
        /// <summary>
        /// Backing field of SelectedLibraryEntry. Writing it directly skips the ResetWarnings call
        /// in the property setter, and Clone relies on that.
        /// </summary>
        public ImplantLibraryEntry _selectedLibraryEntry;

        /// <summary>
        /// Validates the file cache of the selected entry at most once per entry instance. On
        /// success it marks the entry CacheVerified. On failure it throws CacheInvalidException,
        /// which leaves LoadImplantPart outside its try block and reaches the caller. When a fresh
        /// config.xml can be read, the exception carries a rebuilt config for the caller to use.
        /// </summary>
        public void CheckCacheIsValid()
        {
            // All three conditions must hold. An entry that was just rebuilt from its files, or
            // one already verified, is skipped, as is everything when fast-start caching is off.
            if (!SelectedLibraryEntry.WasReloadedFromFile && !SelectedLibraryEntry.CacheVerified && Config.ApplicationSettings.ImplantLibraryUseCacheForFastStart)
            {
                // The check only runs when one of the "don't look for changes" options is on. With
                // both off, nothing here is checked and CacheVerified stays false.
                if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedConfigFiles || Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDontLookForChangedFolders)
                {
                    // Example: with the LibDir2 prefix, the path is FileCacheDirectory combined
                    // with "implantLibraryCache2-" plus the application directory hash plus
                    // ".cache".
                    var cacheFile = System.IO.Path.Combine(Config.ApplicationSettings.FileCacheDirectory, $"{CacheFilePrefix}-{Config.ApplicationSettings.AppDirHashMD5}.cache");
                    // These are the file patterns the integrity check compares: config.xml always,
                    // the part-info extension in lower case when part info is cached too, and the
                    // picture extensions when pictures are cached.
                    List<string> fileExtensionsToLoad = new System.Collections.Generic.List<string>(new[] { @"\config.xml" });
                    if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartAlsoLoadPartInfo)
                        fileExtensionsToLoad.Add(LibraryPartInfo.FileExtension.ToLowerInvariant());
                    if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartAlsoLoadPictures)
                        fileExtensionsToLoad.AddRange(ExtensionManager.GetExtensionsForPictures());
                    


                    // A missing library folder makes the cache invalid outright. There is no
                    // config.xml to rebuild from, so this branch throws without a replacement
                    // config.
                    var isValid = System.IO.Directory.Exists(SelectedLibraryEntry.FullDirectoryName);


                    if (isValid == false) // cache will be invalid if the directory doesnt exist
                    {
                        // Deletion is optional. Any exception from File.Delete is swallowed, so a
                        // locked or already removed cache file does not stop the throw below.
                        if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDeleteCacheWhenOnCheckValidFailed)
                        {
                            if (!string.IsNullOrEmpty(cacheFile))
                            {
                                if (System.IO.File.Exists(cacheFile))
                                {
                                    try
                                    {
                                        System.IO.File.Delete(cacheFile);
                                    }
                                    catch (Exception)
                                    {
                                    }

                                }
                            }
                        }

                        // A background refresh of the caches is started before throwing, so the
                        // next start can use an up-to-date cache.
                        if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartUpdateCacheInBackground)
                        {
                            ImplantLibrary.CheckCachesAndReloadIfNecesarry(true);
                        }
                    
                        throw new global::DentalConfig.Utils.FileUtils.CacheInvalidException();
                    }

                    // Compares the cache file with the current files of the listed kinds in the
                    // entry's folder. The icon resize width is passed through from settings.
                    isValid = FileUtils.FileContentInSubdirectoriesCache.CheckCacheIntegrityOfSubfolder(SelectedLibraryEntry.FullDirectoryName, cacheFile, fileExtensionsToLoad.ToArray(), 0, null, Config.ApplicationSettings.ImplantLibraryCacheIconResizeToWidth);

                    if (isValid == false)
                    {
                        if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartDeleteCacheWhenOnCheckValidFailed)
                        {
                            if (!string.IsNullOrEmpty(cacheFile))
                            {
                                if (System.IO.File.Exists(cacheFile))
                                {
                                    try
                                    {
                                        System.IO.File.Delete(cacheFile);
                                    }
                                    catch(Exception)
                                    {
                                    }
                                    
                                }
                            }
                        }

                        if (Config.ApplicationSettings.ImplantLibraryUseCacheForFastStartUpdateCacheInBackground)
                        {
                            ImplantLibrary.CheckCachesAndReloadIfNecesarry(true);
                        }

                        // Builds a fresh entry from the config.xml in the same folder. A null
                        // result means the file could not be loaded, and the exception then
                        // carries no replacement.
                        var freshConfigEntry = ImplantLibrary.LoadConfigFile(SelectedLibraryEntry.FullDirectoryName + @"\config.xml");
                        if (freshConfigEntry == null)
                            throw new global::DentalConfig.Utils.FileUtils.CacheInvalidException();


                        var dirinfo = new System.IO.DirectoryInfo(SelectedLibraryEntry.FullDirectoryName);
                        // Fills empty display text with the folder name. Example: a folder named
                        // Lib7 whose config.xml has keyword K1 ends up with Keyword "Lib7",
                        // RootKeywordFromXMLFilePublic "K1" and, if display text was empty,
                        // DisplayInformation "Lib7".
                        if (freshConfigEntry.DisplayInformation == null || freshConfigEntry.DisplayInformation == "")
                            freshConfigEntry.DisplayInformation = dirinfo.Name;

                        // ConfigurationEquals and CAMDescriptorForSelected use the root keyword,
                        // so an entry renamed to its folder name can still be matched with the
                        // keyword from its file.
                        freshConfigEntry.RootKeywordFromXMLFilePublic = freshConfigEntry.Keyword;
                        freshConfigEntry.Keyword = dirinfo.Name;
                        // Marking the entry as reloaded and verified makes the guard at the top
                        // false for it, so the next load does not check the cache again. The
                        // previous entry is kept for reference.
                        freshConfigEntry.WasReloadedFromFile = true;
                        freshConfigEntry.WasReloadedFromFile_EntryBeforeReload = SelectedLibraryEntry;
                        freshConfigEntry.CacheVerified = true;

                        // Carries the user's earlier consent over to the rebuilt entry, so the
                        // user is not asked again for the same library.
                        if (SelectedLibraryEntry.UseAnyWay)
                            freshConfigEntry.MarkAsUseAnyWay();
                        
                        // Clone copies the warning flags, but assigning SelectedLibraryEntry
                        // through its property then calls ResetWarnings on the clone. The
                        // replacement therefore starts with cleared flags and IsSigned true.
                        ImplantConfig iLibC = Clone();
                        iLibC.SelectedLibraryEntry = freshConfigEntry;
                        // Type and subtype are matched again by keyword among the fresh entry's
                        // children. If no child matches, or the match is of another class, the as
                        // cast yields null. A null type also clears the subtype.
                        iLibC.SelectedType = freshConfigEntry.Childs.Where(ile => SelectedType != null && ile.Keyword == SelectedType.Keyword).FirstOrDefault() as ImplantTypeConfig;
                        if (iLibC.SelectedType != null)
                            iLibC.SelectedSubtype = iLibC.SelectedType.Childs.Where(ile => SelectedSubtype != null && ile.Keyword == SelectedSubtype.Keyword).FirstOrDefault() as ImplantSubtypeConfig;
                        else
                            iLibC.SelectedSubtype = null;



                        // This instance keeps its old selection. The rebuilt config only travels
                        // inside the exception, and a handler must pick it up from there.
                        throw new global::DentalConfig.Utils.FileUtils.CacheInvalidException(iLibC);
                    }

                    // Reached only when the integrity check passed. Later calls return immediately
                    // for this entry.
                    SelectedLibraryEntry.CacheVerified = true;
                }
            }
        }

        /// <summary>
        /// A full load with no override matrix. The library normalization stays on the mesh.
        /// </summary>
        public ToothPart LoadImplantPart(Scene v, ToothPartType t)
        {   
            return LoadImplantPart(v, t, null, false);
        }

        /// <summary>
        /// Looks up the default preview part type for the selected entry's library type. Example: a
        /// StockAbutment library gives StockAbutment, whose filename comes from
        /// SelectedStockAbutmentFileName. Returns null when nothing is selected.
        /// </summary>
        [XmlIgnore]
        public Nullable<ToothPartType> PreviewToothPartType
        {
            get
            {
                if (SelectedLibraryEntry == null)
                    return null;

                // A library type without a default preview mark raises a debug assertion when
                // CustomerID is 0 and returns null.
                if (!_previewMeshToothPartTypes.TryGetValue(SelectedLibraryEntry.LibraryType, out var retval))
                {
                    if (global::DentalBaseDotNet.Viewer.CustomerID == 0)
                        System.Diagnostics.Trace.Assert(false, $"No property for a default preview mesh could be found in {nameof(ImplantConfig)} for this {SelectedLibraryEntry.LibraryType}");
                    return null;
                }
                return retval;
            }
        }

        /// <summary>
        /// Resolves the preview mesh filename, asks the entry for the part info stored with that
        /// file, and returns the translated info of its first part. Null is returned at any step
        /// that yields nothing.
        /// </summary>
        public PartInfo GetPreviewPartInfo()
        {
            if (!PreviewToothPartType.HasValue)
                return null;

            var filename = SelectedFileNameForToothpartType(PreviewToothPartType.Value);
            // The pattern match requires Parts to be an ObservableCollection<Part>. Any other
            // collection type, or a null at any step, falls through to null.
            if (SelectedLibraryEntry?.GetLibraryPartInfoForFileName(filename)?.Parts is ObservableCollection<Part> parts)
                return parts.FirstOrDefault()?.GetTranslatedPartInfo();

            return null;
        }

        /// <summary>
        /// The central loader. Its steps run in a fixed order: selection and mode guards, decline
        /// check, cache check, filename and orientation, part info, blacklist, signature prompt,
        /// regulatory clearance, then the mesh load and post-processing. Each rejection returns
        /// null. In check-only mode it runs every check and prompt but returns null before any mesh
        /// is created.
        /// </summary>
        public ToothPart LoadImplantPart(Scene v, ToothPartType t, Matrix4? overrideConfigurationFiles_AndLoadMeshesWithThisMatrix, bool doNotLoadMeshJustCheckSignaturesAndUnimplementedProperties = false)
        {                   
            // With no selection there is nothing to load. A null scene is accepted only in
            // check-only mode, because the mesh is created in that scene.
            if (SelectedLibraryEntry == null)
                return null;
            if(v == null && !doNotLoadMeshJustCheckSignaturesAndUnimplementedProperties)
                return null;


            // The user declined this unsigned library earlier in the session, so every part is
            // refused and the signature is marked invalid.
            if (DoNotUseUnsigned)
            {
                IsSigned = false;
                return null;
            }

            // May throw CacheInvalidException. This call is outside the try block, so the
            // exception reaches the caller instead of the error message box at the end.
            CheckCacheIsValid();

            // The occlusal axis is used for the premill cut and for the override axis update. The
            // asymmetric axis is read here as well.
            var axis = SelectedLibraryEntry.AxisOcclusal;
            var axisup = SelectedAxisAsymmetric;

            // This relative filename is the one whose signature is checked. For generated TiBase
            // supports it is the generation source file.
            string filename = GetFilenameOfTheMeshUsedFor(t);

            // Only the two support part types take an orientation sign. The subtype's value
            // replaces the entry's when it is non-zero. Example: entry -1 and subtype 0 give -1,
            // so the mesh is inverted later. Entry -1 and subtype 1 give 1, so it is not inverted.
            int invertLeftOrRightPartType = 0;
            ToothPartTypeCollection leftRight = new ToothPartTypeCollection(ToothPartType.AbutmentSupport, ToothPartType.StockAbutmentSupport);
            if (leftRight.Contains(t))
            {
                invertLeftOrRightPartType = SelectedLibraryEntry.SupportOrientation;
                
                if (SelectedSubtype != null && SelectedSubtype.SupportOrientation != 0)
                    invertLeftOrRightPartType = SelectedSubtype.SupportOrientation;
            }

            // A part type without a configured file yields null. This is checked after the
            // orientation step, which has no side effects.
            if (filename == null || filename == "")
                return null;

            // The expected signature is looked up by the relative filename before the name is
            // turned into a full path.
            string sign = SelectedLibraryEntry.GetFileSignature(filename);
            


            // Relative names are resolved against the entry's folder. Path.Combine returns the
            // second argument unchanged when it is already rooted.
            filename = System.IO.Path.Combine(SelectedLibraryEntry.FullDirectoryName, filename);

            // Part info lives next to the mesh, under the mesh name with the part-info extension
            // appended.
            var partInfoFile = filename + LibraryPartInfo.FileExtension;
                       
            LibraryPartInfo partInfoOfLibrary = null;
            if (System.IO.File.Exists(partInfoFile))
                partInfoOfLibrary = LibraryPartInfo.LoadFromFile(partInfoFile, this);

            // Only an existing part-info file that did not load with a valid, non-recalled
            // signature counts against the part. A missing file does not.
            bool hasInvalidSignatureOnLoadOfTheLibraryPartInfo = partInfoOfLibrary != null && !partInfoOfLibrary.HadValidSignatureOnLoadAndIsNotRecalled;


            // A recalled part info blacklists the library just as the blacklist check does.
            var isLibraryBlacklisted = ImplantLibrary.IsImplantLibraryBlacklisted(this, SelectedLibraryEntry.SoftwareVersionConstraint);
            isLibraryBlacklisted = isLibraryBlacklisted || (partInfoOfLibrary?.IsRecalled == true);

            // Once the prompt round is over, a blacklisted library is refused silently and the
            // blacklist flag is set for the ask method.
            if (isLibraryBlacklisted && _warningDisplayed)
            {
                _isBlacklisted = true;
                return null;
            }

            // The user is informed once. Only when the prompt service returns true are both flags
            // set and the part refused. A false answer lets loading continue to the signature
            // checks.
            if (isLibraryBlacklisted && !_warningDisplayed && LibraryPromptService.InformUserBlacklistedLibraryCannotBeUsed(SelectedLibraryEntry.DisplayInformation))
            {
                _isBlacklisted = true;
                _warningDisplayed = true;
                return null;
            }

            // Any one of five conditions marks the part unsigned: a missing file, no signature in
            // the config, an unsigned entry, a file hash that differs from the signature, or
            // invalid part info. The prompt only appears while no warning has been handled. After
            // that, unsigned parts load without asking, and IsSigned keeps the false set on the
            // first prompt.
            if ((!System.IO.File.Exists(filename) ||
                sign == null ||
                !ImplantLibrary.IsSigned(SelectedLibraryEntry, false) ||
                ImplantHelper.GetResultFromFile(filename) != sign || 
                hasInvalidSignatureOnLoadOfTheLibraryPartInfo) && !this._warningDisplayed)
            {
                IsSigned = false;
                if (Config.ApplicationSettings.ImplantLibraryConsoleWrite)
                    Console.WriteLine("FILE: " + filename + " - " + sign);
            
                // The prompt receives the current use-anyway state, so it can take the user's
                // earlier consent into account.
                bool iWantToUseIt = LibraryPromptService.AskUserIfHeWantsToUseUnsignedLibrary(SelectedLibraryEntry.DisplayInformation, UseAnyWay);

                // When OnlyShowNotificationForUnsignedLibraries is true, _warningDisplayed stays
                // false, so every later unsigned part asks again. Otherwise the first answer
                // covers the rest of the selection.
                _warningDisplayed = !(ImplantLibrary.OnlyShowNotificationForUnsignedLibraries == true);

                // The decline is stored negated. On acceptance the entry is marked use-anyway,
                // which UseAnyWay and the ask method's loop then see.
                _warningDisplayed_doNotUseUnsigned = !iWantToUseIt;

                if (_warningDisplayed_doNotUseUnsigned == false)
                    MarkAsUseAnyWay();
                
                if (!iWantToUseIt)
                    return null;
            }
            else
            {
                if (Config.ApplicationSettings.ImplantLibraryConsoleWrite)
                    Console.WriteLine("FILE-OK: " + filename + " - " + sign);
            }


            // The regulatory check covers only two cases: planning implant meshes while planning
            // mode is on, and abutment supports. The resulting isSupport value is false for the
            // former and true for the latter.
            bool isNewStyleZAImplantLibraryFile = (t == ToothPartType.ImplantForImplantPlanning || t == ToothPartType.ImplantForImplantPlanningPreview) && Config.ApplicationSettings.ImplantPlanningMode;
            bool isNewStyleAbutmentPremillColliderFile = t == ToothPartType.AbutmentSupport;
            if (isNewStyleZAImplantLibraryFile || isNewStyleAbutmentPremillColliderFile)
            {
                bool? isSupport = null;

                if (isNewStyleAbutmentPremillColliderFile)
                    isSupport = true;
                else if (isNewStyleZAImplantLibraryFile)
                    isSupport = false;

                // The software decides which market clearances are required, depending on whether
                // a support or an implant is being loaded.
                var clearanceRequirement = ImplantLibraryRegulatoryClearance.DetermineMarketClearancesRequiredBySoftware(isSupport);

                bool usedToExtractInforegardingAnIncorrectlyConfiguredImplantTypeEntry;
                // The check compares the selection's clearance and unavailability strings with the
                // requirement. It also receives IsSigned and reports the failed requirements and
                // the unavailable markets through out parameters.
                var clearanceFlag = ImplantLibraryRegulatoryClearance.LibraryHasRequiredRegulatoryMarketClearance(clearanceRequirement, this.SelectedRegulatoryClearance, this.SelectedRegulatoryUnavailability, this.IsSigned, out var failedRequirementsIfSignatureIsValid, out var requriementsNotAvailableMarkets_OnlyOfInterestIfNoRequiredValuesAndClearanceFlagIsTrue, out usedToExtractInforegardingAnIncorrectlyConfiguredImplantTypeEntry);

                if (clearanceFlag == false)
                {
                    if (Config.ApplicationSettings.ImplantLibraryConsoleWrite)
                        Console.WriteLine("FILE-RegulatoryClearance-Error:" + filename + " - " + sign);

                        // An unsigned library gets a message saying that clearance needs a valid
                        // signature. A signed library gets a message naming the failed
                        // requirements or, if there are none, the unavailable markets.
                        if (!this.IsSigned)
                        {
                        UIMessagingService.ShowMessageBox(TranslationProvider.StringFormat("ImplantLibraryRegulatoryClearanceRequiresValidSignature.Message", clearanceRequirement, SelectedLibraryEntry.DisplayInformation), TranslationProvider["ImplantLibraryRegulatoryClearanceRequiresValidSignature.Title"]);
                        }
                        else
                        {
                        // Stays null when both lists are empty, and the message is then formatted
                        // with a null argument.
                        string missingOrNotAvailable = null;
                        if (failedRequirementsIfSignatureIsValid.Any())
                            missingOrNotAvailable = TranslationProvider.StringFormat("ImplantLibraryRegulatoryClearanceRequireFailedMissing", string.Join(", ", failedRequirementsIfSignatureIsValid));
                        else if (requriementsNotAvailableMarkets_OnlyOfInterestIfNoRequiredValuesAndClearanceFlagIsTrue.Any())
                            missingOrNotAvailable = TranslationProvider.StringFormat("ImplantLibraryRegulatoryClearanceRequireFailedUnavailable", string.Join(", ", requriementsNotAvailableMarkets_OnlyOfInterestIfNoRequiredValuesAndClearanceFlagIsTrue));

                        UIMessagingService.ShowMessageBox(TranslationProvider.StringFormat("ImplantLibraryRegulatoryClearanceRequireFailed.Message", missingOrNotAvailable, SelectedLibraryEntry.DisplayInformation), TranslationProvider["ImplantLibraryRegulatoryClearanceRequiresValidSignature.Title"]);
                        }

                    // Records that a clearance message was shown and refuses this part. This
                    // happens before the check-only exit, so it also applies in check-only mode.
                    _WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart = true;
                        return null;
                    
                }
            }



            // Check-only mode ends here, after every prompt. That lets the ask method run all
            // checks without a scene or a mesh.
            if (doNotLoadMeshJustCheckSignaturesAndUnimplementedProperties)
                return null;

            
            // Declared outside the try block so the catch can dispose a partially prepared part.
            ToothPart implant = null;
            try
            {                

                // A false result means a DRM mesh could not be unlocked. The user has already been
                // told, so the method just returns null.
                if (!TryAddToothPartToScene(v, t, filename, out implant))
                    return null;
                  
                // A mesh with no triangles is disposed and reported through the exception path
                // below, which shows a message and returns null.
                if (implant.TriangleCount == 0)
                {
                    implant.Dispose();
                    implant = null;
                    throw new Exception("Invalid Implant Mesh (no triangles)");
                }

                // A negative support orientation from the sign computed above flips the mesh's
                // orientation.
                if (invertLeftOrRightPartType < 0) // abutment support
                {
                    implant.InvertMeshOrientation();
                }

                // The file hash is stored now. For supports it is copied below into the
                // ImplantGeometryFileHashSHA mesh data.
                implant.HashFromFileOnLoad_StoreNow(filename);

                // The premill cut applies only to interface parts of selections without an
                // interface, with a positive premill height and a defined usable height limit. NaN
                // values skip it.
                if (t == ToothPartType.AbutmentInterface &&
                    SelectedIsWithInterface == false &&
                    !double.IsNaN(SelectedPremillHeight) && SelectedPremillHeight > 0 &&
                    !double.IsNaN(SelectedPremillUsableHeightLimitFromTop)
                    )
                {
                    // Adds the optional CAD offset from settings. Example: a limit of 2.0 plus an
                    // offset of 0.3 stores 2.3 as the cut height.
                    double useableHeight = SelectedPremillUsableHeightLimitFromTop;
                    if (!double.IsNaN(Config.ApplicationSettings.PremillAbutmentsUsableHeightLimitFromTopAdditionalCADOffset))
                        useableHeight += Config.ApplicationSettings.PremillAbutmentsUsableHeightLimitFromTopAdditionalCADOffset;
                    // Example: a limit of 0 with no offset gives 0, which is not above the
                    // threshold, so no cut is made and no cut data is stored.
                    if (useableHeight > 0.001) //1um
                    {
                        //store the cut by the used premill halfproduct
                        implant.SetMeshData_Double("ImplantAbutmentInterfaceCutByPremillHeightFromTop", useableHeight);

                        // The bounding box is aligned with the occlusal and premill axes. Its
                        // plane at the occlusal side is moved down along the axis by the usable
                        // height limit to get the cut plane.
                        OBox3 bounindBoxO_XYAligned_InterfaceAbutmentPart = implant.GetBoundingBoxO_XY(axis, SelectedPremillAxisAsymmetric);
                        CPlane planeOnTopOfInterfacePart = bounindBoxO_XYAligned_InterfaceAbutmentPart.GetPlane(axis).GetTranslated(-axis * SelectedPremillUsableHeightLimitFromTop );
                        
                        //store the plane used for the cut as a point on the plane
                        implant.SetMeshData_Point("ImplantAbutmentInterfaceCutByPremillHeightFromTopPoint", planeOnTopOfInterfacePart.Point, true);

                        // The same Layer0 label is given to labelling, the cut and hole closing,
                        // so the three steps work on one label.
                        implant.SetFeatureLabels(0, FeatureLabel.Layer0);
                        MeshFactoryDotNet.CutMeshByPlane(implant, planeOnTopOfInterfacePart, true, FeatureLabel.Layer0);
                        implant.CloseHoles(FeatureLabel.Layer0, 0, CloseHoleType.UseAreaOfTriangleAsMinCircleArea_FixTrisItersectingWithBogdingBoxSidePlane, FeatureLabel.Layer0);   
                    }
                }


                // A premill collider must be a valid shell: one or two boundary loops and no
                // voids. Anything else throws, so the catch reports the file and returns null.
                if (t == ToothPartType.AbutmentPremillCollider)
                {
                    int numofopehedges, numbndverts, numOfBoundaries, numofvoids, eulerCharacteristic;

                    MeshFactoryDotNet.Get_OpenEdges_BoundaryPoints_And_EulerCharateristic(implant, out numofopehedges, out numbndverts, out numOfBoundaries, out numofvoids, out eulerCharacteristic);

                    if (implant.TriangleCount == 0 || (numOfBoundaries != 2 && numOfBoundaries != 1) || numofvoids > 0)
                        throw new Exception("Invalid AbutmentPremillCollider in library:" + filename);

                }


                string fileHash = implant.HashFromFileOnLoad;

                // Support meshes carry selection flags as mesh data: 1 or 0 for "with interface",
                // 1 or 0 for "has a premill collider file", the direct-milling CAM keywords, and
                // the file hash.
                if (t == ToothPartType.AbutmentSupport)
                {   
                    implant.SetMeshData_Int("ImplantLibraryEntryWithInterface", SelectedIsWithInterface == true ? 1 : 0);
                    implant.SetMeshData_Int("ImplantLibraryEntryWithPremillAbutment", !string.IsNullOrEmpty(SelectedPremillAbutmentColliderFilename) ? 1 : 0);

                    implant.SetMeshData_String("ImplantLibraryEntryAllowDirectMillingWithoutInterfaceInCAMKeywords", SelectedOEMAllowDirectMillingWithoutInterfaceInCAMKeywords);

                    implant.SetMeshData_String("ImplantGeometryFileHashSHA", fileHash);
                }

                // restore ImplantMatrixOnFileLoad for dms/dcs saving - we take the library coord as reference
                
                implant.SetMeshData_Matrix4("ImplantMatrixOnFileLoad", implant.MatrixToWorld);

                // The screw channel axis is stored only when one is configured at any level.
                if (SelectedAxisScrewChannel != null)
                    implant.SetMeshData_Direction("ImplantSelectedAxisScrewChannelOnLoad", (Vec3)SelectedAxisScrewChannel, true, false);

                // The override matrix is used only when it is given, finite and non-zero. Example:
                // Matrix4.Identity, as passed by TryAddToothPartToScene and
                // LoadImplantPartFromCompatibleImplantConfig, counts as an override, so the
                // normalization below is undone again.
                bool calculateMatrix = overrideConfigurationFiles_AndLoadMeshesWithThisMatrix == null || (overrideConfigurationFiles_AndLoadMeshesWithThisMatrix.Value.isNaN_Or_Infinity || overrideConfigurationFiles_AndLoadMeshesWithThisMatrix.Value.isZero);
                TransformToNormalizedLibraryCoordinateSystem(implant,t, calculateMatrix ==false); 


                // Library matrices were recorded inside
                // TransformToNormalizedLibraryCoordinateSystem. The override is applied after that
                // and is baked into the mesh.
                if (calculateMatrix == false)
                {
                    Matrix4 mtw = overrideConfigurationFiles_AndLoadMeshesWithThisMatrix.Value;

                    // The 3x3 determinant must lie strictly between 0.991 and 1.010, which rejects
                    // scaling and mirroring. Example: 1.0 passes, while -1.0 (a mirror) or 1.02
                    // throws and is reported by the catch.
                    var det = mtw.Det3;
                    if (det <= 0.991 || det >= 1.010)
                        throw new Exception("Invalid Implant Matrix");
                    // The override is multiplied on the right of the current world matrix.
                    implant.MatrixToWorld = implant.MatrixToWorld * mtw;
                    implant.ApplyTransformationToMesh();
                    // The part's occlusal axis is rotated along with the mesh so the axis matches
                    // the new orientation.
                    implant.AxisOcclusal = mtw.MultDirMatrix(axis).GetNormalized(); // update Viewerobject                    
                }
                                

                // update implantmatrixslibrary stuff
                UpdateImplantPerFileProperties(implant, t);


                // Attached only when a part-info file was loaded above. The per-file size update
                // has already run by this point.
                if (partInfoOfLibrary != null)
                    implant.LibraryPartInfo = partInfoOfLibrary;

                // Statistics are recorded only for parts that completed every step.
                implant.RenderMaterial = Config.ColorParams.GetRenderMaterial(t);

                LibraryStatisticsService.RegisterUsedLibrary(SelectedLibraryEntry, implant);

                return implant;
            }
            catch (Exception ex)
            {                
                // Any exception in the try block disposes the partial part, shows the exception
                // text and returns null. Earlier checks and the cache exception are outside this
                // handler.
                implant?.Dispose();
                UIMessagingService.ShowMessageBox($"LoadImplantPart failed for type: {t} file: {filename} err: {ex}");
            }
            return null;
        }


        /// <summary>
        /// For an abutment support that the TiBase service generates with a dynamic screw channel,
        /// and only when the setting allows it, the generation source file is returned instead of
        /// the configured support file. The same condition selects generation in
        /// TryAddToothPartToScene, so the signature check and the load agree on the file.
        /// </summary>
        public string GetFilenameOfTheMeshUsedFor(ToothPartType toothPartType)
        {
            if (   toothPartType == ToothPartType.AbutmentSupport 
                && Config.ApplicationSettings.ImplantLibraryAllowDynamicScrewChannelHoleCutOutInTiBaseSupports 
                && TiBaseLibraryPartGenerationService.RepresentsTiBaseWithDynamicScrewChannelAngulation(this))
            {
                return TiBaseLibraryPartGenerationService.GetGenerationSourceFilename(this);
            }
            else
            {
                return SelectedFileNameForToothpartType(toothPartType);
            }
        }

        

        /// <summary>
        /// Creates the part either by TiBase generation or from the file. Generation loads the
        /// source part through LoadImplantPart with an identity override, so the source goes
        /// through all the same checks and its normalization is undone. The generated support then
        /// replaces it.
        /// </summary>
        private bool TryAddToothPartToScene(Scene scene, ToothPartType toothPartType, string fullFileName, out ToothPart toothPart)
        {
            if (   toothPartType == ToothPartType.AbutmentSupport
                && Config.ApplicationSettings.ImplantLibraryAllowDynamicScrewChannelHoleCutOutInTiBaseSupports 
                && TiBaseLibraryPartGenerationService.RepresentsTiBaseWithDynamicScrewChannelAngulation(this))
            {
                var generationSourcePartType   = TiBaseLibraryPartGenerationService.GetGenerationSourceToothPartType();
                // The recursive call can prompt the user and can return null, in which case
                // generation receives a null source.
                var generationSourceToothPart  = LoadImplantPart(scene, generationSourcePartType, DentalBaseDotNet.Matrix4.Identity);
                var generationData             = TiBaseLibraryPartGenerationService.ExtractGenerationData(this);
                try
                {
                    toothPart = TiBaseLibraryPartGenerationService.GenerateAbutmentSupportWithScrewChannelHoleInDefaultDirection(generationSourceToothPart, false, generationData);
                }
                catch (RetValDotNetException)
                {
                    // The source is disposed on both paths, because generation does not delete it.
                    generationSourceToothPart.Dispose();
                    throw;
                }
                generationSourceToothPart.Dispose();
                return true;
            }
            else
            {
                // The extension test is case-insensitive. Files ending in .drmsdfa need a
                // certificate and take the DRM path.
                if (System.IO.Path.GetExtension(fullFileName).ToLowerInvariant() == ".drmsdfa")
                    return TryAddToothPartWithCertificateToScene(scene, toothPartType, fullFileName, out toothPart);

                // Plain mesh files are loaded by the ToothPart constructor that takes a filename.
                toothPart = new ToothPart(toothPartType, scene, fullFileName);
                return true;
            }
        }

        /// <summary>
        /// Loads a certificate-protected mesh. The library must name its DRM, the static handler
        /// must supply a certificate for the file, and the certificate load must give a non-empty
        /// mesh. Each failure shows a locked-library message and returns false. A missing DRMName
        /// throws, and LoadImplantPart's catch reports that.
        /// </summary>
        private bool TryAddToothPartWithCertificateToScene(Scene scene, ToothPartType toothPartType, string fullFileName, out ToothPart toothPart)
        {
            toothPart = null;
            if (string.IsNullOrEmpty(SelectedLibraryEntry.DRMName))
                throw new Exception("DRMName is not defined in configuration");

            string certificate = null;
            // With no handler registered the certificate stays null, and every protected file is
            // reported as locked.
            if (FindMeshCertificateHandler != null)
                certificate = FindMeshCertificateHandler(SelectedLibraryEntry.DRMName, fullFileName);

            if (string.IsNullOrEmpty(certificate))
            {
                string msg = $"{TranslationProvider["ErrorLibraryIsLocked"]}" +
                    $" : {DisplayInformationDescriptorForSelected}\n" +
                    $" {fullFileName}";
                UIMessagingService.ShowMessageBox(msg);                
                return false;
            }

            toothPart = new ToothPart(toothPartType, scene);
            try
            {
                // A load that reports OK but leaves no vertices is treated as a load failure, so
                // the part is disposed and reported just like other errors.
                RetVal retVal = toothPart.LoadMeshFromFileWithCert(fullFileName, true, false, 0, certificate);
                if (retVal == RetVal.OK && toothPart.VertexCount == 0)
                    retVal = RetVal.COULDNT_LOAD_FILE;
                if (retVal != RetVal.OK)
                    throw new Exception(retVal.ToString());
            }
            catch (Exception ex)
            {
                string msg = $"{TranslationProvider["ErrorLibraryIsLocked"]}" +
                    $": {DisplayInformationDescriptorForSelected}\n" +
                    $" {fullFileName}" +
                    $"\nException: {ex}";
                UIMessagingService.ShowMessageBox(msg);
                toothPart.Dispose();
                return false;
            }

            // Set only after a successful certificate load.
            toothPart.IsAddedToViewer = true;
            return true;
        }

        /// <summary>
        /// One handler shared by every config in the process. The host must register it before
        /// protected meshes can load.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public static FindMeshCertificateDelegate FindMeshCertificateHandler = null;

        /// <summary>
        /// The handler receives the library's DRM name and the full mesh path, and returns the
        /// certificate text. Null or empty means locked.
        /// </summary>
        public delegate string FindMeshCertificateDelegate(string libname, string fname);

        /// <summary>
        /// Every assignment resets all warnings and sets IsSigned back to true, even when the same
        /// entry is assigned again.
        /// </summary>
        public ImplantLibraryEntry SelectedLibraryEntry
        {
            get
            {
                return _selectedLibraryEntry;
            }
            set
            {
                ResetWarnings();
                _selectedLibraryEntry = value;
            }
        }

        /// <summary>
        /// Clears every decision and sets IsSigned to true until the next checks say otherwise.
        /// Called when the entry changes and by the ask method when forced to ask again.
        /// </summary>
        public void ResetWarnings()
        {
            _warningDisplayed = false;
            _warningDisplayed_ImplantLibraryAllowAbutmentUnimplementedProperties = null;
            _warningDisplayed_doNotUseUnsigned = false;
            _WarningDisplayedForFailedClearanceInRegulatoryMarketCaseInLoadImplantPart = null;
            _isBlacklisted = false;
            IsSigned = true;
        }

        /// <summary>
        /// Selects the entry by keyword. The type and subtype come from the given keywords or, when
        /// a keyword is null and autoselect has a value, from the first child whose rotation-lock
        /// setting matches. The return value only reports whether the library keyword resolved. Use
        /// IsSelectionValid to check the rest.
        /// </summary>
        public bool SelectByKeywords(string library, string type, string subtype, bool? autoselectWithOrWithoutRotationLock)
        {
            // The property setter resets the warnings. If the keyword is not found, false is
            // returned and SelectedType and SelectedSubtype keep their previous values.
            SelectedLibraryEntry = ImplantLibrary.GetByKeyword(library);
            if (SelectedLibraryEntry == null)
                return false;

            // With a null type keyword and no autoselect value, SelectedType keeps its previous
            // value.
            if (type != null)
            {
                SelectedType = SelectedLibraryEntry.GetByKeyword(type);
            }
            else if (autoselectWithOrWithoutRotationLock.HasValue && SelectedLibraryEntry.TypeConfig.Count > 0)
            {
                foreach (ImplantTypeConfig typeConfig in SelectedLibraryEntry.TypeConfig)
                {
                    // A type matches on its own value, or, when its value is null, on the entry's
                    // value. Example: wanting true, type A is false and type B is null with the
                    // entry true, so B is chosen.
                    if (typeConfig.IsWithRotationLock == autoselectWithOrWithoutRotationLock ||
                        (!typeConfig.IsWithRotationLock.HasValue && SelectedLibraryEntry.IsWithRotationLock == autoselectWithOrWithoutRotationLock))
                    {
                        SelectedType = typeConfig;
                        break;
                    }
                }
            }

            if (SelectedType != null && subtype != null)
            {
                SelectedSubtype = SelectedType.GetByKeyword(subtype);
            }
            else if (SelectedType != null && autoselectWithOrWithoutRotationLock.HasValue && SelectedType.SubtypeConfig.Count > 0)
            {
                // Subtypes follow the same rule with one more level of inheritance: subtype, then
                // type, then entry. The first match wins.
                foreach (ImplantSubtypeConfig subtypeConfig in SelectedType.SubtypeConfig)
                {
                    if (subtypeConfig.IsWithRotationLock == autoselectWithOrWithoutRotationLock ||
                        (!subtypeConfig.IsWithRotationLock.HasValue && SelectedType.IsWithRotationLock == autoselectWithOrWithoutRotationLock) ||
                        (!subtypeConfig.IsWithRotationLock.HasValue && !SelectedType.IsWithRotationLock.HasValue && SelectedLibraryEntry.IsWithRotationLock == autoselectWithOrWithoutRotationLock))
                    {
                        SelectedSubtype = subtypeConfig;
                        break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A selection is valid when an entry is set, every level that has children has a chosen
        /// child, and the chosen type and subtype point to the chosen entry and type through their
        /// Parent references. A subtype without a type is invalid.
        /// </summary>
        public bool IsSelectionValid()
        {
            if (SelectedLibraryEntry == null)
                return false;
            if (SelectedType == null && SelectedLibraryEntry.HasChilds)
                return false;
            if (SelectedType != null && SelectedSubtype == null && SelectedType.HasChilds)
                return false;
            // Reference equality is used, so a type taken from another instance of the same
            // library fails. RefreshParents can re-link the selected objects.
            if (SelectedType != null && !ReferenceEquals(SelectedType.Parent, SelectedLibraryEntry))
                return false;
            if (SelectedSubtype != null && !ReferenceEquals(SelectedSubtype.Parent, SelectedType))
                return false;
            if (SelectedType == null && SelectedSubtype != null)
                return false;

            return true;
        }

        #region Properties

        /// <summary>
        /// The default comparison also checks the signature.
        /// </summary>
        public bool ConfigurationEquals(ImplantConfig configToCompare)
        {
            return ConfigurationEquals(configToCompare, true);
        }

        /// <summary>
        /// Compares two selections by keyword at every level and optionally by signature. Entries
        /// count as equal when their keywords match or, failing that, when both carry the same
        /// non-empty root keyword from their XML file, as happens for entries rebuilt from their
        /// folder in CheckCacheIsValid.
        /// </summary>
        public bool ConfigurationEquals(ImplantConfig configToCompare, bool alsoCheckSignature)
        {
            // no default config
            if (SelectedLibraryEntry == null)
                return false;
            if (configToCompare == null)
                return false;

            if (configToCompare.SelectedLibraryEntry == null)
                return false;

            // abort check at first sign
            if (SelectedLibraryEntry.Keyword != configToCompare.SelectedLibraryEntry.Keyword)
            {
                // Example: keywords "Lib7" and "Lib7b" with the same root keyword K1 continue to
                // the type check. If either root keyword is empty, they are unequal.
                if (string.IsNullOrEmpty(SelectedLibraryEntry.RootKeywordFromXMLFilePublic) || string.IsNullOrEmpty(configToCompare.SelectedLibraryEntry.RootKeywordFromXMLFilePublic) ||
                    SelectedLibraryEntry.RootKeywordFromXMLFilePublic != configToCompare.SelectedLibraryEntry.RootKeywordFromXMLFilePublic)
                    return false;

            }
            
            
            if (SelectedType == null && configToCompare.SelectedType != null)
                return false;
            if (SelectedType != null && configToCompare.SelectedType == null)
                return false;
            if (SelectedType != null && configToCompare.SelectedType != null)
                if (SelectedType.Keyword != configToCompare.SelectedType.Keyword)
                    return false;
            
            if (SelectedSubtype == null && configToCompare.SelectedSubtype != null)
                return false;
            if (SelectedSubtype != null && configToCompare.SelectedSubtype == null)
                return false;
            if (SelectedSubtype != null && configToCompare.SelectedSubtype != null)
                if (SelectedSubtype.Keyword != configToCompare.SelectedSubtype.Keyword)
                    return false;
            
            // The signature classes must match exactly. Version 1 signatures compare the strings
            // produced by ImplantHelper.UseConfiguration. Other versions compare the sequences
            // from CreateHash and return that result directly.
            if (alsoCheckSignature)
            {
                InfoSignatureBase mineSig = this.SelectedLibraryEntry.RequiredInfoSignature;
                InfoSignatureBase otherSig = configToCompare.SelectedLibraryEntry.RequiredInfoSignature;

                if (mineSig.GetType() != otherSig.GetType())
                    return false;

                if (mineSig is InfoSignatureV1)
                {
                    string foohashMine = ImplantHelper.UseConfiguration(SelectedLibraryEntry);
                    string foohashOther = ImplantHelper.UseConfiguration(configToCompare.SelectedLibraryEntry);


                    if (foohashMine != foohashOther)
                        return false;
                }
                else
                {
                    return mineSig.CreateHash().SequenceEqual(otherSig.CreateHash());
                }
            }
            
            return true;
        }

        /// <summary>
        /// Delegates to the reference coordinate system helper, with this config as source and the
        /// given config as target.
        /// </summary>
        public Matrix4 GetMeshTransformationMatrixToCompatibleConfig(ImplantConfig compatibleConfig)
        {


            return ImplantLibraryReferenceCoordinateSystem.GetMeshTransformationMatrixFromAnImplantConfigToACompatibleConfig(this, compatibleConfig);
        }

        /// <summary>
        /// Engine build thresholds compared with a library's declared minimum engine build.
        /// </summary>
        public const int MinEngineBuildForImplantForImplantPlanningFilenameWithRelaxedRequirements = 6389;
        public const int MinEngineBuildForImplantForImplantPlanningLibraryWithoutImplantPlatformDiameter = 7453;

        /// <summary>
        /// Returns null for a missing selection or for a non-implant library. Otherwise it returns
        /// true only when the entry's version constraint specifies a minimum engine build of at
        /// least 6389. Example: a minimum of 7000 gives true here and false in the 7453 check
        /// below.
        /// </summary>
        public bool? IsImplantForImplantPlanningFilenameWithRelaxedRequirements()
        {
            if (SelectedLibraryEntry == null || SelectedLibraryEntry.LibraryType != ImplantLibraryType.Implant)
                return null;


            
            bool isPlanningLibrary = false;
            // All three Specified flags must be set. A constraint without a minimum engine build
            // gives false.
            if (SelectedLibraryEntry.SoftwareVersionConstraintSpecified && SelectedLibraryEntry.SoftwareVersionConstraint.EngineBuildIntervalSpecified && SelectedLibraryEntry.SoftwareVersionConstraint.EngineBuildInterval.Value.MinEngineBuildSpecified)
                isPlanningLibrary = SelectedLibraryEntry.SoftwareVersionConstraint.EngineBuildInterval.Value.MinEngineBuild >= MinEngineBuildForImplantForImplantPlanningFilenameWithRelaxedRequirements;



            return isPlanningLibrary;
        }

        public bool? IsImplantForImplantPlanningLibraryWithoutImplantPlatformDiameterRequirement()
        {
            if (SelectedLibraryEntry == null || SelectedLibraryEntry.LibraryType != ImplantLibraryType.Implant)
                return null;



            bool isPlanningLibrary = false;
            if (SelectedLibraryEntry.SoftwareVersionConstraintSpecified && SelectedLibraryEntry.SoftwareVersionConstraint.EngineBuildIntervalSpecified && SelectedLibraryEntry.SoftwareVersionConstraint.EngineBuildInterval.Value.MinEngineBuildSpecified)
                isPlanningLibrary = SelectedLibraryEntry.SoftwareVersionConstraint.EngineBuildInterval.Value.MinEngineBuild >= MinEngineBuildForImplantForImplantPlanningLibraryWithoutImplantPlatformDiameter;



            return isPlanningLibrary;
        }

        /// <summary>
        /// Produces debug text for the current selection. The simple form is used when requested or
        /// when CustomerID is not 0. The detailed form lists every property whose name starts or
        /// ends with "Selected". SelectedLibraryEntry must be set for the simple form.
        /// </summary>
        public string GetSelectedValuesAsXmlForDebugging(bool simpleOutput = true)
        {
            if(simpleOutput || Viewer.CustomerID != 0)
            {
                using (var memoryStream = new System.IO.MemoryStream())
                {
                    SelectedLibraryEntry.SerializeObjectToXml(memoryStream);
                    memoryStream.Seek(0, System.IO.SeekOrigin.Begin);
                    var xdoc = System.Xml.Linq.XDocument.Load(memoryStream);

                    // Removes every type and subtype element whose Keyword element differs from
                    // the selected keyword. Example: with types A and B and A selected, B is
                    // removed. With no type selected, the comparison is against "" and every type
                    // with a non-empty keyword is removed.
                    xdoc.XPathSelectElements($"/ImplantLibraryEntry/TypeConfig/ImplantTypeConfig[Keyword!=\"{(SelectedType != null ? SelectedType.Keyword : "")}\"] | /ImplantLibraryEntry/TypeConfig/ImplantTypeConfig/SubtypeConfig/ImplantSubtypeConfig[Keyword!=\"{(SelectedSubtype != null ? SelectedSubtype.Keyword : "")}\"]")
                        .Remove();

                    // The engine build string goes in first as an XML comment, so the text records
                    // which build produced it.
                    xdoc.AddFirst(new System.Xml.Linq.XComment(ErrorReporting.GetMetaData("EngineBuildString")));

                    return xdoc.ToString();
                }
            }


            // The detailed form builds the XML by hand, with one element per matching public
            // property. Getters that throw write their exception message inside the element.
            var selectedData = new StringBuilder();
            string innerEleName = "ImplantConfigSelectedValuesForDebuggingOnly";
            selectedData.AppendLine($"<{innerEleName}>");
            selectedData.Append($"<DentalCADAppEngineBuildString>");
            selectedData.Append(ErrorReporting.GetMetaData("EngineBuildString"));
            selectedData.AppendLine($"</DentalCADAppEngineBuildString>");

            // GetProperties returns public instance and static properties. The name filter below
            // keeps only the ones starting or ending with "Selected".
            var selProps = this.GetType().GetProperties(); //all
            foreach (var prop in selProps)
            {
                string propName = prop.Name;
                if (!propName.StartsWith("Selected") && !propName.EndsWith("Selected"))
                    continue;

                if(propName == "SelectedSubtype")
                {
                    selectedData.Append($"<{propName}>");
                    selectedData.Append(SelectedSubtype != null ? SelectedSubtype.Keyword : "null");
                    selectedData.AppendLine($"</{propName}>");
                    continue;
                }

                if (propName == "SelectedType")
                {
                    selectedData.Append($"<{propName}>");
                    selectedData.Append(SelectedType != null ? SelectedType.Keyword : "null");
                    selectedData.AppendLine($"</{propName}>");
                    continue;
                }

                if (propName == "SelectedLibraryEntry")
                {
                    selectedData.Append($"<{propName}>");
                    selectedData.Append(SelectedLibraryEntry != null ? SelectedLibraryEntry.Keyword : "null");
                    selectedData.AppendLine($"</{propName}>");
                    continue;
                }

                // Skipped because its value is one of the three objects already written above as
                // keywords.
                if (propName == "SelectedSubTypeOrTypeOrLibraryEntry")
                    continue;

                Type t = prop.PropertyType;

                
                selectedData.Append($"<{propName}>");
                try
                {


                    // Indexed properties cannot be read without arguments, so they are noted and
                    // skipped.
                    if (prop.GetIndexParameters().Length > 0)
                    {
                        selectedData.Append("SKIPPED BECAUSE ITS A LIST CURRENTLY NOT SUPPORTED");
                        continue;
                    }
                    object val = prop.GetValue(this);
                    if (val == null)
                        continue;

                    selectedData.Append(DentalConfig.Utils.XmlHelper.SerializeToPlainXmlStringWithoutAnyHeader(val));
                }
                catch(Exception ex)
                {
                    selectedData.Append(ex.Message.ToString());
                }

                selectedData.AppendLine($"</{propName}>");

            
            }
            selectedData.AppendLine($"</{innerEleName}>");



            return selectedData.ToString();

        }

        /// <summary>
        /// Method to emualte renaming of properties, because of XmlSerializer-NameChanges without a major library version upgrade
        /// </summary>
        /// <param name="implantConfigPropertyName">Name of the result property in ImplantConfig</param>
        /// <returns></returns>
        public static string GetCorrespondingFieldNameInIImplantLibraryEntry(string implantConfigPropertyName)
        {
            // Maps a property name such as "SelectedImplantFilename" to the public field
            // "ImplantFilename" on the interface or the entry class. It returns null when the name
            // is blank, is not a public property of this class, does not start with "Selected", or
            // has no matching field. The length test comes before Substring, which would otherwise
            // throw on short names.
            if (string.IsNullOrWhiteSpace(implantConfigPropertyName) ||
                typeof(ImplantConfig).GetProperty(implantConfigPropertyName) == null ||
                implantConfigPropertyName.Length < "Selected".Length ||
                implantConfigPropertyName.Substring(0, "Selected".Length) != "Selected")
                return null;

            var checkName = implantConfigPropertyName.Substring("Selected".Length);
            // The interface is searched before the concrete entry class, and GetField only finds
            // public fields.
            var propIILE = typeof(IImplantLibraryEntry).GetField(checkName) ?? typeof(ImplantLibraryEntry).GetField(checkName);
            if (propIILE == null)
                return null;
            return propIILE.Name;
        }


        /// <summary>
        /// Method to emualte renaming of properties, because of XmlSerializer-NameChanges without a major library version upgrade
        /// </summary>
        /// <param name="implantConfigPropertyName">Name of the result property in ImplantConfig</param>
        /// <returns></returns>
        public static FieldInfo GetCorrespondingFieldInIImplantLibraryEntry(string implantConfigPropertyName)
        {
            // Resolves the FieldInfo with the same interface-then-class order as the name lookup.
            // The exception covers a name that was found by that lookup but cannot be resolved
            // here.
            var foundName = GetCorrespondingFieldNameInIImplantLibraryEntry(implantConfigPropertyName);
            if (foundName == null)
                return null;

            var propIILE = typeof(IImplantLibraryEntry).GetField(foundName);
            if (propIILE != null)
                return propIILE;


            propIILE = typeof(ImplantLibraryEntry).GetField(foundName);
            if (propIILE != null)
                return propIILE;


            throw new Exception($"{foundName} was found by {nameof(GetCorrespondingFieldNameInIImplantLibraryEntry)}, " +
                                $" but could not be handled by {nameof(GetCorrespondingFieldInIImplantLibraryEntry)}");
            
        }



        /// <summary>
        /// A valid selection from a stock abutment library that also names a support file.
        /// </summary>
        public bool IsValidStockAbutmentWithSupport()
        {
            return IsValid
                    && SelectedLibraryEntry.LibraryType == ImplantLibraryType.StockAbutment
                    && !string.IsNullOrWhiteSpace(SelectedStockAbutmentSupportFileName);

        }


        /// <summary>
        /// Signature access is forwarded to the selected entry, so SelectedLibraryEntry must be
        /// set. The Cached variant returns the same value without its own storage.
        /// </summary>
        public IInfoSignature RequiredInfoSignature => SelectedLibraryEntry.RequiredInfoSignature;

        public IInfoSignature RequiredInfoSignatureCached => RequiredInfoSignature;
        public IInfoSignature InfoSignatureByVersion(uint version) => SelectedLibraryEntry.InfoSignatureByVersion(version);
        public IInfoSignature InfoSignatureByType(Type type) => SelectedLibraryEntry.InfoSignatureByType(type);
        

        /// <summary>
        /// Yields the entry's signature for each known signature version, newest version first.
        /// </summary>
        public IEnumerable<IInfoSignature> InfoSignatures => InfoSignatureBase.AllSignatureVersionsOrderedDescending.Select(sig => InfoSignatureByType(sig));

        /// <summary>
        /// The part-info public key comes from the deepest level that specifies one. Without any,
        /// the default key is wrapped with false as its second argument.
        /// </summary>
        public IPartInfoKeyValue SelectedPartInfoPublicKey
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.PartInfoKeyInfoSpecified)
                    return SelectedSubtype.PartInfoKeyInfo;
                if (SelectedType != null && SelectedType.PartInfoKeyInfoSpecified)
                    return SelectedType.PartInfoKeyInfo;
                if (SelectedLibraryEntry.PartInfoKeyInfoSpecified)
                    return SelectedLibraryEntry.PartInfoKeyInfo;

                return new PartInfoKeyValue(LibraryPartInfo.DefaultPartInfoPublicKey, false);
            }
        }

        /// <summary>
        /// The two signature checks differ only in the flag passed to IsSigned, which ignores the
        /// software version constraint in the second.
        /// </summary>
        public bool IsSignedConfig => ImplantLibrary.IsSigned(SelectedLibraryEntry, false);

        public bool IsSignedConfigWhenIgnoringSoftwareVersionConstraint => ImplantLibrary.IsSigned(SelectedLibraryEntry, true);

        /// <summary>
        /// The null checks run before IsSelectionValid.
        /// </summary>
        public bool IsValid => SelectedLibraryEntry != null && SelectedSubTypeOrTypeOrLibraryEntry != null && IsSelectionValid();

        #endregion

        #region implantconnection


        #region implantconnectionhelpers
        /// <param name="overrideByThisMatrix">uitilized to alter implant position and orientation in yet undefined scenarios</param>
        public List<ToothPart> LoadPartsByPassConfiguationFilesAndApplyPositionAxisRotation(Scene scene, Matrix4 overrideByThisMatrix)
        {
            // Loads every implant part of a valid selection with the given override matrix. It
            // runs the ask method first so prompts appear before any mesh loads. Parts that fail
            // to load are skipped, and the list holds only the parts that loaded.
            if (IsSelectionValid() == false)
                return null;

            var partsToLoad = ToothPartTypeCollection.ImplantPartsToLoadFromLibrary;
            // The Contains check keeps the scan adapter from being added twice.
            if(Config.ApplicationSettings.ImplantPositionLoadScanAdapter && !partsToLoad.Contains(ToothPartType.ScanAbutmentGeometry))
            {
                partsToLoad.Add(ToothPartType.ScanAbutmentGeometry);
            }

            var dontContinueLoading = AskUserToLoadSelectedUnsignedImplantLibraryOrLibraryWithUnimplementedProperties(partsToLoad);
            // Only an explicit false stops. True and null both continue with the real loads.
            if (dontContinueLoading == false)
                return null;


            List<ToothPart> addedToothparts = new List<ToothPart>();
            foreach (ToothPartType tp in partsToLoad)
            {
                // Each load repeats the checks, but the flags stored by the ask method answer them
                // without new prompts in the common case.
                var itpart = LoadImplantPart(scene, tp, overrideByThisMatrix);
                if (itpart != null)
                {
                    AdjustLoadedPartDefaultVisibilityIfNeccessary(itpart, fromImplantConfig: true);
                    addedToothparts.Add(itpart);
                }
            }
            return addedToothparts;
        }

        /// <summary>
        /// Hides parts by default according to settings. The scan adapter's visibility follows its
        /// own setting, but only when the part was loaded through this config. When the
        /// hide-colliders setting is on, transition and premill colliders are hidden, and so is the
        /// interface of a selection without an interface if the interface-as-collider option is on.
        /// </summary>
        public void AdjustLoadedPartDefaultVisibilityIfNeccessary(ToothPart ipart, bool fromImplantConfig)
        {
            if (ipart == null)
                return;
            var tpt = ipart.PartType;

            if (fromImplantConfig == true && ipart.PartType == ToothPartType.ScanAbutmentGeometry)
            {
                ipart.Visible = Config.ApplicationSettings.ImplantPositionLoadScanAdapterVisible;
            }

            if (Config.ApplicationSettings.PremillAbutmentsUseColliderHideByDefault)
            {
                if (tpt == ToothPartType.AbutmentImplantTransitionCollider ||
                    tpt == ToothPartType.AbutmentPremillCollider || 
                    (tpt == ToothPartType.AbutmentInterface && 
                     Config.ApplicationSettings.PremillAbutmentUseAbutmentInterfaceCollidersIfPossible && 
                     SelectedIsWithInterface == false)
                    )
                {
                    ipart.Visible = false;
                }
            }
        }



        /// <summary>
        /// Builds "keyword : type : subtype" from keywords only. The entry part is the XML root
        /// keyword when the setting asks for it and it is present. Example: Lib7 with type T1 and
        /// subtype S2 gives "Lib7 : T1 : S2".
        /// </summary>
        public string CAMDescriptorForSelected
        {
            get
            {
                var entry = SelectedLibraryEntry;
                if (entry == null)
                    return null;

                var type = SelectedType;
                var subtype = SelectedSubtype;

                string retval = entry.Keyword;

                if(Config.ApplicationSettings.ImplantLibraryEntryDescriptorUseRootKeywordFromXMLFile && !string.IsNullOrEmpty(entry.RootKeywordFromXMLFilePublic))
                {
                    retval = entry.RootKeywordFromXMLFilePublic;
                }


                // A null keyword falls back to the support filename before the type and subtype
                // are appended.
                if (retval == null) retval = entry.SupportFilename;
                if (type != null) retval += " : " + type.Keyword;
                if (subtype != null) retval += " : " + subtype.Keyword;
                return retval;
            }
        }

        /// <summary>
        /// Builds "Display(keyword) : Display(keyword) : …" for the entry, type and subtype.
        /// Example: "Acme(Lib7) : Narrow(T1)". A null display text becomes empty, giving "(Lib7)".
        /// </summary>
        public string DisplayInformationDescriptorForSelected
        {
            get
            {
                var entry = SelectedLibraryEntry;
                var type = SelectedType;
                var subtype = SelectedSubtype;
                if (entry == null)
                    return null;

                string retval = entry.DisplayInformation == null ? "" : entry.DisplayInformation;
                retval += "(" + entry.Keyword + ")";

                if (retval == null) retval = entry.SupportFilename;
                if (type != null) retval += " : " + (type.DisplayInformation == null ? "" : type.DisplayInformation) + "(" + type.Keyword + ")";
                if (subtype != null) retval += " : " + (subtype.DisplayInformation == null ? "" : subtype.DisplayInformation) + "(" + subtype.Keyword + ")";


                return retval;
            }
        }


        /// <summary>
        /// Uses display texts only, with the given separator. When an entry has no display text its
        /// keyword is used, and when that is null too, its support filename. Example with ":" and
        /// no display texts: "Lib7:T1:S2".
        /// </summary>
        public string DisplayInformationDescriptorForSelectedWithoutKeywordsWithCustomSeparator(string sep = " : ")
        {
            var entry = SelectedLibraryEntry;
            var type = SelectedType;
            var subtype = SelectedSubtype;
            if (entry == null)
                return null;

            string retval = entry.DisplayInformation == null ? (entry.Keyword == null ? entry.SupportFilename : entry.Keyword) : entry.DisplayInformation;

            if (type != null)
                retval += sep + (type.DisplayInformation == null ? (type.Keyword == null ? "" : type.Keyword) : type.DisplayInformation);

            if (subtype != null)
                retval += sep + (subtype.DisplayInformation == null ? (subtype.Keyword == null ? "" : subtype.Keyword) : subtype.DisplayInformation);


            return retval;
        }

        public string DisplayInformationDescriptorForSelectedWithoutKeywords => DisplayInformationDescriptorForSelectedWithoutKeywordsWithCustomSeparator(":");

        public string DisplayInformationDescriptorForSelectedWithoutKeywordsWithLineBreak => DisplayInformationDescriptorForSelectedWithoutKeywordsWithCustomSeparator(Environment.NewLine);

        #endregion

        #region selectedproperties

        /// <summary>
        /// Returns the deepest selected level, which is the object that carries the most specific
        /// values.
        /// </summary>
        public IImplantLibraryEntry SelectedSubTypeOrTypeOrLibraryEntry
        {
            get
            {
                if (SelectedSubtype != null)
                    return SelectedSubtype;
                if (SelectedType != null)
                    return SelectedType;
                if (SelectedLibraryEntry != null)
                    return SelectedLibraryEntry;
                return null;
            }
            // The setter assigns only the level that matches the runtime class. Setting an entry
            // resets the warnings but leaves the type and subtype as they were.
            set
            {
                if (value is ImplantLibraryEntry libraryEntry)
                    SelectedLibraryEntry = libraryEntry;
                if (value is ImplantTypeConfig typeConfig)
                    SelectedType = typeConfig;
                if (value is ImplantSubtypeConfig subtypeConfig)
                    SelectedSubtype = subtypeConfig;
            }
        }

        /// <summary>
        /// Selects the given node together with its ancestors through Parent links, and clears the
        /// levels below it. The entry assignment always runs, so warnings are always reset.
        /// </summary>
        public void SetSelectedRecursive(IImplantLibraryEntry ile)
        {
            if (ile is ImplantLibraryEntry libraryEntry)
            {
                SelectedLibraryEntry = libraryEntry;
                SelectedType = null;
                SelectedSubtype = null;
                return;
            }

            // The type is written before the entry. The entry setter resets warnings but does not
            // touch the type.
            if (ile is ImplantTypeConfig typeConfig)
            {
                SelectedType = typeConfig;
                SelectedLibraryEntry = ile.Parent as ImplantLibraryEntry;
                SelectedSubtype = null;
                return;
            }

            // A subtype whose type has no Parent, or whose Parent is not a type, leaves
            // SelectedType null, and the next line then throws.
            if (ile is ImplantSubtypeConfig subtypeConfig)
            {
                SelectedSubtype = subtypeConfig;
                SelectedType = ile.Parent as ImplantTypeConfig;
                SelectedLibraryEntry = SelectedType.Parent as ImplantLibraryEntry;
            }
        }

        /// <summary>
        /// Every Selected… property below follows one rule: the subtype's value wins, then the
        /// type's, then the entry's. Levels differ in what counts as "unset": null, NaN or a false
        /// Specified flag. The entry is read without a null check unless stated.
        /// </summary>
        public string SelectedGeometryType
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.GeometryType != null)
                    return SelectedSubtype.GeometryType;
                if (SelectedType != null && SelectedType.GeometryType != null)
                    return SelectedType.GeometryType;
                return SelectedLibraryEntry.GeometryType ?? Config.ApplicationSettings.DefaultImplantGeometryType;
            }
        }

        /// <summary>
        /// Unset everywhere means a rotation lock. Example: subtype unset, type false, entry true
        /// gives false.
        /// </summary>
        public bool SelectedIsWithRotationLock
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.IsWithRotationLock.HasValue)
                    return SelectedSubtype.IsWithRotationLock.Value;
                if (SelectedType != null && SelectedType.IsWithRotationLock.HasValue)
                    return SelectedType.IsWithRotationLock.Value;
                return SelectedLibraryEntry.IsWithRotationLock ?? true;
            }
        }

        /// <summary>
        /// Unset everywhere means no interface. This decides the premill cut in LoadImplantPart and
        /// the flags stored on supports.
        /// </summary>
        public bool SelectedIsWithInterface
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.IsWithInterface.HasValue)
                    return SelectedSubtype.IsWithInterface.Value;
                if (SelectedType != null && SelectedType.IsWithInterface.HasValue)
                    return SelectedType.IsWithInterface.Value;
                return SelectedLibraryEntry.IsWithInterface ?? false;
            }
        }

        public double? SelectedAxisScrewChannelMaxUserAngle
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AxisScrewChannelMaxUserAngle.HasValue)
                    return SelectedSubtype.AxisScrewChannelMaxUserAngle;
                if (SelectedType != null && SelectedType.AxisScrewChannelMaxUserAngle.HasValue)
                    return SelectedType.AxisScrewChannelMaxUserAngle;
                return SelectedLibraryEntry.AxisScrewChannelMaxUserAngle;
            }
        }

        public double? SelectedAxisScrewChannelMinUserAngle
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AxisScrewChannelMinUserAngle.HasValue)
                    return SelectedSubtype.AxisScrewChannelMinUserAngle;
                if (SelectedType != null && SelectedType.AxisScrewChannelMinUserAngle.HasValue)
                    return SelectedType.AxisScrewChannelMinUserAngle;
                return SelectedLibraryEntry.AxisScrewChannelMinUserAngle;
            }
        }

        public int? SelectedAngulatedScrewChannelType
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AngulatedScrewChannelTypeSpecified)
                    return SelectedSubtype.AngulatedScrewChannelType;
                if (SelectedType != null && SelectedType.AngulatedScrewChannelTypeSpecified)
                    return SelectedType.AngulatedScrewChannelType;
                return SelectedLibraryEntry.AngulatedScrewChannelType;
            }
        }

        public double? SelectedAngulatedScrewChannelBendPointHeight
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AngulatedScrewChannelBendPointHeightSpecified)
                    return SelectedSubtype.AngulatedScrewChannelBendPointHeight;
                if (SelectedType != null && SelectedType.AngulatedScrewChannelBendPointHeightSpecified)
                    return SelectedType.AngulatedScrewChannelBendPointHeight;
                return SelectedLibraryEntry.AngulatedScrewChannelBendPointHeight;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.AbutmentSupportWithoutScrewChannelHole)]
        public string SelectedClosedSupportFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ClosedSupportFilenameSpecified)
                    return SelectedSubtype.ClosedSupportFilename;
                if (SelectedType != null && SelectedType.ClosedSupportFilenameSpecified)
                    return SelectedType.ClosedSupportFilename;
                return SelectedLibraryEntry.ClosedSupportFilename;
            }
        }

        public double? SelectedAngulatedScrewChannelBendPointRadialPosition
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AngulatedScrewChannelBendPointRadialPositionSpecified)
                    return SelectedSubtype.AngulatedScrewChannelBendPointRadialPosition;
                if (SelectedType != null && SelectedType.AngulatedScrewChannelBendPointRadialPositionSpecified)
                    return SelectedType.AngulatedScrewChannelBendPointRadialPosition;
                return SelectedLibraryEntry.AngulatedScrewChannelBendPointRadialPosition;
            }
        }

        public double? SelectedAngulatedScrewChannelDiameter
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AngulatedScrewChannelDiameterSpecified)
                    return SelectedSubtype.AngulatedScrewChannelDiameter;
                if (SelectedType != null && SelectedType.AngulatedScrewChannelDiameterSpecified)
                    return SelectedType.AngulatedScrewChannelDiameter;
                return SelectedLibraryEntry.AngulatedScrewChannelDiameter;
            }
        }

        /// <summary>
        /// NaN vectors at subtype or type level count as unset. The entry's value is returned as it
        /// is, even if it is NaN or null.
        /// </summary>
        public Vec3? SelectedAxisScrewChannel
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AxisScrewChannel.HasValue && !SelectedSubtype.AxisScrewChannel.Value.isNaN)
                    return SelectedSubtype.AxisScrewChannel;
                if (SelectedType != null && SelectedType.AxisScrewChannel.HasValue && !SelectedType.AxisScrewChannel.Value.isNaN)
                    return SelectedType.AxisScrewChannel;
                return SelectedLibraryEntry.AxisScrewChannel;
            }
        }

        /// <summary>
        /// Unlike the screw channel axis, the entry's asymmetric axis is returned without a NaN
        /// check. The normalization step replaces an unusable axis.
        /// </summary>
        public Vec3 SelectedAxisAsymmetric
        {
            get
            {
                if (SelectedSubtype != null && !SelectedSubtype.AxisAsymmetric.isNaN)
                    return SelectedSubtype.AxisAsymmetric;
                if (SelectedType != null && !SelectedType.AxisAsymmetric.isNaN)
                    return SelectedType.AxisAsymmetric;
                return SelectedLibraryEntry.AxisAsymmetric;
            }
        }

        /// <summary>
        /// The inverse of the reference matrix maps the asymmetric axis into the reference
        /// coordinate system.
        /// </summary>
        public Vec3 SelectedAxisAsymmetricInReferenceCoordinateSystem
        {
            get
            {
                Matrix4 toReference = SelectedMatrixToReferenceCoordinateSystem.Inverse();
                return toReference.MultDirMatrix(SelectedAxisAsymmetric);
            }
        }

        /// <summary>
        /// The offset is in degrees and is turned into radians for the rotation about the occlusal
        /// axis. Example: 90 becomes π/2, a quarter turn.
        /// </summary>
        public Vec3 SelectedRotationMarkerDirectionInSTLCoordinateSystem
        {
            get
            {
                return Matrix4.Rotation(SelectedAxisOcclusal, SelectedRotationMarkerToReferenceOffset / 180.0 * Math.PI).MultDirMatrix(SelectedAxisAsymmetricInReferenceCoordinateSystem);
            }
        }

        /// <summary>
        /// Rotates the asymmetric axis about the occlusal axis by the reference rotation offset,
        /// given in degrees.
        /// </summary>
        public Vec3 SelectedAxisImplantOrientation
        {
            get
            {
                return Matrix4.Rotation(SelectedAxisOcclusal, SelectedReferenceRotationOffset / 180.0 * Math.PI).MultDirMatrix(SelectedAxisAsymmetric);
            }
        }

        /// <summary>
        /// Value throws InvalidOperationException when no secondary connection matrix is configured
        /// at any level, so callers must check SelectedMatrixToSecondaryConnection first.
        /// </summary>
        public Vec3 SelectedSecondaryConnectionAxisImplantOrientation
        {
            get
            {
                return SelectedMatrixToSecondaryConnection.Value.MultDirMatrix(SelectedAxisImplantOrientation);
            }
        }

        public Vec3 SelectedSecondaryConnectionAxisOcclusal
        {
            get
            {
                return SelectedMatrixToSecondaryConnection.Value.MultDirMatrix(SelectedAxisOcclusal);
            }
        }

        /// <summary>
        /// The occlusal axis exists only on the entry, and types and subtypes do not override it.
        /// </summary>
        public Vec3 SelectedAxisOcclusal
        {
            get
            {
                return SelectedLibraryEntry.AxisOcclusal;
            }
        }

        /// <summary>
        /// NaN click centers at subtype or type level count as unset. The normalization step
        /// translates by this point.
        /// </summary>
        public Vec3 SelectedRegistrationClickCenter
        {
            get
            {
                if (SelectedSubtype != null && !SelectedSubtype.RegistrationClickCenter.isNaN)
                    return SelectedSubtype.RegistrationClickCenter;
                if (SelectedType != null && !SelectedType.RegistrationClickCenter.isNaN)
                    return SelectedType.RegistrationClickCenter;
                return SelectedLibraryEntry.RegistrationClickCenter;
            }
        }

        /// <summary>
        /// These strings feed the regulatory clearance check in LoadImplantPart.
        /// </summary>
        public string SelectedRegulatoryClearance
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.RegulatoryClearanceSpecified)
                    return SelectedSubtype.RegulatoryClearance;
                if (SelectedType != null && SelectedType.RegulatoryClearanceSpecified)
                    return SelectedType.RegulatoryClearance;
                return SelectedLibraryEntry.RegulatoryClearance;
            }
        }

        public string SelectedRegulatoryUnavailability
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.RegulatoryUnavailabilitySpecified)
                    return SelectedSubtype.RegulatoryUnavailability;
                if (SelectedType != null && SelectedType.RegulatoryUnavailabilitySpecified)
                    return SelectedType.RegulatoryUnavailability;
                return SelectedLibraryEntry.RegulatoryUnavailability;
            }
        }

        /// <summary>
        /// NaN marks an unset value at subtype and type level.
        /// </summary>
        public double SelectedMinHeight
        {
            get
            {
                if (SelectedSubtype != null && !double.IsNaN(SelectedSubtype.MinHeight))
                    return SelectedSubtype.MinHeight;
                if (SelectedType != null && !double.IsNaN(SelectedType.MinHeight))
                    return SelectedType.MinHeight;
                return SelectedLibraryEntry.MinHeight;
            }
        }

        public double SelectedMinSupportRadiusOffset
        {
            get
            {
                if (SelectedSubtype != null && !double.IsNaN(SelectedSubtype.MinSupportRadiusOffset))
                    return SelectedSubtype.MinSupportRadiusOffset;
                if (SelectedType != null && !double.IsNaN(SelectedType.MinSupportRadiusOffset))
                    return SelectedType.MinSupportRadiusOffset;
                return SelectedLibraryEntry.MinSupportRadiusOffset;
            }
        }

        /// <summary>
        /// The ToothPartType attributes on filename properties are what the static constructor
        /// collects. Adding a part type needs a getter-only property with such an attribute.
        /// </summary>
        [ToothPartTypeAttribute(ToothPartType.Implant)]
        public string SelectedImplantFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantFilename != null)
                    return SelectedSubtype.ImplantFilename;
                if (SelectedType != null && SelectedType.ImplantFilename != null)
                    return SelectedType.ImplantFilename;
                return SelectedLibraryEntry.ImplantFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.ImplantForImplantPlanning)]
        [IsPreviewMesh(ImplantLibraryType.Implant, true)]
        public string SelectedImplantForImplantPlanningFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantForImplantPlanningFilename != null)
                    return SelectedSubtype.ImplantForImplantPlanningFilename;
                if (SelectedType != null && SelectedType.ImplantForImplantPlanningFilename != null)
                    return SelectedType.ImplantForImplantPlanningFilename;
                return SelectedLibraryEntry.ImplantForImplantPlanningFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.ImplantScrew)]
        public string SelectedImplantScrewFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantScrewFilename != null)
                    return SelectedSubtype.ImplantScrewFilename;
                if (SelectedType != null && SelectedType.ImplantScrewFilename != null)
                    return SelectedType.ImplantScrewFilename;
                return SelectedLibraryEntry.ImplantScrewFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.StockAbutment)]
        [IsPreviewMesh(ImplantLibraryType.StockAbutment, true)]
        public string SelectedStockAbutmentFileName
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.StockAbutmentFileName != null)
                    return SelectedSubtype.StockAbutmentFileName;
                if (SelectedType != null && SelectedType.StockAbutmentFileName != null)
                    return SelectedType.StockAbutmentFileName;
                return SelectedLibraryEntry.StockAbutmentFileName;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.StockAbutmentSupport)]
        public string SelectedStockAbutmentSupportFileName
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.StockAbutmentSupportFileName != null)
                    return SelectedSubtype.StockAbutmentSupportFileName;
                if (SelectedType != null && SelectedType.StockAbutmentSupportFileName != null)
                    return SelectedType.StockAbutmentSupportFileName;
                return SelectedLibraryEntry.StockAbutmentSupportFileName;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.StockAbutmentCap)]
        public string SelectedStockAbutmentCapFileName
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.StockAbutmentCapFileNameSpecified)
                    return SelectedSubtype.StockAbutmentCapFileName;
                if (SelectedType != null && SelectedType.StockAbutmentCapFileNameSpecified)
                    return SelectedType.StockAbutmentCapFileName;
                return SelectedLibraryEntry.StockAbutmentCapFileName;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.ModelImplantLabAnalog)]
        [IsPreviewMesh(ImplantLibraryType.ModelAnalogLibrary, true)]
        public string SelectedImplantModelAnalogFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantModelAnalogFilename != null)
                    return SelectedSubtype.ImplantModelAnalogFilename;
                if (SelectedType != null && SelectedType.ImplantModelAnalogFilename != null)
                    return SelectedType.ImplantModelAnalogFilename;
                return SelectedLibraryEntry.ImplantModelAnalogFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.ModelImplantLabAnalogRetention)]
        public string SelectedImplantModelAnalogRetentionFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantModelAnalogRetentionFilenameSpecified)
                    return SelectedSubtype.ImplantModelAnalogRetentionFilename;
                if (SelectedType != null && SelectedType.ImplantModelAnalogRetentionFilenameSpecified)
                    return SelectedType.ImplantModelAnalogRetentionFilename;
                return SelectedLibraryEntry.ImplantModelAnalogRetentionFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.Fixation)]
        [IsPreviewMesh(ImplantLibraryType.Fixation, true)]
        public string SelectedFixationFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.FixationFilenameSpecified)
                    return SelectedSubtype.FixationFilename;
                if (SelectedType != null && SelectedType.FixationFilenameSpecified)
                    return SelectedType.FixationFilename;
                return SelectedLibraryEntry.FixationFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.FixationSupport)]
        public string SelectedFixationSupportFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.FixationSupportFilenameSpecified)
                    return SelectedSubtype.FixationSupportFilename;
                if (SelectedType != null && SelectedType.FixationSupportFilenameSpecified)
                    return SelectedType.FixationSupportFilename;
                return SelectedLibraryEntry.FixationSupportFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.FixationSleeve)]
        public string SelectedFixationSleeveFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.FixationSleeveFilenameSpecified)
                    return SelectedSubtype.FixationSleeveFilename;
                if (SelectedType != null && SelectedType.FixationSleeveFilenameSpecified)
                    return SelectedType.FixationSleeveFilename;
                return SelectedLibraryEntry.FixationSleeveFilename;
            }
        }

        public IImplantLibraryEntry.OrientationSuggestionType? SelectedOrientationSuggestion
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.OrientationSuggestionSpecified)
                    return SelectedSubtype.OrientationSuggestion;
                if (SelectedType != null && SelectedType.OrientationSuggestionSpecified)
                    return SelectedType.OrientationSuggestion;
                return SelectedLibraryEntry.OrientationSuggestion;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.ScanAbutmentComplete)]
        public string SelectedMarkerCompleteFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.MarkerCompleteFilenameSpecified)
                    return SelectedSubtype.MarkerCompleteFilename;
                if (SelectedType != null && SelectedType.MarkerCompleteFilenameSpecified)
                    return SelectedType.MarkerCompleteFilename;
                return SelectedLibraryEntry.MarkerCompleteFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.AbutmentScrew)]
        public string SelectedScrewFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ScrewFilename != null)
                    return SelectedSubtype.ScrewFilename;
                if (SelectedType != null && SelectedType.ScrewFilename != null)
                    return SelectedType.ScrewFilename;
                return SelectedLibraryEntry.ScrewFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.ScanAbutmentGeometry)]
        public string SelectedMarkerFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.MarkerFilename != null)
                    return SelectedSubtype.MarkerFilename;
                if (SelectedType != null && SelectedType.MarkerFilename != null)
                    return SelectedType.MarkerFilename;
                return SelectedLibraryEntry.MarkerFilename;
            }
        }

        /// <summary>
        /// Besides the default support mesh, this file is the default preview for PostAndCore
        /// libraries. Its CADProsthetic mark is not a default and so is ignored.
        /// </summary>
        [ToothPartTypeAttribute(ToothPartType.AbutmentSupport)]
        [IsPreviewMesh(ImplantLibraryType.PostAndCore, true)]
        [IsPreviewMesh(ImplantLibraryType.CADProsthetic, false)]
        public string SelectedSupportFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.SupportFilename != null)
                    return SelectedSubtype.SupportFilename;
                if (SelectedType != null && SelectedType.SupportFilename != null)
                    return SelectedType.SupportFilename;
                return SelectedLibraryEntry.SupportFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.AbutmentInterface)]
        [IsPreviewMesh(ImplantLibraryType.CADProsthetic, true)]
        public string SelectedInterfaceFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.InterfaceFilename != null)
                    return SelectedSubtype.InterfaceFilename;
                if (SelectedType != null && SelectedType.InterfaceFilename != null)
                    return SelectedType.InterfaceFilename;
                return SelectedLibraryEntry.InterfaceFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.AbutmentPremillCollider)]
        [IsPreviewMesh(ImplantLibraryType.CADProsthetic, false)]
        public string SelectedPremillAbutmentColliderFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.PremillAbutmentColliderFilename != null)
                    return SelectedSubtype.PremillAbutmentColliderFilename;
                if (SelectedType != null && SelectedType.PremillAbutmentColliderFilename != null)
                    return SelectedType.PremillAbutmentColliderFilename;
                return SelectedLibraryEntry.PremillAbutmentColliderFilename;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.AbutmentMinThickness)]
        public string SelectedMinimumThicknessFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.MinimumThicknessFilename != null)
                    return SelectedSubtype.MinimumThicknessFilename;
                if (SelectedType != null && SelectedType.MinimumThicknessFilename != null)
                    return SelectedType.MinimumThicknessFilename;
                return SelectedLibraryEntry.MinimumThicknessFilename;
            }
        }

        /// <summary>
        /// The parameter that goes with the minimum thickness file, with NaN as unset.
        /// </summary>
        public double SelectedMinimumThicknessFileContructionParam
        {
            get
            {
                if (SelectedSubtype != null && !double.IsNaN(SelectedSubtype.MinimumThicknessFileConstructionParam))
                    return SelectedSubtype.MinimumThicknessFileConstructionParam;
                if (SelectedType != null && !double.IsNaN(SelectedType.MinimumThicknessFileConstructionParam))
                    return SelectedType.MinimumThicknessFileConstructionParam;
                return SelectedLibraryEntry.MinimumThicknessFileConstructionParam;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.AbutmentImplantTransitionCollider)]
        public string SelectedImplantTransitionColliderFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantTransitionColliderFilename != null)
                    return SelectedSubtype.ImplantTransitionColliderFilename;
                if (SelectedType != null && SelectedType.ImplantTransitionColliderFilename != null)
                    return SelectedType.ImplantTransitionColliderFilename;
                return SelectedLibraryEntry.ImplantTransitionColliderFilename;
            }
        }

        /// <summary>
        /// Checks the entry for null as well. It returns null when no level holds a non-NaN value.
        /// </summary>
        public double? SelectedImplantDrillChannelDiameter
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantDrillChannelDiameter.HasValue && !double.IsNaN(SelectedSubtype.ImplantDrillChannelDiameter.Value))
                    return SelectedSubtype.ImplantDrillChannelDiameter.Value;
                if (SelectedType != null && SelectedType.ImplantDrillChannelDiameter.HasValue && !double.IsNaN(SelectedType.ImplantDrillChannelDiameter.Value))
                    return SelectedType.ImplantDrillChannelDiameter.Value;
                if (SelectedLibraryEntry != null && SelectedLibraryEntry.ImplantDrillChannelDiameter.HasValue && !double.IsNaN(SelectedLibraryEntry.ImplantDrillChannelDiameter.Value))
                    return SelectedLibraryEntry.ImplantDrillChannelDiameter.Value;
                return null;
            }
        }

        /// <summary>
        /// Comes from measurements that UpdateImplantPerFileProperties took from the loaded mesh,
        /// not from the configuration. It is null until a matching part has been loaded with this
        /// config or a clone sharing its dictionaries.
        /// </summary>
        public double? SelectedImplantLengthCalculated
        {
            get
            {
                if (_ImplantLength.HasValue && !double.IsNaN(_ImplantLength.Value))
                    return _ImplantLength;

                // Breaks into an attached debugger when no measurement exists, which makes the
                // situation visible in debug sessions.
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();

                return null;
            }
        }

        /// <summary>
        /// Measured length plus the distance to the reference height, from the same per-file store.
        /// </summary>
        public double? SelectedImplantLengthFromReferenceCalculated
        {
            get
            {
                if (_ImplantLengthFromReference.HasValue && !double.IsNaN(_ImplantLengthFromReference.Value))
                    return _ImplantLengthFromReference;

                return null;
            }
        }

        /// <summary>
        /// The length declared in the configuration, independent of any mesh measurement.
        /// </summary>
        public double? SelectedImplantLengthOfficialForDisplay
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantLength.HasValue && !double.IsNaN(SelectedSubtype.ImplantLength.Value))
                    return SelectedSubtype.ImplantLength.Value;
                if (SelectedType != null && SelectedType.ImplantLength.HasValue && !double.IsNaN(SelectedType.ImplantLength.Value))
                    return SelectedType.ImplantLength.Value;
                if (SelectedLibraryEntry != null && SelectedLibraryEntry.ImplantLength.HasValue && !double.IsNaN(SelectedLibraryEntry.ImplantLength.Value))
                    return SelectedLibraryEntry.ImplantLength.Value;
                return null;
            }
        }

        public double? SelectedImplantDiameterCalculated
        {
            get
            {
                if (_ImplantDiameter.HasValue && !double.IsNaN(_ImplantDiameter.Value))
                    return _ImplantDiameter;

                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();

                return null;
            }
        }

        public double? SelectedImplantBodyDiameterOfficialForDisplay
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantBodyDiameter.HasValue && !double.IsNaN(SelectedSubtype.ImplantBodyDiameter.Value))
                    return SelectedSubtype.ImplantBodyDiameter.Value;
                if (SelectedType != null && SelectedType.ImplantBodyDiameter.HasValue && !double.IsNaN(SelectedType.ImplantBodyDiameter.Value))
                    return SelectedType.ImplantBodyDiameter.Value;
                if (SelectedLibraryEntry != null && SelectedLibraryEntry.ImplantBodyDiameter.HasValue && !double.IsNaN(SelectedLibraryEntry.ImplantBodyDiameter.Value))
                    return SelectedLibraryEntry.ImplantBodyDiameter.Value;
                return null;
            }
        }

        /// <summary>
        /// Platform diameter is searched at all three levels first, and only then the generic
        /// implant diameter. Example: a subtype with only an implant diameter of 4.1 and an entry
        /// with a platform diameter of 3.8 gives 3.8.
        /// </summary>
        public double? SelectedImplantPlatformDiameterOfficialForDisplay
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantPlatformDiameter.HasValue && !double.IsNaN(SelectedSubtype.ImplantPlatformDiameter.Value))
                    return SelectedSubtype.ImplantPlatformDiameter.Value;
                if (SelectedType != null && SelectedType.ImplantPlatformDiameter.HasValue && !double.IsNaN(SelectedType.ImplantPlatformDiameter.Value))
                    return SelectedType.ImplantPlatformDiameter.Value;
                if (SelectedLibraryEntry != null && SelectedLibraryEntry.ImplantPlatformDiameter.HasValue && !double.IsNaN(SelectedLibraryEntry.ImplantPlatformDiameter.Value))
                    return SelectedLibraryEntry.ImplantPlatformDiameter.Value;
                if (SelectedSubtype != null && SelectedSubtype.ImplantDiameter.HasValue && !double.IsNaN(SelectedSubtype.ImplantDiameter.Value))
                    return SelectedSubtype.ImplantDiameter.Value;
                if (SelectedType != null && SelectedType.ImplantDiameter.HasValue && !double.IsNaN(SelectedType.ImplantDiameter.Value))
                    return SelectedType.ImplantDiameter.Value;
                if (SelectedLibraryEntry != null && SelectedLibraryEntry.ImplantDiameter.HasValue && !double.IsNaN(SelectedLibraryEntry.ImplantDiameter.Value))
                    return SelectedLibraryEntry.ImplantDiameter.Value;
                return null;
            }
        }

        /// <summary>
        /// The display diameter is defined as the platform diameter.
        /// </summary>
        public double? SelectedImplantDiameterOfficialForDisplay => SelectedImplantPlatformDiameterOfficialForDisplay;

        /// <summary>
        /// Specified ranges at subtype and type level win, and the entry's range is returned as it
        /// is.
        /// </summary>
        public MinMaxDoubleNullable? SelectedHeightAbutmentLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.HeightAbutmentLimitSpecified)
                    return SelectedSubtype.HeightAbutmentLimit.Value;
                if (SelectedType != null && SelectedType.HeightAbutmentLimitSpecified)
                    return SelectedType.HeightAbutmentLimit.Value;
                return SelectedLibraryEntry.HeightAbutmentLimit;
            }
        }

        public MinMaxDoubleNullable? SelectedHeightAbutmentPostLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.HeightAbutmentPostLimitSpecified)
                    return SelectedSubtype.HeightAbutmentPostLimit.Value;
                if (SelectedType != null && SelectedType.HeightAbutmentPostLimitSpecified)
                    return SelectedType.HeightAbutmentPostLimit.Value;
                return SelectedLibraryEntry.HeightAbutmentPostLimit;
            }
        }

        public MinMaxDoubleNullable? SelectedGingivalMarginDiameterLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.GingivalMarginDiameterLimitSpecified)
                    return SelectedSubtype.GingivalMarginDiameterLimit.Value;
                if (SelectedType != null && SelectedType.GingivalMarginDiameterLimitSpecified)
                    return SelectedType.GingivalMarginDiameterLimit.Value;
                return SelectedLibraryEntry.GingivalMarginDiameterLimit;
            }
        }

        public MinMaxDoubleNullable? SelectedGingivalMarginHeightLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.GingivalMarginHeightLimitSpecified)
                    return SelectedSubtype.GingivalMarginHeightLimit.Value;
                if (SelectedType != null && SelectedType.GingivalMarginHeightLimitSpecified)
                    return SelectedType.GingivalMarginHeightLimit.Value;
                return SelectedLibraryEntry.GingivalMarginHeightLimit;
            }
        }

        /// <summary>
        /// Explicit angulation ranges win at every level. After that, a plain angle limit is turned
        /// into a range with only a maximum. Example: with no ranges and a type AngleLimit of 25,
        /// the result is (null, 25).
        /// </summary>
        public MinMaxDoubleNullable? SelectedAngulationAbutmentLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AngulationAbutmentLimitSpecified)
                    return SelectedSubtype.AngulationAbutmentLimit.Value;
                if (SelectedType != null && SelectedType.AngulationAbutmentLimitSpecified)
                    return SelectedType.AngulationAbutmentLimit.Value;
                if (SelectedLibraryEntry.AngulationAbutmentLimit.HasValue)
                    return SelectedLibraryEntry.AngulationAbutmentLimit.Value;

                if (SelectedSubtype != null && SelectedSubtype.AngleLimit.HasValue && !double.IsNaN(SelectedSubtype.AngleLimit.Value))
                    return new MinMaxDoubleNullable(null, SelectedSubtype.AngleLimit.Value);
                if (SelectedType != null && SelectedType.AngleLimit.HasValue && !double.IsNaN(SelectedType.AngleLimit.Value))
                    return new MinMaxDoubleNullable(null, SelectedType.AngleLimit.Value);
                if (SelectedLibraryEntry != null && SelectedLibraryEntry.AngleLimit.HasValue && !double.IsNaN(SelectedLibraryEntry.AngleLimit.Value))
                    return new MinMaxDoubleNullable(null, SelectedLibraryEntry.AngleLimit.Value);

                return null;
            }
        }

        public MinMaxDoubleNullable? SelectedAngulationAbutmentTaperLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.AngulationAbutmentTaperLimitSpecified)
                    return SelectedSubtype.AngulationAbutmentTaperLimit.Value;
                if (SelectedType != null && SelectedType.AngulationAbutmentTaperLimitSpecified)
                    return SelectedType.AngulationAbutmentTaperLimit.Value;
                return SelectedLibraryEntry.AngulationAbutmentTaperLimit;
            }
        }

        public Vec3 SelectedReferencePointForAbutmentLimits => SelectedReferencePoint;

        /// <summary>
        /// Maps the library reference point into world space using the matrix recorded when the
        /// support was loaded, combined with its current world matrix. An empty support, or a
        /// missing, non-finite or zero load matrix, throws.
        /// </summary>
        public Vec3 CalculateReferencePointForAbutmentLimits(ToothPart abutmentSupport)
        {
            if (abutmentSupport == null || abutmentSupport.VertexCount == 0)
                throw new Exception("Empty abutment support");

            // A missing load matrix becomes Matrix4.Zero, which the next check rejects.
            var mtwf = abutmentSupport.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Zero;
            if (mtwf.isNaN_Or_Infinity || mtwf.isZero)
                throw new Exception("Invalid abutment support ImplantMatrixOnFileLoad");

            mtwf *= abutmentSupport.MatrixToWorld;

            return mtwf * SelectedReferencePointForAbutmentLimits;
        }

        /// <summary>
        /// A comma-separated list of tooth numbers, taken from the deepest level that specifies
        /// one.
        /// </summary>
        public string SelectedRestrictToTeeth
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.RestrictToTeethSpecified)
                    return SelectedSubtype.RestrictToTeeth;
                if (SelectedType != null && SelectedType.RestrictToTeethSpecified)
                    return SelectedType.RestrictToTeeth;
                return SelectedLibraryEntry.RestrictToTeeth;
            }
        }

        /// <summary>
        /// Splits the restriction on commas and keeps the tokens that parse as integers and pass
        /// the tooth-number check. Example: "11, 12,x" gives 11 and 12, assuming both are valid,
        /// because int.TryParse accepts surrounding spaces. Blank input gives an empty list, which
        /// means no restriction.
        /// </summary>
        public IEnumerable<int> SelectedRestrictToTeethList
        {
            get
            {
                List<int> teeth = new List<int>();
                string restrictToTeeth = SelectedRestrictToTeeth;
                if (string.IsNullOrWhiteSpace(restrictToTeeth))
                    return teeth;

                foreach (string toothString in restrictToTeeth.Split(','))
                {
                    if (int.TryParse(toothString, out int toothNumber) && ToothSorter.VALID_TOOTH_NUMBER(toothNumber))
                        teeth.Add(toothNumber);
                }
                return teeth;
            }
        }

        /// <summary>
        /// The ?. with ?? false treats a missing subtype or type as "not specified".
        /// </summary>
        public bool? SelectedIsZygomaticImplant
        {
            get
            {
                if (SelectedSubtype?.IsZygomaticImplantSpecified ?? false)
                    return SelectedSubtype.IsZygomaticImplant;
                if (SelectedType?.IsZygomaticImplantSpecified ?? false)
                    return SelectedType.IsZygomaticImplant;
                return SelectedLibraryEntry.IsZygomaticImplant;
            }
        }

        public MinMaxDoubleNullable? SelectedBridgeLengthLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.BridgeLengthLimitSpecified)
                    return SelectedSubtype.BridgeLengthLimit.Value;
                if (SelectedType != null && SelectedType.BridgeLengthLimitSpecified)
                    return SelectedType.BridgeLengthLimit.Value;
                return SelectedLibraryEntry.BridgeLengthLimit;
            }
        }

        public MinMaxDoubleNullable? SelectedBridgeLengthOverallLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.BridgeLengthOverallLimitSpecified)
                    return SelectedSubtype.BridgeLengthOverallLimit.Value;
                if (SelectedType != null && SelectedType.BridgeLengthOverallLimitSpecified)
                    return SelectedType.BridgeLengthOverallLimit.Value;
                return SelectedLibraryEntry.BridgeLengthOverallLimit;
            }
        }

        public MinMaxDoubleNullable? SelectedBridgeExtensionLengthLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.BridgeExtensionLengthLimitSpecified)
                    return SelectedSubtype.BridgeExtensionLengthLimit.Value;
                if (SelectedType != null && SelectedType.BridgeExtensionLengthLimitSpecified)
                    return SelectedType.BridgeExtensionLengthLimit.Value;
                return SelectedLibraryEntry.BridgeExtensionLengthLimit;
            }
        }

        public MinMaxDoubleNullable? SelectedBridgeExtensionLengthSingleUnitLimit
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.BridgeExtensionLengthSingleUnitLimitSpecified)
                    return SelectedSubtype.BridgeExtensionLengthSingleUnitLimit.Value;
                if (SelectedType != null && SelectedType.BridgeExtensionLengthSingleUnitLimitSpecified)
                    return SelectedType.BridgeExtensionLengthSingleUnitLimit.Value;
                return SelectedLibraryEntry.BridgeExtensionLengthSingleUnitLimit;
            }
        }

        [ToothPartTypeAttribute(ToothPartType.ImplantDummyObject)]
        public string SelectedImplantDummyObjectFilename
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantDummyObjectFilename != null)
                    return SelectedSubtype.ImplantDummyObjectFilename;
                if (SelectedType != null && SelectedType.ImplantDummyObjectFilename != null)
                    return SelectedType.ImplantDummyObjectFilename;
                return SelectedLibraryEntry.ImplantDummyObjectFilename;
            }
        }

        public int? SelectedOEMSpecificAngulatedScrewChannelType
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.OEMSpecificAngulatedScrewChannelTypeSpecified)
                    return SelectedSubtype.OEMSpecificAngulatedScrewChannelType;
                if (SelectedType != null && SelectedType.OEMSpecificAngulatedScrewChannelTypeSpecified)
                    return SelectedType.OEMSpecificAngulatedScrewChannelType;
                return SelectedLibraryEntry.OEMSpecificAngulatedScrewChannelType;
            }
        }

        public int? SelectedOEMSpecificPlatformType
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.OEMSpecificPlatformTypeSpecified)
                    return SelectedSubtype.OEMSpecificPlatformType;
                if (SelectedType != null && SelectedType.OEMSpecificPlatformTypeSpecified)
                    return SelectedType.OEMSpecificPlatformType;
                return SelectedLibraryEntry.OEMSpecificPlatformType;
            }
        }

        public string SelectedOEMAllowDirectMillingWithoutInterfaceInCAMKeywords
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.OEMAllowDirectMillingWithoutInterfaceInCAMKeywordsSpecified)
                    return SelectedSubtype.OEMAllowDirectMillingWithoutInterfaceInCAMKeywords;
                if (SelectedType != null && SelectedType.OEMAllowDirectMillingWithoutInterfaceInCAMKeywordsSpecified)
                    return SelectedType.OEMAllowDirectMillingWithoutInterfaceInCAMKeywords;
                return SelectedLibraryEntry.OEMAllowDirectMillingWithoutInterfaceInCAMKeywords;
            }
        }


        /// <summary>
        /// A null tooth is never allowed.
        /// </summary>
        public bool IsSelectedAllowedForTooth(Tooth t)
        {
            if (t == null)
                return false;


            return IsSelectedAllowedForTooth(t.ToothNumber);
        }
        /// <summary>
        /// An invalid number is rejected. An empty restriction list allows every valid tooth, and
        /// otherwise the number must be in the list.
        /// </summary>
        public bool IsSelectedAllowedForTooth(int tn)
        {
            if (ToothSorter.INVALID_TOOTH_NUMBER(tn))
                return false;


            if (SelectedRestrictToTeethList.Count() == 0)
                return true;

            return SelectedRestrictToTeethList.Contains(tn);
        }

        /// <summary>
        /// Null teeth are dropped before the check, so they neither allow nor block.
        /// </summary>
        public bool IsSelectedAllowedForTeeth(IEnumerable<Tooth> teeth, bool requireOneElseAll)
        {
            if (teeth == null)
                return false;

            return IsSelectedAllowedForTeeth(teeth.Where(t => t != null).Select(t => t.ToothNumber), requireOneElseAll);
        }
        /// <summary>
        /// With requireOneElseAll true, the first allowed tooth returns true. With it false, the
        /// first disallowed tooth returns false. An empty sequence gives false in the first mode
        /// and true in the second.
        /// </summary>
        public bool IsSelectedAllowedForTeeth(IEnumerable<int> teeth, bool requireOneElseAll)
        {
            if (teeth == null)
                return false;


            foreach (int t in teeth)
            {
                bool res = IsSelectedAllowedForTooth(t);

                // require all?
                if (!res && !requireOneElseAll)
                    return false;

                // .. or only one
                if (res && requireOneElseAll)
                    return true;


            }

            // returns true if require all was sucessfull
            return !requireOneElseAll;
        }

        /// <summary>
        /// Checks if a implant library type (-> selected subcategory required)
        /// or implant library entry contains an entry that fulfills the condition
        /// </summary>
        /// <param name="e"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static bool IsOrContainsEntryWithCondition(IImplantLibraryEntry e, Func<ImplantConfig, bool> condition)
        {
            // A temporary config is used so the caller's selection and warning flags are not
            // touched. Only the temporary instance is re-selected while walking the tree.
            ImplantConfig tmpImplantConfigSelectedRestore = new ImplantConfig();
            return IsOrContainsEntryWithCondition(e, tmpImplantConfigSelectedRestore, condition);
        }

        private static bool IsOrContainsEntryWithCondition(IImplantLibraryEntry e, ImplantConfig c, Func<ImplantConfig, bool> condition)
        {
            // Depth-first walk. Each node is selected together with its ancestors, so the
            // condition sees the inherited values of that node. Only leaves are tested, and the
            // walk stops at the first leaf that passes.
            c.SetSelectedRecursive(e);
            
            if (!e.HasChilds)
                return condition(c);
            foreach (IImplantLibraryEntry ine in e.Childs)
            {
                if (IsOrContainsEntryWithCondition(ine, c, condition))
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Starts the walk at the deepest current selection, using a temporary config.
        /// </summary>
        public bool SelectedIsOrContainsEntryWithCondition(Func<ImplantConfig, bool> condition)
        {
            return IsOrContainsEntryWithCondition(SelectedSubTypeOrTypeOrLibraryEntry, condition);
        }

        public string SelectedFileNameForToothpartType(ToothPartType tp)
        {
            return SelectedFileNameForToothpartType(tp, this);
        }

        /// <summary>
        /// Reads the filename property registered for the part type by reflection. An unregistered
        /// type raises a debug assertion when CustomerID is 0 and yields null.
        /// </summary>
        private static string SelectedFileNameForToothpartType(ToothPartType tp, ImplantConfig c)
        {
            if (!_toothPartTypeProperties.TryGetValue(tp, out var property))
            {
                if (global::DentalBaseDotNet.Viewer.CustomerID == 0)
                    System.Diagnostics.Trace.Assert(false, $"{nameof(_toothPartTypeProperties)} in {nameof(ImplantConfig)} doesn't contain an entry for {nameof(ToothPartType)} {tp}. " +
                                                           $"Either {tp} doesn't belong to {nameof(ImplantConfig)} or the filename property hasn't been marked with {nameof(ToothPartTypeAttribute)} yet");
                return null;
            }

            return (string)property.GetValue(c);
        }

        /// <summary>
        /// Uses GetFilenameOfTheMeshUsedFor, so a support generated for a dynamic screw channel
        /// counts as present through its generation source file.
        /// </summary>
        public static bool IsOrContainsEntryWithRequiredParts(IImplantLibraryEntry entry, ToothPartTypeCollection requiredParts)
        {
            return IsOrContainsEntryWithCondition(entry, c =>
            {
                foreach (ToothPartType requiredPart in requiredParts)
                {
                    if (string.IsNullOrWhiteSpace(c.GetFilenameOfTheMeshUsedFor(requiredPart)))
                        return false;
                }
                return true;
            });
        }

        /// <summary>
        /// Unlike the static variant, this uses the configured filename properties only, without
        /// the TiBase generation substitution.
        /// </summary>
        public bool SelectedIsOrContainsEntryWithRequiredParts(ToothPartTypeCollection requiredParts)
        {
            return SelectedIsOrContainsEntryWithCondition(c =>
            {
                foreach (ToothPartType requiredPart in requiredParts)
                {
                    if (string.IsNullOrWhiteSpace(SelectedFileNameForToothpartType(requiredPart, c)))
                        return false;
                }
                return true;
            });
        }
        

        /// <summary>
        /// A stock abutment library without a support file counts as multi-unit.
        /// </summary>
        public bool IsMultiUnitAbutment => SelectedLibraryEntry != null && ( SelectedLibraryEntry.LibraryType == ImplantLibraryType.StockAbutment && string.IsNullOrEmpty(SelectedStockAbutmentSupportFileName));
        #endregion
        #region Selected Properties: Information
        /// <summary>
        /// Returns the list from the deepest level that specifies it, or a new empty list.
        /// </summary>
        public List<string> SelectedImplantConnectionIDs
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantConnectionIDsSpecified)
                    return SelectedSubtype.ImplantConnectionIDs;

                if (SelectedType != null && SelectedType.ImplantConnectionIDsSpecified)
                    return SelectedType.ImplantConnectionIDs;

                if (SelectedLibraryEntry.ImplantConnectionIDsSpecified)
                    return SelectedLibraryEntry.ImplantConnectionIDs;

                return new List<string>();
            }
        }
        /// <summary>
        /// Returns an empty string when no level specifies an ID.
        /// </summary>
        public string SelectedImplantID
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantIDSpecified)
                    return SelectedSubtype.ImplantID;

                if (SelectedType != null && SelectedType.ImplantIDSpecified)
                    return SelectedType.ImplantID;

                if (SelectedLibraryEntry.ImplantIDSpecified)
                    return SelectedLibraryEntry.ImplantID;

                return "";
            }
        }

        public string SelectedImplantCompatibilityID
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ImplantCompatibilityIDSpecified)
                    return SelectedSubtype.ImplantCompatibilityID;

                if (SelectedType != null && SelectedType.ImplantCompatibilityIDSpecified)
                    return SelectedType.ImplantCompatibilityID;

                

                if (SelectedLibraryEntry.ImplantCompatibilityIDSpecified)
                    return SelectedLibraryEntry.ImplantCompatibilityID;

                return "";
            }
        }

        /// <summary>
        /// A blank compatibility ID counts as missing, and the implant ID is used instead.
        /// </summary>
        public string GetCompatibilityIDOrImplantID()
        {
            if (!string.IsNullOrWhiteSpace(SelectedImplantCompatibilityID))
                return SelectedImplantCompatibilityID;

            return SelectedImplantID;
        }


        /// <summary>
        /// Points the selected type and subtype at the selected parents, so the reference checks in
        /// IsSelectionValid hold for this selection.
        /// </summary>
        public void RefreshParents()
        {
            if (this.SelectedType != null)
                this.SelectedType.Parent = this.SelectedLibraryEntry;

            if (this.SelectedSubtype != null)
                this.SelectedSubtype.Parent = this.SelectedType;
        }
        /// <summary>
        /// When set, UpdateImplantPerFileProperties uses it to drive texture coordinates along the
        /// implant axis.
        /// </summary>
        public Double? SelectedBoneHeightOffset 
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.BoneHeightOffsetSpecified)
                    return SelectedSubtype.BoneHeightOffset;
                if (SelectedType != null && SelectedType.BoneHeightOffsetSpecified)
                    return SelectedType.BoneHeightOffset;
                return SelectedLibraryEntry.BoneHeightOffset;
            }
        }
        public List<string> SelectedSecondaryStructureIDs
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.SecondaryConnectionIDsSpecified)
                    return SelectedSubtype.SecondaryConnectionIDs;

                if (SelectedType != null && SelectedType.SecondaryConnectionIDsSpecified)
                    return SelectedType.SecondaryConnectionIDs;

                if (SelectedLibraryEntry.SecondaryConnectionIDsSpecified)
                    return SelectedLibraryEntry.SecondaryConnectionIDs;

                return new List<string>();
            }
        }

        /// <summary>
        /// True when any leaf under the current selection contains a premill.
        /// </summary>
        public bool SelectedContainsEntryWithPremill
        {
            get
            {
                return this.SelectedIsOrContainsEntryWithCondition(c => c.SelectedContainsPremill);
            }
        }

        /// <summary>
        /// A premill exists when the selection has no interface but still names an interface file.
        /// </summary>
        public bool SelectedContainsPremill
        {
            get
            {
                return this.SelectedIsWithInterface == false && 
                       !string.IsNullOrWhiteSpace(this.SelectedInterfaceFilename);
            }
        }

        public Vec3 SelectedPremillAxisAsymmetric
        {
            get
            {
                if (SelectedSubtype != null && !SelectedSubtype.PremillAxisAsymmetric.isNaN)
                    return SelectedSubtype.PremillAxisAsymmetric;
                if (SelectedType != null && !SelectedType.PremillAxisAsymmetric.isNaN)
                    return SelectedType.PremillAxisAsymmetric;
                return SelectedLibraryEntry.PremillAxisAsymmetric;
            }
        }

        public double SelectedPremillHeight
        {
            get
            {
                if (SelectedSubtype != null && !double.IsNaN(SelectedSubtype.PremillHeight))
                    return SelectedSubtype.PremillHeight;
                if (SelectedType != null && !double.IsNaN(SelectedType.PremillHeight))
                    return SelectedType.PremillHeight;
                return SelectedLibraryEntry.PremillHeight;
            }
        }

        /// <summary>
        /// When no level sets a limit but the premill height is positive, the global setting is
        /// used. Example: a premill height of 10 with no limits gives the global value, while a
        /// height of 0 or NaN gives NaN.
        /// </summary>
        public double SelectedPremillUsableHeightLimitFromTop
        {
            get
            {
                if (SelectedSubtype != null && !double.IsNaN(SelectedSubtype.PremillUsableHeightLimitFromTop))
                    return SelectedSubtype.PremillUsableHeightLimitFromTop;
                if (SelectedType != null && !double.IsNaN(SelectedType.PremillUsableHeightLimitFromTop))
                    return SelectedType.PremillUsableHeightLimitFromTop;
                if (SelectedLibraryEntry != null && !double.IsNaN(SelectedLibraryEntry.PremillUsableHeightLimitFromTop))
                    return SelectedLibraryEntry.PremillUsableHeightLimitFromTop;

                if (!double.IsNaN(SelectedPremillHeight) && SelectedPremillHeight>0)
                    return Config.ApplicationSettings.PremillAbutmentsUsableHeightLimitFromTop; // global setting applied here

                return double.NaN;
            }
        }

        /// <summary>
        /// NaN when no level specifies an offset. The reference matrix and
        /// UpdateImplantPerFileProperties use this value.
        /// </summary>
        public double SelectedReferenceHeightOffset
        {
            get
            {   
                if (SelectedSubtype != null && SelectedSubtype.ReferenceHeightOffsetSpecified)
                    return (double)SelectedSubtype.ReferenceHeightOffset;
                if (SelectedType != null && SelectedType.ReferenceHeightOffsetSpecified)
                    return (double)SelectedType.ReferenceHeightOffset;
                if (SelectedLibraryEntry.ReferenceHeightOffsetSpecified)
                    return (double)SelectedLibraryEntry.ReferenceHeightOffset;
                return double.NaN;
            }
        }

        public double? SelectedBoneLevelToCatalogOffset
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.BoneLevelToCatalogOffsetSpecified)
                    return SelectedSubtype.BoneLevelToCatalogOffset;
                if (SelectedType != null && SelectedType.BoneLevelToCatalogOffsetSpecified)
                    return SelectedType.BoneLevelToCatalogOffset;
                return SelectedLibraryEntry.BoneLevelToCatalogOffset;
            }
        }
    
        public string SelectedPreviewIconFilename
        {
            get
            {                
                return SelectedLibraryEntry.PreviewIconFilename;
            }
        }

        public string SelectedPreviewV4IconFilename
        {
            get
            {
                return SelectedLibraryEntry.PreviewV4IconFilename;
            }
        }

        public string SelectedSupplierIconFilename
        {
            get
            {
                return SelectedLibraryEntry.SupplierIconFilename;
            }
        }

        public string SelectedSupplierV4IconFilename
        {
            get
            {
                return SelectedLibraryEntry.SupplierV4IconFilename;
            }
        }

        /// <summary>
        /// The reference point is the origin moved by the inverse reference matrix. An invalid,
        /// zero or identity inverse leaves the origin.
        /// </summary>
        public Vec3 SelectedReferencePoint
        {
            get
            {
                Vec3 zero = Vec3.Zero;
                Matrix4 mtw = SelectedMatrixToReferenceCoordinateSystem.Inverse();
                if (!mtw.isNaN_Or_Infinity && !mtw.isZero && !mtw.isIdentity)
                    zero = mtw * zero;
                return zero;
            }
        }

        /// <summary>
        /// Same mapping as for abutment limits, using the reference point and the implant's
        /// recorded load matrix.
        /// </summary>
        public Vec3 CalculateReferencePointForImplant(ToothPart implant)
        {
            if (implant == null || implant.VertexCount == 0)
                throw new Exception("Empty Implant");

            var mtwf = (Matrix4)(implant.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Zero);
            if (mtwf.isNaN_Or_Infinity || mtwf.isZero)
                throw new Exception("Invalid implant ImplantMatrixOnFileLoad");

            mtwf *= implant.MatrixToWorld;

            return mtwf * SelectedReferencePoint;
        }


        /// <summary>
        /// The explicit cast of the nullable matrix throws when no secondary connection is
        /// configured.
        /// </summary>
        public Vec3 SelectedSecondaryConnectionReferencePoint
        {
            get
            {
                return ((Matrix4)this.SelectedMatrixToSecondaryConnection).Mult(this.SelectedReferencePoint);
            }
        }

        /// <summary>
        /// An angle in degrees. NaN marks "not specified".
        /// </summary>
        public double SelectedReferenceRotationOffset
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ReferenceRotationOffsetSpecified)
                    return (double)SelectedSubtype.ReferenceRotationOffset;
                if (SelectedType != null && SelectedType.ReferenceRotationOffsetSpecified)
                    return (double)SelectedType.ReferenceRotationOffset;
                if (SelectedLibraryEntry.ReferenceRotationOffsetSpecified)
                    return (double)SelectedLibraryEntry.ReferenceRotationOffset;

                return double.NaN;
            }
        }        

        
        public double SelectedRotationMarkerToReferenceOffset
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.RotationMarkerToReferenceOffsetSpecified)
                    return (double)SelectedSubtype.RotationMarkerToReferenceOffset;
                if (SelectedType != null && SelectedType.RotationMarkerToReferenceOffsetSpecified)
                    return (double)SelectedType.RotationMarkerToReferenceOffset;
                if (SelectedLibraryEntry.RotationMarkerToReferenceOffsetSpecified)
                    return (double)SelectedLibraryEntry.RotationMarkerToReferenceOffset;

                return double.NaN;
            }
        }

        /// <summary>
        /// An unspecified color falls back to Color.Empty.
        /// </summary>
        public System.Drawing.Color SelectedReferenceColor
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.ReferenceColorSpecified)
                    return (System.Drawing.Color)SelectedSubtype.ReferenceColor;
                if (SelectedType != null && SelectedType.ReferenceColorSpecified)
                    return (System.Drawing.Color)SelectedType.ReferenceColor;
                return SelectedLibraryEntry.ReferenceColor ?? System.Drawing.Color.Empty;
            }
        }

        public int? SelectedRotationLockCount
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.RotationLockCountSpecified)
                    return (int)SelectedSubtype.RotationLockCount;
                if (SelectedType != null && SelectedType.RotationLockCountSpecified)
                    return (int)SelectedType.RotationLockCount;
                if (SelectedLibraryEntry.RotationLockCountSpecified)
                    return (int)SelectedLibraryEntry.RotationLockCount;

                return null;
            }
        }

        #endregion
        #region Selected Properties: Reference Coordinate System and referrences
        /// <summary>
        /// The matrix is built from the occlusal axis, the reference height offset and the rotation
        /// offset. Either offset may be NaN when unspecified.
        /// </summary>
        public Matrix4 SelectedMatrixToReferenceCoordinateSystem
        {
            get
            {
                return ImplantLibraryReferenceCoordinateSystem.GetMatrixToReferenceCoordinateSystem(this.SelectedAxisOcclusal, this.SelectedReferenceHeightOffset, this.SelectedReferenceRotationOffset);
            }
        }


        /// <summary>
        /// Null when no level specifies a secondary connection. The secondary-connection transform
        /// in normalization happens only when one is set.
        /// </summary>
        public Matrix4? SelectedMatrixToSecondaryConnection
        {
            get
            {
                if (SelectedSubtype != null && SelectedSubtype.MatrixToSecondaryConnectionSpecified)
                    return SelectedSubtype.MatrixToSecondaryConnection;

                if (SelectedType != null && SelectedType.MatrixToSecondaryConnectionSpecified)
                    return SelectedType.MatrixToSecondaryConnection;

                if (SelectedLibraryEntry.MatrixToSecondaryConnectionSpecified)
                    return SelectedLibraryEntry.MatrixToSecondaryConnection;


                return null;
            }
        }
        #endregion

        #region Selected Properties: From new directory configuration style
        /// <summary>
        /// The measured length is looked up by planning implant filename, then implant filename,
        /// then fixation filename. The keys are the relative filenames under which
        /// UpdateImplantPerFileProperties stored the measurements.
        /// </summary>
        private double? _ImplantLength
        {
            get
            {
                double zwlength;
                if (!string.IsNullOrWhiteSpace(SelectedImplantForImplantPlanningFilename) &&
                    _ImplantLengthForFile.TryGetValue(SelectedImplantForImplantPlanningFilename, out zwlength))
                    return zwlength;
                if (!string.IsNullOrWhiteSpace(SelectedImplantFilename) &&
                    _ImplantLengthForFile.TryGetValue(SelectedImplantFilename, out zwlength))
                    return zwlength;

                if (!string.IsNullOrWhiteSpace(SelectedFixationFilename) && _ImplantLengthForFile.TryGetValue(SelectedFixationFilename, out zwlength))
                    return zwlength;

                return null;
            }
        }
        private double? _ImplantLengthFromReference
        {
            get
            {
                // This dictionary is null-checked here because UpdateImplantPerFileProperties
                // recreates the dictionaries when they are null.
                if (_ImplantLengthFromReferenceForFile != null)
                {
                    double zwlength;
                    if (!string.IsNullOrWhiteSpace(SelectedImplantForImplantPlanningFilename) &&
                        _ImplantLengthFromReferenceForFile.TryGetValue(SelectedImplantForImplantPlanningFilename, out zwlength))
                        return zwlength;
                    if (!string.IsNullOrWhiteSpace(SelectedImplantFilename) &&
                        _ImplantLengthFromReferenceForFile.TryGetValue(SelectedImplantFilename, out zwlength))
                        return zwlength;
                }
                return null;
            }
        }

        /// <summary>
        /// Looked up by planning and implant filenames only. Fixation files are not consulted for
        /// diameter.
        /// </summary>
        private double? _ImplantDiameter
        {
            get
            {
                double zwlength;
                if (!string.IsNullOrWhiteSpace(SelectedImplantForImplantPlanningFilename) &&
                    _ImplantDiameterForFile.TryGetValue(SelectedImplantForImplantPlanningFilename, out zwlength))
                    return zwlength;
                if (!string.IsNullOrWhiteSpace(SelectedImplantFilename) &&
                    _ImplantDiameterForFile.TryGetValue(SelectedImplantFilename, out zwlength))
                    return zwlength;
                return null;
            }
        }
        #endregion
        #region SelectedProperties: Properties per file
        /// <summary>
        /// Starts true, is cleared by the load checks and is set back to true by ResetWarnings. The
        /// regulatory check reads it.
        /// </summary>
        public bool IsSigned = true;
        /// <summary>
        /// Measurements keyed by relative mesh filename. They are shared with clones and locked
        /// while being updated.
        /// </summary>
        private IDictionary<String, double> _ImplantLengthForFile = new Dictionary<String, double>();
        private IDictionary<String, double> _ImplantLengthFromReferenceForFile = new Dictionary<string, double>();
        private IDictionary<String, double> _ImplantDiameterForFile = new Dictionary<string, double>();


        /// <summary>
        /// Measures implant, planning implant and fixation meshes and stores the diameter, the
        /// length and the length from the reference height under their relative filename. It also
        /// stores the mesh centre on the object and refreshes planning visuals. Other part types
        /// are ignored.
        /// </summary>
        public void UpdateImplantPerFileProperties(ViewerObject vo, ToothPartType tpt)
        {

            switch (tpt)
            {
                // we restore the ImplantMatrixOnFileLoad on LoadImplantPart(..) -> we need it for handling of abutment
                case ToothPartType.Implant:
                case ToothPartType.ImplantForImplantPlanning: // for ZA library purposes we distinguish,
                case ToothPartType.Fixation:

                    // Recreates a dictionary that is null before it is used as a lock object and a
                    // store.
                    if (_ImplantDiameterForFile == null)
                        _ImplantDiameterForFile = new Dictionary<string, double>();
                    if (_ImplantLengthForFile == null)
                        _ImplantLengthForFile = new Dictionary<string, double>();
                    if (_ImplantLengthFromReferenceForFile == null)
                        _ImplantLengthFromReferenceForFile = new Dictionary<string, double>();

                    // Without a configured filename there is no key, so nothing is measured.
                    string filename = SelectedFileNameForToothpartType(tpt);
                    if (string.IsNullOrWhiteSpace(filename))
                        return;


                    Vec3 axis = this.SelectedLibraryEntry.AxisOcclusal;
                    Vec3 axisAxial = this.SelectedAxisAsymmetric;

                    // Combines the load matrix with the current world matrix, or uses the world
                    // matrix alone when none was recorded. The library axes are mapped through it
                    // into world space.
                    Matrix4 mtwf = (vo.GetMeshData_Matrix4("ImplantMatrixOnFileLoad") ?? Matrix4.Identity) * vo.MatrixToWorld;
                    Vec3 axis2 = mtwf.MultDirMatrix(axis).GetNormalized();

                    Vec3 axis2Asy = mtwf.MultDirMatrix(axisAxial).GetNormalized();



                    // The box is oriented along the world-space occlusal and asymmetric axes, and
                    // then transformed back into library space for the diameter and the
                    // reference-based length.
                    OBox3 bounds = vo.GetBoundingBoxO_XY(axis2, axis2Asy);
                    if (!bounds.IsEmpty)
                    {
                        var boundsOTrans = OBox3.EmptyBox;


                        OBox3 bounds2 = bounds.GetTransformed(mtwf.Inverse());


                        var centerProjectedOnAxis = bounds2.Center;

                        // When the box centre lies off the occlusal axis, a new box is grown from
                        // the centre's projection onto the axis plus the original box. When it
                        // lies on the axis within single precision, the box is used as is.
                        if (!centerProjectedOnAxis.isAlmostEqual_SinglePrecision(axis * bounds2.Center.Dot(axis)))
                        {
                            boundsOTrans.ExtendBy(axis * bounds2.Center.Dot(axis), false);
                            boundsOTrans.ExtendBy(bounds2, true);
                        }
                        else
                        {
                            boundsOTrans = bounds2;
                        }

                        // Half-axis lengths across the axis. The larger one doubled is the
                        // diameter. Example: 2.0 and 1.8 give a diameter of 4.0.
                        var boundsAxis1 = boundsOTrans.GetAxis(axisAxial);
                        var boundsAxis2 = boundsOTrans.GetAxis(axisAxial.Cross(axis));

                        var greaterAxis = boundsAxis1.Length > boundsAxis2.Length ? boundsAxis1 : boundsAxis2;


                        double newWidth = greaterAxis.Length * 2.0;
                        lock (_ImplantDiameterForFile)
                        {

                            double existingWidth;
                            // The first measurement per file is kept. An existing value is
                            // replaced only when it is not positive, which includes NaN because
                            // !(NaN > 0) is true.
                            if (!_ImplantDiameterForFile.TryGetValue(filename, out existingWidth))
                            {
                                _ImplantDiameterForFile.Add(filename, newWidth);
                            } else
                            {
                                //refresh if existing was not valid
                                if(!(existingWidth > 0))
                                {
                                    _ImplantDiameterForFile[filename] = newWidth;
                                }
                            }

                            
                        }

                        lock (_ImplantLengthForFile)
                        {
                        
                            // dont overwrite length info with mesh values from abutment support!!
                            if (!_ImplantLengthForFile.TryGetValue(filename, out double length))
                            {
                                // The length comes from the world-oriented box's third axis,
                                // doubled.
                                _ImplantLengthForFile.Add(filename, bounds.GetAxis(2).GetLength() * 2d);
                            } else
                            {
                                //refresh if existing was not valid
                                if (!(length > 0))
                                {
                                    _ImplantLengthForFile[filename] = bounds.GetAxis(2).GetLength() * 2d;
                                }
                            }
                               
                        }

                        // Full axial extent plus the distance from the box plane to the point at
                        // the reference height on the axis. Example: a half-extent of 5 and a
                        // distance of 1.5 give 11.5.
                        double referenceDistance = bounds2.GetPlane(axis).GetDistance(axis * this.SelectedReferenceHeightOffset);
                        double newLength = bounds2.GetAxis(axis).GetLength() * 2 + referenceDistance ;

                       

                        lock (_ImplantLengthFromReferenceForFile)
                        {
                            if (!_ImplantLengthFromReferenceForFile.TryGetValue(filename, out var oldlength))
                            {
                                _ImplantLengthFromReferenceForFile.Add(SelectedFileNameForToothpartType(tpt), newLength);
                            } 
                            else
                            {
                                //refresh if existing was not valid
                                if (!(oldlength > 0))
                                {
                                    _ImplantLengthFromReferenceForFile[SelectedFileNameForToothpartType(tpt)] = newLength;
                                }
                            }
                               
                        }

                        
                        // The mesh origin mapped by the combined matrix is projected onto the
                        // plane through the box centre across the axis, and stored as the
                        // implant's centre.
                        var meshcenter = new CPlane(axis2, bounds.Center ).projectPoint( mtwf * Vec3.Zero);
                        vo.SetMeshData_Point("ImplantMeshCenter", meshcenter, true);

                        if (this.SelectedBoneHeightOffset != null)
                        {
                            // The bone height offset together with the translation component along
                            // the axis gives the offset of the linear function evaluated into
                            // texture coordinates.
                            MeshFactoryDotNet.EvaluateLinearFunctionalToTextureCoord(vo, axis2, (float)(-(this.SelectedBoneHeightOffset.Value + mtwf.GetRow3(3).Dot(axis2))));
                        }


                        // Planning implants and anchor pins refresh their visuals from the new
                        // data.
                        if (vo is PlanningImplant)
                            (vo as PlanningImplant).UpdateVisualization();
                        if (vo is AnchorPin)
                            (vo as AnchorPin).UpdateVisualization();
                    }

                    break;
            }
        }

        /// <summary>
        /// Moves the mesh into the normalized library frame: the registration click centre goes to
        /// the origin and the occlusal and asymmetric axes become the frame axes. It records
        /// ImplantMatrixLibrary, and for parts above a stock abutment or an angulated implant also
        /// ImplantMatrixSecondary. In temporary mode the main transform is undone afterwards.
        /// </summary>
        private void TransformToNormalizedLibraryCoordinateSystem(ViewerObject vo, ToothPartType t, bool onlyTemporary)
        {
            var axis = SelectedLibraryEntry.AxisOcclusal;
            var axisAxial = SelectedAxisAsymmetric;

            // An unusable occlusal axis falls back to Z.
            if (axis.isNaN_Or_Infinity || axis.isZeroVector)
                axis = Vec3.AxisZ;

            // The asymmetric axis is projected into the plane perpendicular to the occlusal axis
            // and normalized. If nothing usable is left, the plane's first basis vector is used.
            axisAxial = new CPlane(axis, 0).projectVector(axisAxial);
            if (axisAxial.isNaN_Or_Infinity || axisAxial.isZeroVector)
                axisAxial = new CPlane(axis, 0).BasisVector1;
            else
                axisAxial = new CPlane(axis, 0).projectVector(axisAxial).GetNormalized();



            //this order makes SelectedMatrixToReferenceCoordinateSystem work correctly
            Matrix4 tmp = Matrix4.Identity;
            tmp *= Matrix4.Translation(-this.SelectedRegistrationClickCenter);
            tmp *= Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, axisAxial, axis);

            vo.MatrixToWorld *= tmp;
            vo.ApplyTransformationToMesh();
            // The secondary transform applies only when a secondary matrix exists and the part
            // type is listed as loaded above a stock abutment or above an angulated implant, with
            // that stock abutment or planning file configured.
            bool transformToSecondaryConnection = this.SelectedMatrixToSecondaryConnection != null && ( (string.IsNullOrWhiteSpace(this.SelectedStockAbutmentFileName) == false && ToothPartTypeCollection.ImplantPartLoadedAboveStockAbutment.Contains(t)) || (string.IsNullOrWhiteSpace(this.SelectedImplantForImplantPlanningFilename) == false && ToothPartTypeCollection.ImplantPartLoadedAboveAngulatedImplant.Contains(t))); 
            
            
            Matrix4 tmpSecondary = Matrix4.Identity;
            if (transformToSecondaryConnection)
            {
                tmpSecondary = Matrix4.TransformationToCoordinateSystem(Vec3.Zero, axisAxial, axis);
                
                // The secondary transform leaves the library frame, applies the inverse secondary
                // connection and the reference matrix, then returns to the library frame.
                tmpSecondary *= this.SelectedMatrixToSecondaryConnection.Value.Inverse();
                
                tmpSecondary *= this.SelectedMatrixToReferenceCoordinateSystem;
                tmpSecondary *= Matrix4.TransformationFromCoordinateSystem(Vec3.Zero, axisAxial, axis);
                vo.MatrixToWorld *= tmpSecondary;
                vo.ApplyTransformationToMesh();
            }


            // Recorded after the secondary transform, so for those parts the library matrix
            // includes it.
            vo.SetMeshData_Matrix4("ImplantMatrixLibrary", vo.MatrixToWorld);


            // Undoes the secondary transform on the mesh and records the resulting matrix as the
            // secondary one.
            if (transformToSecondaryConnection)
            {
                vo.MatrixToWorld *= tmpSecondary.Inverse();
                vo.ApplyTransformationToMesh();
                vo.SetMeshData_Matrix4("ImplantMatrixSecondary", vo.MatrixToWorld);
            }



            // In temporary mode the main transform is undone as well, leaving the mesh in its
            // original coordinates with the matrices recorded.
            if (onlyTemporary)
            {
                vo.MatrixToWorld *= tmp.Inverse();
                vo.ApplyTransformationToMesh();
            }
        }

        #endregion

        /// <summary>
        /// Loads a part from another, compatible config and aligns it with an existing part of this
        /// config. The existing part must carry ImplantMatrixOnFileLoad, because the explicit cast
        /// throws on null.
        /// </summary>
        public ToothPart LoadImplantPartFromCompatibleImplantConfig(Scene v, ToothPartType t, ImplantConfig compatibleImplantConfigToLoadThePartFrom, 
                                                                    ToothPart existingImplantPartToAlignTheNewPartTo)
        {
            // The identity override makes the library normalization temporary, so the part keeps
            // its file coordinates.
            var part = compatibleImplantConfigToLoadThePartFrom.LoadImplantPart(v, t, Matrix4.Identity);
            
            if (part == null)
                return null;

            // First the compatibility matrix maps into this config's frame, then the existing
            // part's load matrix is applied, and both are baked into the mesh and part axes.
            part.MatrixToWorld *= compatibleImplantConfigToLoadThePartFrom.GetMeshTransformationMatrixToCompatibleConfig(this) * ((Matrix4)existingImplantPartToAlignTheNewPartTo.GetMeshData_Matrix4("ImplantMatrixOnFileLoad"));
            part.ApplyTransformationToMeshAndToothPartAxes();
            // Taking over the existing part's world matrix places the new part exactly where the
            // existing one is.
            part.MatrixToWorld = existingImplantPartToAlignTheNewPartTo.MatrixToWorld;

            return part;
        }

    }
    #endregion

}
