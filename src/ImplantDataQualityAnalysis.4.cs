using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;
using EvreNor.LibraryServices;
using EvreNor.SurgicalGuide;

namespace EvreNor
{
    /// <summary>
    /// Class for performing various tasks related to the implant- and surgical guide library, such as generating checks and reports about the data quality. For instance,
    /// finding broken webdav-links and logging inconsistencies between the sheets in the excel files.
    /// </summary>
    public static partial class ImplantDataQualityAnalysis
    {
        ///<summary>Check the regulatory clearance and creates validation issues if they are missing or inconsistent with eachother.</summary>
        ///<param name="implantConfig">The implant config of a selected 'leaf' (typically the lowest part within the library hierarchy).</param>
        ///<param name="implantConfigIsSigned">A boolean indicating whether the implant config is from a signed library.</param>
        ///<param name="forAbutmentCADOnly">A boolean indicating whether the check is for abutment CAD only, which might require different regulatory clearances.</param>
        public static ValidateResult CheckRegulatoryClearance(ImplantConfig implantConfig, bool implantConfigIsSigned, bool? forAbutmentCADOnly)
        {
            var validateResult = new ValidateResult();

            //If inconsistent values (= both value specified and corresponding unavailable array) then not much is possible. Issue will be generated for this if needed.
            IEnumerable<string> inconsistentFields = ImplantLibraryRegulatoryClearance.FindRegulatoryClearanceInconsistencies(implantConfig.SelectedRegulatoryClearance, implantConfig.SelectedRegulatoryUnavailability);

            //Only verbosity level 1+ are used.
            if (inconsistentFields.Any())
            {
                // This overload uses the Issue constructor without a verbosity level. The
                // ILibraryDataForDentalScene overload below passes Standard explicitly for the
                // same messages.
                validateResult.Issues.Add(new ValidateResult.Issue(implantConfig,
                    ConfigBase.Translation.StringFormat("ValidateResult.RegulatoryClearanceInconsistent", string.Join(", ", inconsistentFields)), ValidateResult.Severity.Error));
            }

            // A null answer from LibraryHasRequiredRegulatoryMarketClearance is treated as
            // "cleared" through `?? true`, so no issue is raised. The signature, missing and
            // unavailable issues below are only produced when the call returns false.
            if (!(ImplantLibraryRegulatoryClearance.LibraryHasRequiredRegulatoryMarketClearance(ImplantLibraryRegulatoryClearance.DetermineMarketClearancesRequiredBySoftware(forAbutmentCADOnly),
                implantConfig.SelectedRegulatoryClearance, implantConfig.SelectedRegulatoryUnavailability, implantConfigIsSigned,
                out var missingClearanceRequiredMarkets, out var unavailableMarkets, out var requiredSignatureMissingOrInvalid) ?? true))
            {
                // Each kind of failure adds its own issue, so a single config can collect up to
                // three clearance errors here, besides the inconsistency error above.
                if (requiredSignatureMissingOrInvalid)
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(implantConfig,
                        ConfigBase.Translation["ValidateResult.RegulatoryClearanceRequiresValidSignature"], ValidateResult.Severity.Error));
                }

                if (missingClearanceRequiredMarkets.Any())
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(implantConfig,
                        ConfigBase.Translation.StringFormat("ValidateResult.RegulatoryClearanceMissing", string.Join(", ", missingClearanceRequiredMarkets)), ValidateResult.Severity.Error));
                }

                if (unavailableMarkets.Any())
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(implantConfig,
                        ConfigBase.Translation.StringFormat("ValidateResult.RegulatoryClearanceUnavailable", string.Join(", ", unavailableMarkets)), ValidateResult.Severity.Error));
                }
            }

            return validateResult;
        }

        ///<summary>Check the regulatory clearance and creates validation issues if they are missing or inconsistent with eachother.</summary>
        ///<param name="libraryEntry">Any entry in a dental scene, eg a sleeve as <c>Sleeve</c> or a drill protocol as <c>DrillProtocol</c> . It does not matter, because the regulatory information is merged (i.e. every entry can hold this info).</param>
        ///<param name="libraryEntryIsSigned">A boolean indicating whether the entry is from a signed library.</param>
        ///<param name="forAbutmentCADOnly">A boolean indicating whether the check is for abutment CAD only, which might require different regulatory clearances.</param>
        public static ValidateResult CheckRegulatoryClearance(ILibraryDataForDentalScene libraryEntry, bool libraryEntryIsSigned, bool? forAbutmentCADOnly)
        {
            var validateResult = new ValidateResult();

            //If inconsistent values (= both value specified and corresponding unavailable array) then not much is possible. Issue will be generated for this if needed.
            IEnumerable<string> inconsistentFields = ImplantLibraryRegulatoryClearance.FindRegulatoryClearanceInconsistencies(libraryEntry.RegulatoryClearance, libraryEntry.RegulatoryUnavailability);

            //Only verbosity level 1+ are used.
            if (inconsistentFields.Any())
            {
                validateResult.Issues.Add(
                    new ValidateResult.Issue(libraryEntry, ConfigBase.Translation.StringFormat("ValidateResult.RegulatoryClearanceInconsistent", string.Join(", ", inconsistentFields)),
                    ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Standard));
            }

            // This is the same rule as in the ImplantConfig overload: a null result from the
            // clearance check counts as passing, and only false produces issues.
            if (!(ImplantLibraryRegulatoryClearance.LibraryHasRequiredRegulatoryMarketClearance(ImplantLibraryRegulatoryClearance.DetermineMarketClearancesRequiredBySoftware(forAbutmentCADOnly),
                libraryEntry.RegulatoryClearance, libraryEntry.RegulatoryUnavailability, libraryEntryIsSigned, out var missingClearanceRequiredMarkets, out var unavailableMarkets, out var requiredSignatureMissingOrInvalid) ?? true))
            {
                if (requiredSignatureMissingOrInvalid)
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(libraryEntry, ConfigBase.Translation["ValidateResult.RegulatoryClearanceRequiresValidSignature"],
                        ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Standard));
                }

                if (missingClearanceRequiredMarkets.Any())
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(libraryEntry, ConfigBase.Translation.StringFormat("ValidateResult.RegulatoryClearanceMissing", string.Join(", ", missingClearanceRequiredMarkets)),
                        ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Standard));
                }

                if (unavailableMarkets.Any())
                {
                    validateResult.Issues.Add(new ValidateResult.Issue(libraryEntry, ConfigBase.Translation.StringFormat("ValidateResult.RegulatoryClearanceUnavailable", string.Join(", ", unavailableMarkets)),
                        ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Standard));
                }
            }

            return validateResult;
        }

        /// <summary>
        /// Checks the regulatory clearances of all library entries in the provided source.
        /// </summary>
        /// <param name="source">The source of the ILibraryEntryWithSignature.</param>
        /// <param name="isSignedConfig">A boolean indicating whether the implant config is from a signed library.</param>
        /// <param name="forAbutmentCADOnly">A boolean indicating whether the check is for abutment CAD only, which might require different regulatory clearances.</param>
        public static ValidateResult CheckAllRegulatoryClearances(ILibraryEntryWithSignature source, bool isSignedConfig, bool? forAbutmentCADOnly)
        {
            var validateResult = new ValidateResult();

            // Each generic entry type is loaded and built independently. It is rebuilt from the
            // source file info on every call, so the cost grows with the number of entry types.
            foreach (var entryType in source.GenericLibraryEntryTypes)
            {
                var type = typeof(GenericLibraryEntry<>).MakeGenericType(entryType);
                // GenericLibraryEntry<T> is constructed with the library type string as its only
                // constructor argument. The `as` cast yields null if the type does not implement
                // IConfigWithPartInfo. The build helper turns that null into a failed result.
                var config = Activator.CreateInstance(type, source.ImplantLibraryTypeString) as IConfigWithPartInfo;

                // LoadFromMemory reports success as a bool. Entry types that fail to load are
                // skipped without an issue.
                if ((bool)_reflectionCache.GetMethod(type, nameof(GenericLibraryEntry<IConfigWithPartInfo>.LoadFromMemory), BindingFlags.Instance | BindingFlags.Public).Invoke(config, new object[] { source.LoadedFromFileInfo }))
                {

                    var libraryResult = BuildLibraryByReflectionAndIgnoreDuplicates(config, entryType);

                    if (!libraryResult.Success)
                    {
                        // The build error is reported at Verbose level with the trailing flag set.
                        var buildLibraryIssue = new ValidateResult.Issue(source, libraryResult.GetErrorMessage(), ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Verbose, true);
                        validateResult.Issues.Add(buildLibraryIssue);
                        // The first failed build stops the whole check. Issues already collected
                        // for earlier entry types are returned, and later entry types are not
                        // examined.
                        return validateResult;
                    }

                    foreach (var obj in libraryResult.Result)
                    {
                        // `+=` merges the per-entry results into the accumulated one. Each built
                        // object is cast to ILibraryDataForDentalScene and checked with the
                        // library-wide signed flag.
                        validateResult += ImplantDataQualityAnalysis.CheckRegulatoryClearance(obj as ILibraryDataForDentalScene, isSignedConfig, forAbutmentCADOnly);
                    }
                }
            }

            return validateResult;
        }


        /// <summary>
        /// Collects the viewer object filenames of a library entry together with the type of the entry they are used in.
        /// </summary>
        /// <param name="libraryEntry">The library entry whose viewer object filenames are collected.</param>
        /// <param name="viewerObjectFilenamesWithTypesTheyAreUsedIn">A dictionary containing the viewer object filenames and the types they are used in, which is extended.</param>
        public static void CollectViewerObjectFilenamesFromALibraryEntryWithTypesTheyAreUsedIn(ILibraryDataForDentalScene libraryEntry, ref Dictionary<string, HashSet<Type>> viewerObjectFilenamesWithTypesTheyAreUsedIn)
        {
            // This collects filenames recursively from the entry's viewer objects. Each filename
            // is recorded once per entry type, not once per occurrence.
            List<string> viewerObjectFilenames = ViewerObjectAttribute.FilenamesForViewerObjectsRecursive(libraryEntry, false, true);
            Type type = libraryEntry.GetType();

            foreach (var filename in viewerObjectFilenames)
            {
                // Keys are lower-cased invariantly, so filenames that differ only in letter case
                // count as the same file. For example, "Drill.stl" and "drill.STL" share one key.
                var filenameLowerInvariant = filename.ToLowerInvariant();

                // A set is created the first time a filename is seen. Every key therefore maps to
                // a set with at least one type.
                if (!viewerObjectFilenamesWithTypesTheyAreUsedIn.ContainsKey(filenameLowerInvariant))
                {
                    viewerObjectFilenamesWithTypesTheyAreUsedIn.Add(filenameLowerInvariant, new HashSet<Type>());
                }

                // The set is keyed by the runtime type. The same filename used by many entries of
                // one type still leaves a count of one.
                viewerObjectFilenamesWithTypesTheyAreUsedIn[filenameLowerInvariant].Add(type);
            }
        }


        /// <summary>
        /// Adds issues to the validation result if shared viewer object names between different types are detected.
        /// </summary>
        /// <param name="displayInformationForSelected">Display of selected Library entry just used for issue reporting.</param>
        /// <param name="viewerObjectFilenamesWithTypesTheyAreUsedIn">A dictionary containing the viewer object filenames and the types they are used in.</param>
        /// <param name="validateResult">The validation result to which the issues should be added.</param>
        public static void AddIssuesRelatedToViewerObjectFilenamesSharedBetweenTypes(string displayInformationForSelected, Dictionary<string, HashSet<Type>> viewerObjectFilenamesWithTypesTheyAreUsedIn, ref ValidateResult validateResult)
        {
            // Only the text before the first ':' is used as the display prefix. If there is no
            // colon, the whole trimmed string is kept.
            string displayInformation = displayInformationForSelected.Split(':').First().Trim();
            // iterate over viewerObjectFilenamesWithTypesTheyAreUsedIn and add issues if viewerObjectFilenamesWithTypesTheyAreUsedIn[name].Count > 1
            foreach (var kvp in viewerObjectFilenamesWithTypesTheyAreUsedIn)
            {
                // Sets are never empty (see the collector), so "!= 1" means the file is used by
                // two or more entry types. A file used twice by the same type is not reported.
                if (kvp.Value.Count != 1)
                {
                    var viewerObjectFilename = kvp.Key;
                    // Type names are translated through the "<TypeName>.ViewerObject" key. The
                    // message lists every type sharing the file.
                    var typesWithViewerObjectFilename = string.Join(", ", kvp.Value.Select(type => ConfigBase.Translation[type.Name + ".ViewerObject"]));
                    var issue = new ValidateResult.Issue(displayInformation, viewerObjectFilename, ConfigBase.Translation.StringFormat("ValidateResult.ViewerObjectSharedBetweenTypes", typesWithViewerObjectFilename));
                    validateResult.Issues.Add(issue);
                }
            }
        }

        /// <summary>
        /// Checks all library entries for viewer object filenames shared between different types in the provided source.
        /// </summary>
        /// <param name="anyEntry">Any entry of ILibraryEntryWithSignature type, eg a drill protocol as <c>DrillProtocol</c> . It does not matter, because all available information will be processed.</param>
        public static ValidateResult CheckAllEntriesForViewerObjectFilenamesSharedBetweenTypes(ILibraryDataForDentalScene anyEntry)
        {
            // All entry types are gathered into one dictionary before any issue is added. Sharing
            // can only be detected across the complete set of types.
            var validateResult = new ValidateResult();

            // this will be filled with all viewer object filenames and the types they are used in
            var viewerObjectFilenamesWithTypesTheyAreUsedIn = new Dictionary<string, HashSet<Type>>();

            // go over all library entries in the provided source and collect viewer object filenames and the types they are used in
            foreach (var entryType in anyEntry.GenericLibraryEntryTypes)
            {
                var type = typeof(GenericLibraryEntry<>).MakeGenericType(entryType);
                var config = Activator.CreateInstance(type, anyEntry.ImplantLibraryTypeString) as IConfigWithPartInfo;

                if ((bool)_reflectionCache.GetMethod(type, nameof(GenericLibraryEntry<IConfigWithPartInfo>.LoadFromMemory), BindingFlags.Instance | BindingFlags.Public).Invoke(config, new object[] { anyEntry.LoadedFromFileInfo }))
                {
                    var libraryResult = BuildLibraryByReflectionAndIgnoreDuplicates(config, entryType);

                    if (!libraryResult.Success)
                    {
                        var buildLibraryIssue = new ValidateResult.Issue(anyEntry, libraryResult.GetErrorMessage(), ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Verbose, true);
                        validateResult.Issues.Add(buildLibraryIssue);
                        // As in CheckAllRegulatoryClearances, a build failure returns at once. No
                        // shared-filename issues are reported, even for types already collected.
                        return validateResult;
                    }

                    foreach (var obj in libraryResult.Result)
                    {
                        ImplantDataQualityAnalysis.CollectViewerObjectFilenamesFromALibraryEntryWithTypesTheyAreUsedIn(obj as ILibraryDataForDentalScene, ref viewerObjectFilenamesWithTypesTheyAreUsedIn);
                    }
                }
            }

            // This runs only once every entry type has been collected, which is why it sits
            // outside the loop.
            ImplantDataQualityAnalysis.AddIssuesRelatedToViewerObjectFilenamesSharedBetweenTypes(anyEntry.DisplayInformationDescriptorForSelectedWithoutKeywords, viewerObjectFilenamesWithTypesTheyAreUsedIn, ref validateResult);

            return validateResult;
        }

        /// <summary>
        /// This builds the full library list for one entry type via reflection. Any exception
        /// thrown inside is returned as a failed result rather than propagated.
        /// </summary>
        private static OpResult<IEnumerable<object>> BuildLibraryByReflectionAndIgnoreDuplicates(IConfigWithPartInfo config, Type type)
        {
            if (config == null)
            {
                return OpResult.FromError<IEnumerable<object>>(new ArgumentNullException(nameof(config), "BuildLibraryByReflectionAndIgnoreDuplicates was called with a null argument"));
            }

            var entryType = typeof(GenericLibraryEntry<>).MakeGenericType(type);

            IEnumerable<object> libraryResult = null;
            try
            {
                // BuildLibrary is invoked on the Root entry, not on the loaded config itself, so
                // the whole tree below the root is built.
                var rootConfig = _reflectionCache.GetProperty(entryType, nameof(GenericLibraryEntry<IConfigWithPartInfo>.Root), BindingFlags.Instance | BindingFlags.Public).GetValue(config) as IConfigWithPartInfo;
                // This is a typed List<T> for the entry type. The two empty string sets are
                // created fresh on every call, so nothing is shared between builds of different
                // types.
                var libraryListDefault = Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                //Automatically checks for consistency here. Build the library and repair data inside.
                //No other validations like present image info and download links are made here since it's run each time the config changes.
                var arguments = new object[] { libraryListDefault, new HashSet<string>(), new HashSet<string>(), _reflectionCache };

                //The cast to IEnumerable is a 'hack' to avoid having to deal with which list that is actually created, eg a List<DrillProtocol> that can't be cast to IEnumerable<ILibraryDataForDentalScene> without a lot of ceremony in reflection.
                //Using IEnumerable means we can handle both list, enumerables and other cases.
                libraryResult = _reflectionCache.GetMethod(entryType, nameof(GenericLibraryEntry<IConfigWithPartInfo>.BuildLibrary), BindingFlags.Instance | BindingFlags.Public).Invoke(rootConfig, arguments) as IEnumerable<object>;
            }
            catch (Exception ex)
            {
                return OpResult.FromError<IEnumerable<object>>(ex);
            }

            return OpResult.FromSuccess<IEnumerable<object>>(libraryResult);
        }

        /// <summary>Check whether the current ConnectionIDs refer to existing ones in the library file.</summary>
        public static ValidateResult CheckIfConnectionIDsReferToExistingOnes(ImplantConfig implantConfig, ValidateResult.VerbosityLevel verbosityLevel, HashSet<string> existingConnectionIDs)
        {
            var validateResult = new ValidateResult();
            var severity = ValidateResult.Severity.Error;
            // At Standard verbosity or lower, unknown connection IDs are downgraded from errors to
            // warnings.
            if (verbosityLevel <= ValidateResult.VerbosityLevel.Standard) { severity = ValidateResult.Severity.Warning; }

            foreach (var connectionID in implantConfig.SelectedImplantConnectionIDs)
            {
                // The lookup is an exact match against the given set, so its comparer decides
                // whether case matters. Each missing ID gets its own issue.
                if (!existingConnectionIDs.Contains(connectionID))
                {
                    string description_StringTemplate = ConfigBase.Translation.StringFormat("ValidateResult.ConnectionIDDoesNotExist", connectionID);
                    validateResult.Issues.Add(new(implantConfig, description_StringTemplate, severity));
                }
            }

            return validateResult;
        }

        /// <summary>Find the entries with duplicate keywords. Children of child will also be examined and search recursively through the library.</summary>
        public static List<IImplantLibraryEntry> FindEntriesWithDuplicateKeyword(ImplantConfig implantConfig)
        {
            List<IImplantLibraryEntry> entriesWithDuplicateKeyword = new List<IImplantLibraryEntry>();

            FindEntriesWithDuplicateKeyword(implantConfig._selectedLibraryEntry, ref entriesWithDuplicateKeyword);

            return entriesWithDuplicateKeyword;
        }

        /// <summary>Find the entries with duplicate keywords. Children of child will also be examined and search recursively through the library.</summary>
        private static void FindEntriesWithDuplicateKeyword(IImplantLibraryEntry parentEntry, ref List<IImplantLibraryEntry> entriesWithDuplicateKeyword)
        {
            //Find keywords that are used more than once among the direct children
            var duplicateKeywordHashSet = FindDuplicateKeywords(parentEntry);

            // Duplicates are judged only among the direct children of one parent. The same keyword
            // under different parents is not flagged. Recursion applies this rule to every level
            // of the tree.
            foreach (IImplantLibraryEntry child in parentEntry.Childs)
            {
                //Check each child and see if its keyword is in the hash set
                if (duplicateKeywordHashSet.Contains(child.Keyword))
                {
                    // Every sibling with a duplicated keyword is added, including the first
                    // occurrence. Two children sharing "20" both end up in the list.
                    entriesWithDuplicateKeyword.Add(child);
                }

                if (child.HasChilds)
                {
                    //Do the same for all children of this child.
                    FindEntriesWithDuplicateKeyword(child, ref entriesWithDuplicateKeyword);
                }
            }
        }

        /// <summary>Find keywords that are used more than once. For example "20" might be used in two different branches.</summary>
        private static HashSet<string> FindDuplicateKeywords(IImplantLibraryEntry parentEntry)
        {
            //Create a hash set that can do incredibly fast lookups. In the first foreach loop, add a keyword if it is already in the hash set, otherwise not. The returned operation will tell us if it succeeded.
            HashSet<string> uniqueKeyword = new HashSet<string>();

            //Have second hashset to keep track of keywords that are stored in both of the unique keywords hashset.
            HashSet<string> duplicateKeywordHashSet = new HashSet<string>();

            foreach (IImplantLibraryEntry child in parentEntry.Childs)
            {
                // HashSet.Add returns false for a keyword already seen. A keyword used three times
                // is still stored only once in the duplicate set.
                if (uniqueKeyword.Add(child.Keyword) == false)
                {
                    duplicateKeywordHashSet.Add(child.Keyword);
                }
            }

            return duplicateKeywordHashSet;
        }

        /// <summary>Check if the selected keyword is not used more than once in that branch. With the exception for empty leaf nodes, these are allowed.</summary>
        public static ValidateResult CheckIfKeywordDuplicate(IImplantLibraryEntry entry, List<IImplantLibraryEntry> entriesWithDuplicateKeyword)
        {
            // A fresh ImplantConfig is selected down to this entry only so the issue can carry its
            // CAM descriptor and context.
            ImplantConfig implantConfig = new ImplantConfig();
            implantConfig.SetSelectedRecursive(entry);

            // Root entries (ImplantLibraryEntry) are never reported as duplicates, even if they
            // appear in the list.
            if (entriesWithDuplicateKeyword.Contains(entry) && !(entry is ImplantLibraryEntry))
            {//FAIL duplicated key word in same file
                List<ValidateResult.Issue> issues = new List<ValidateResult.Issue>();
                issues.Add(new(implantConfig, ConfigBase.Translation.StringFormat("ValidateResult.DuplicateKeywordCombination", implantConfig.CAMDescriptorForSelected), ValidateResult.Severity.Error));
                return new ValidateResult(issues);
            }
            else
            {//PASS
                return new ValidateResult();
            }
        }

        /// <summary>Check if the keyword for the currently selected implant entry is valid. For example, detect non-ASCI characters.</summary>
        public static ValidateResult CheckIfKeywordValid(IImplantLibraryEntry entry)
        {
            ImplantConfig implantConfig = new ImplantConfig();
            implantConfig.SetSelectedRecursive(entry);

            // Root entries are excluded from keyword validation. Their keyword is checked against
            // the folder name by CheckRootKeyword instead.
            var toRemove = entry as ImplantLibraryEntry;

            if (toRemove != null)//If it is the root entry, meaning the first one, then dont check it.
            {
                return new ValidateResult();
            }
            else
            {
                return CheckIfKeywordValid(implantConfig, entry.Keyword);
            }
        }

        /// <summary>
        /// The showMessages and visualizeErrors flags are not used. The result depends only on the
        /// text.
        /// </summary>
        public static ValidateResult ValidateKeyword(string text, object currentEntry, bool showMessages, bool visualizeErrors)
        {
            var keywordValidateResult = CheckIfKeywordValid(currentEntry, text);

            return keywordValidateResult;
        }

        private static ValidateResult CheckIfKeywordValid(object currentEntry, string text)
        {
            string invalidCharacters = null;

            // Null, empty and whitespace-only keywords fail as missing before any character check
            // runs.
            if (string.IsNullOrWhiteSpace(text))
            {//FAIL
                return new ValidateResult(new List<ValidateResult.Issue>() {
                    new ValidateResult.Issue(currentEntry, ConfigBase.Translation["ValidateResult.MissingKeyword"], ValidateResult.Severity.Error ),
                } );
            }
            else if (IImplantLibraryEntry.IsRegularKeyword(text, out invalidCharacters))
            {//PASS
                return new ValidateResult();
            }
            else
            {//FAIL bad characters
                List<ValidateResult.Issue> issues = new List<ValidateResult.Issue>();
                issues.Add(new(currentEntry, ConfigBase.Translation.StringFormat("ValidateResult.KeywordContainsForbiddenCharacters", text, invalidCharacters), ValidateResult.Severity.Error));
                return new ValidateResult(issues);
            }
        }

        /// <summary>Check whether the file inside the directory contains a keyword that is the same as the directory. This is a requirement of the library format.</summary>
        public static ValidateResult CheckRootKeyword(IImplantLibraryEntry entry, string directory, bool onSaving = true)
        {
            ValidateResult validateResult = new ValidateResult();

            ImplantConfig implantConfig = new ImplantConfig();
            implantConfig.SetSelectedRecursive(entry);

            string rootKeyword;
            // When saving, the keyword currently in memory is compared. Otherwise the keyword read
            // from the XML file is used. For non-root entries that value is null, but those
            // entries return below anyway.
            if (onSaving)
            {
                rootKeyword = entry.Keyword;
            }
            else
            {
                rootKeyword = (entry as ImplantLibraryEntry)?.RootKeywordFromXMLFilePublic;
            }

            var toRemove = entry as ImplantLibraryEntry;


            if (toRemove == null)//If it is NOT the root entry, then there is nothing to check.
            {
                return validateResult;//PASS
            }

            // A missing root keyword yields no issue here, despite the FAIL label.
            if (string.IsNullOrWhiteSpace(rootKeyword))
            {//FAIL missing keyword
                return validateResult;
            }

            // Only the last path segment is compared. For example, a directory of "C:\lib\Acme"
            // yields "Acme".
            string directoryName = new DirectoryInfo(directory).Name;

            // The comparison is ordinal and case-sensitive, so "acme" does not match a folder
            // named "Acme".
            if (rootKeyword != directoryName)
            {
                validateResult.Issues.Add(new(implantConfig, ConfigBase.Translation["MismatchingRootKeyword.Title"], ValidateResult.Severity.Error));
            }

            return validateResult;
        }

        private static ValidateResult CheckFolderName(ImplantConfig implantConfig, string directory)
        {
            //Route to the library is copied for each unit check, however doesnt use that much data.
            string directoryName = new DirectoryInfo(directory).Name;
            ValidateResult validateResult = new ValidateResult();

            // Spaces and dots only produce warnings, while forbidden characters are errors. A
            // single name can therefore collect all three issues.
            if (directoryName.Contains(' '))
            {//FAIL
                validateResult.Issues.Add(new(implantConfig, ConfigBase.Translation.StringFormat("ValidateResult.WhiteSpacesInFoldername", directoryName), ValidateResult.Severity.Warning));
            }

            if (directoryName.Contains('.'))
            {//FAIL
                validateResult.Issues.Add(new(implantConfig, ConfigBase.Translation.StringFormat("ValidateResult.DotsInFoldername", directoryName), ValidateResult.Severity.Warning));
            }

            if (IImplantLibraryEntry.FolderNameContainsForbiddenCharacters(directoryName, out string invalidCharacters))
            {//FAIL
                validateResult.Issues.Add(new(implantConfig, ConfigBase.Translation.StringFormat("ValidateResult.ForbiddenCharactersInFoldername", directoryName, invalidCharacters), ValidateResult.Severity.Error));
            }

            return validateResult;
        }

        public static ValidateResult CheckRegulatoryRequirements(ImplantConfig implantConfig)
        {
            var validateResult = new ValidateResult();

            //No need to check if no markets are selected as the CE 50xx CAD clearance is a sane default.
            if (!ImplantLibraryRegulatoryClearance.ParseRegulatoryMarketList(implantConfig.SelectedRegulatoryClearance).Any())
            {
                return validateResult;
            }

            // Iterate over each property in ImplantConfig that has a corresponding property in IImplantLibraryEntry
            foreach (var implantConfigProperty in implantConfig.GetType().GetProperties())
            {
                // Only properties that map to an IImplantLibraryEntry field take part. For all
                // others the mapping returns null.
                var fieldNameInIImplantLibraryEntry = ImplantConfig.GetCorrespondingFieldNameInIImplantLibraryEntry(implantConfigProperty.Name);
                if (fieldNameInIImplantLibraryEntry != null)
                {
                    // Only the markets that require this particular field are reported. A field
                    // that no selected market requires is skipped.
                    var regulatoryMarketList = LibraryRegulatoryRequirementService.GetRelevantMarkets(implantConfig, implantConfigProperty.Name);
                    if (regulatoryMarketList.Any())
                    {
                        var implantConfigValue = implantConfigProperty.GetValue(implantConfig);

                        var translatedFieldName = ConfigBase.Translation[fieldNameInIImplantLibraryEntry + ".DisplayName"];

                        // A null value fails the requirement as a whole. A MinMaxDoubleNullable
                        // range that exists is instead checked bound by bound.
                        if (implantConfigValue == null)
                        {
                            AddUnfulfilledRegulatoryRequirementIssue(validateResult, implantConfig, translatedFieldName, regulatoryMarketList);
                        }
                        else if (implantConfigProperty.PropertyType == typeof(MinMaxDoubleNullable?))
                        {
                            // implantConfigValue is non-null here, so `.Value` on the nullable
                            // range cannot throw.
                            var range = (implantConfigValue as MinMaxDoubleNullable?).Value;

                            // A missing Min and a missing Max each add a separate issue. A range
                            // with neither bound therefore yields two issues.
                            if (!range.Min.HasValue)
                            {
                                AddUnfulfilledRegulatoryRequirementIssue(validateResult, implantConfig,
                                    ConfigBase.Translation.StringFormat("ValidateResult.UnfulfilledRegulatoryRequirement.MissingMinValue", translatedFieldName), regulatoryMarketList);
                            }

                            if (!range.Max.HasValue)
                            {
                                AddUnfulfilledRegulatoryRequirementIssue(validateResult, implantConfig,
                                    ConfigBase.Translation.StringFormat("ValidateResult.UnfulfilledRegulatoryRequirement.MissingMaxValue", translatedFieldName), regulatoryMarketList);
                            }
                        }
                    }
                }
            }
            return validateResult;
        }

        private static void AddUnfulfilledRegulatoryRequirementIssue(ValidateResult validateResult, ImplantConfig implantConfig, string translatedFieldName, IEnumerable<string> marketsForThisRequirement)
        {
            var issue = new ValidateResult.Issue(implantConfig, ConfigBase.Translation.StringFormat("ValidateResult.UnfulfilledRegulatoryRequirement", string.Join(", ", marketsForThisRequirement), translatedFieldName), ValidateResult.Severity.Error);
            validateResult.Issues.Add(issue);
        }

        /// <summary>
        /// Checks for duplicate implant keywords within compatible kits in a sleeve.
        /// </summary>
        /// <param name="sleeve">The sleeve object containing compatible kits.</param>
        public static ValidateResult CheckForDuplicateImplantKeywordsInCompatibleKits(Sleeve sleeve)
        {
            var validateResult = new ValidateResult();

            // The check runs only when kits are marked as specified. Each kit gets its own set, so
            // the same implant keyword in two different kits is allowed.
            if (sleeve.CompatibleKitsSpecified)
            {
                // Iterate over each compatible kit in the sleeve
                foreach (var compatibleKit in sleeve.CompatibleKits)
                {
                    if (compatibleKit.CompatibleImplantsSpecified)
                    {
                        // Create a HashSet to keep track of unique implant keywords within the compatible kit
                        var implantKeywords = new HashSet<string>();

                        // Iterate over each compatible implant in the compatible kit
                        foreach (var compatibleImplant in compatibleKit.CompatibleImplants)
                        {
                            if (compatibleImplant.ImplantKeywordSpecified)
                            {
                                // Check if the implant keyword is already in the HashSet
                                if (!implantKeywords.Add(compatibleImplant.ImplantKeyword))
                                {
                                    // If the implant keyword is already in the HashSet, add an issue
                                    validateResult.Issues.Add(new ValidateResult.Issue(sleeve,
                                        ConfigBase.Translation.StringFormat("ValidateResult.CompatibleImplant.ImplantKeywordDuplicate", compatibleImplant.ImplantKeyword, compatibleKit.KitKeyword),
                                        ValidateResult.Severity.Error));
                                }
                            }
                        }
                    }
                }
            }

            return validateResult;
        }

        /// <summary>
        /// Returns true only when the entry is a T and `&lt;propertyName&gt;Specified` is true.
        /// Only the two setup failures add issues; an unspecified value just returns false.
        /// </summary>
        private static bool AreConditionsMetToBeginPropertyValidation<T>(object libraryEntry, string propertyName, string validationMethodName, out T castEntry, ref ValidateResult validateResult) where T : class
        {
            castEntry = libraryEntry as T;
            if (castEntry == null)
            {
                // should never happen, because the caller has to select the correct validation method for the entry
                var issue = new ValidateResult.Issue(libraryEntry, $"{validationMethodName} was not called on a {typeof(T).Name}", ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Verbose);
                validateResult.Issues.Add(issue);
                return false;
            }

            // This relies on the serializer-style `XxxSpecified` companion property, looked up
            // through the reflection cache.
            var propertyNameSpecifiedProperty = _reflectionCache.GetProperty(typeof(T), $"{propertyName}Specified", BindingFlags.Instance | BindingFlags.Public);
            if (propertyNameSpecifiedProperty == null)
            {
                // should never happen, because only properties with a corresponding Specified property are validated
                var issue = new ValidateResult.Issue(libraryEntry, $"{propertyName}Specified doesn't exist in {typeof(T).Name}", ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Verbose);
                validateResult.Issues.Add(issue);
                return false;
            }

            // if there is no propertyNameSpecified -> we really don't have an issue
            var valueIsSpecified = (bool)propertyNameSpecifiedProperty.GetValue(libraryEntry);
            if (!valueIsSpecified)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if the sleeve offset for the given drill protocol is valid
        /// </summary>
        /// <param name="libraryEntry">the drill protocol to check</param>
        /// <returns>a ValidateResult containing the issues found while checking the given drill protocol</returns>
        public static ValidateResult CheckSleeveOffset(object libraryEntry)
        {
            var validateResult = new ValidateResult();
            // only need to do checks if DrillProtocol.SleeveOffset exists
            if (!AreConditionsMetToBeginPropertyValidation(libraryEntry, nameof(DrillProtocol.SleeveOffset),
                nameof(CheckSleeveOffset), out DrillProtocol castEntry, ref validateResult))
            {
                return validateResult;
            }

            // the sleeve offset has to be a strictly positive value, otherwise we have an issue
            if (castEntry.SleeveOffset.Value <= 0)
            {
                // This issue is created at Quiet verbosity.
                var sleeveOffsetNonStrictlyPositiveIssue = new ValidateResult.Issue(libraryEntry,
                    ConfigBase.Translation["ValidateResult.SleeveOffsetNotStrictlyPositive"],
                    ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Quiet);
                validateResult.Issues.Add(sleeveOffsetNonStrictlyPositiveIssue);
                return validateResult;
            }

            return validateResult;
        }
    }
}
