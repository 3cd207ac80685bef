/*
 * Validation checks for dental implant library data, plus one geometric helper that picks an
 * asymmetry axis on a scan body from a clicked point. Each check builds and returns its own
 * ValidateResult, and callers merge results with +=. The regulatory and viewer-object checks share
 * one reflection path. For each entry type a source lists, they create a GenericLibraryEntry of
 * that type and load it from the source's file info. BuildLibraryByReflectionAndIgnoreDuplicates
 * then expands its Root into concrete entries, which are checked one by one. The keyword checks
 * wrap an entry in a new ImplantConfig via SetSelectedRecursive so that issues can point at a
 * config.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using EvreNor.SurgicalGuide;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EvreNor {

    public static partial class ImplantDataQualityAnalysis {

        /// <summary>
        /// Returns: nullable axisAsymmetric
        /// </summary>
        public static Vec3? DetectAxisAsymmetricBasedOnClickPoint(
            ViewerObject? scanBody,
            Vec3 axisOcclusal,
            Vec3? previousAxisAsymmetric,
            Vec3 clickCenter) {
            // Returns null when there is no scan body or mesh, or when the occlusal axis or click
            // point is zero, NaN or infinite. A click point exactly at the origin is also
            // rejected, because isZeroVector is tested on a position here.
            if (scanBody == null || scanBody.TriangleCount == 0 ||
                axisOcclusal.isZeroVector || axisOcclusal.isNaN_Or_Infinity ||
                clickCenter.isZeroVector || clickCenter.isNaN_Or_Infinity) {
                return null;
            }

            // The nearest surface point to the click supplies the default result: its global
            // normal.
            ObjectPartInfo? detectionResult = scanBody.findNearestPoint(clickCenter);

            // With no nearest point there is no fallback, so null is returned even when a previous
            // axis was passed.
            if (detectionResult == null) {
                return null;
            }

            // normally, we just use the normal of the nearest point:
            Vec3 axisAsymmetric = detectionResult.NormalGlobal;

            // The previous axis only steers the result when it is non-zero, finite and not almost
            // parallel to the occlusal axis. The dot product uses the vectors as passed, so the
            // AxisParallelLimit (0.999) means about 2.6 degrees only when both are unit length.
            if (previousAxisAsymmetric != null &&
                !previousAxisAsymmetric.Value.isZeroVector && !previousAxisAsymmetric.Value.isNaN_Or_Infinity &&
                Math.Abs(axisOcclusal.Dot(previousAxisAsymmetric.Value)) <= AxisParallelLimit) {
                // the new directions should not "flip back" when rotating occlusal axis

                var newPos = detectionResult.LocationGlobal;
                // When the nearest point lies farther from the click than the limit, rays are cast
                // from the click point, first along the previous axis and then against it. The
                // first hit that is found supplies the normal.
                if (newPos.distanceTo(clickCenter) > Limits.ScanAbutment.MaxAllowedDistanceOfClickPointForNearestPointNormalBasedAxisAsymmetricDetection) {
                    // the nearest point is too far away:
                    detectionResult = scanBody.findRayIntersection(new Ray(clickCenter, previousAxisAsymmetric.Value));
                    // The reverse ray is only tried when the forward ray misses.
                    if (detectionResult == null) {
                        detectionResult = scanBody.findRayIntersection(new Ray(clickCenter, -previousAxisAsymmetric.Value));
                    }
                    // If both rays miss, axisAsymmetric keeps the nearest point's normal assigned
                    // above.
                    if (detectionResult != null) {
                        axisAsymmetric = detectionResult.NormalGlobal; // normalize and orthogonalize will be done down below
                    }
                } else {
                    // the nearest point is close enough to the ray:
                    axisAsymmetric = detectionResult.NormalGlobal; // normalize and orthogonalize will be done down below
                }
            }

            // The candidate is normalized, orthogonalized against the unit occlusal axis, and
            // normalized again. The second normalization is needed because orthogonalizing can
            // shorten the vector.
            axisAsymmetric = axisAsymmetric.GetNormalized();
            axisAsymmetric = axisAsymmetric.GetOrthogonalized(axisOcclusal.GetNormalized());
            axisAsymmetric = axisAsymmetric.GetNormalized();
            // As the last step, a result lying very close to a signed standard axis is replaced by
            // that axis.
            axisAsymmetric = axisAsymmetric.GetRoundedVectorToNearestSignedStandardAxisIfItIsVeryClose();

            // On this path a vector is always returned; null comes only from the two early
            // returns.
            return axisAsymmetric;
        }


        /// <summary>
        /// Checks every possible selection of the root separately. Each one gets a fresh
        /// ImplantConfig, so state from one selection does not carry into the next. An empty
        /// PossibleSelections gives an empty result.
        /// </summary>
        public static ValidateResult CheckAllRegulatoryClearances(ImplantLibraryEntry root, bool isSignedConfig, bool? forAbutmentCADOnly) {
            ValidateResult result = new ValidateResult();
            // Issues from each selection are appended with +=, so the result lists them in
            // selection order.
            foreach (var possibleSelection in root.PossibleSelections) {
                ImplantConfig implantConfig = new ImplantConfig();
                implantConfig.SetSelectedRecursive(possibleSelection);
                result += CheckRegulatoryClearance(implantConfig, isSignedConfig, forAbutmentCADOnly);
            }

            return result;
        }


        /// <summary>
        /// Reads the clearance and unavailability lists of the selected config. Up to four Error
        /// issues at Details level can result: one for inconsistent lists, one for a missing
        /// signature, one for missing markets and one for unavailable markets.
        /// </summary>
        public static ValidateResult CheckRegulatoryClearance(ImplantConfig implantConfig, bool implantConfigIsSigned, bool? forAbutmentCADOnly) {
            ValidateResult result = new ValidateResult();

            // The inconsistency check runs on its own and does not depend on the market-clearance
            // test below, so both kinds of issue can appear together.
            var incosistencies = ImplantLibraryRegulatoryClearance.FindRegulatoryClearanceInconsistencies(implantConfig.SelectedRegulatoryClearance, implantConfig.SelectedRegulatoryUnavailability);
            if (incosistencies.Any()) {
                result.Issues.Add(new ValidateResult.Issue(
                    implantConfig,
                    ConfigBase.Translation.StringFormat("ValidateResult.RegulatoryClearanceInconsistent", string.Join(", ", incosistencies)),
                    ValidateResult.Severity.Error,
                    ValidateResult.VerbosityLevel.Details));
            }

            // The required markets depend on forAbutmentCADOnly, which is passed through
            // unchanged, null included. The three detailed checks run only when this test returns
            // false. Each out value then adds its issue independently.
            if (ImplantLibraryRegulatoryClearance.LibraryHasRequiredRegulatoryMarketClearance(
                    ImplantLibraryRegulatoryClearance.DetermineMarketClearancesRequiredBySoftware(forAbutmentCADOnly),
                    implantConfig.SelectedRegulatoryClearance,
                    implantConfig.SelectedRegulatoryUnavailability,
                    implantConfigIsSigned,
                    out var differenceItemsOfMarketClearances,
                    out var differenceItemsOfUnavailable,
                    out bool entryNotSignedButMarketClearanceRequiresSignedFile) == false) {

                // A missing signature is reported apart from the market lists, because the
                // clearance may need a signed file even when no market is missing.
                if (entryNotSignedButMarketClearanceRequiresSignedFile) {
                    result.Issues.Add(new ValidateResult.Issue(
                        implantConfig,
                        ConfigBase.Translation["ValidateResult.RegulatoryClearanceRequiresValidSignature"],
                        ValidateResult.Severity.Error,
                        ValidateResult.VerbosityLevel.Details));
                }
                // Missing and unavailable markets are joined with ", " into one message each, not
                // one issue per market.
                if (differenceItemsOfMarketClearances.Any()) {
                    result.Issues.Add(new ValidateResult.Issue(
                        implantConfig,
                        ConfigBase.Translation.StringFormat("ValidateResult.RegulatoryClearanceMissing", string.Join(", ", differenceItemsOfMarketClearances)),
                        ValidateResult.Severity.Error,
                        ValidateResult.VerbosityLevel.Details));
                }
                if (differenceItemsOfUnavailable.Any()) {
                    result.Issues.Add(new ValidateResult.Issue(
                        implantConfig,
                        ConfigBase.Translation.StringFormat("ValidateResult.RegulatoryClearanceUnavailable", string.Join(", ", differenceItemsOfUnavailable)),
                        ValidateResult.Severity.Error,
                        ValidateResult.VerbosityLevel.Details));
                }
            }
            return result;
        }

        /// <summary>
        /// Applies the same logic as the ImplantConfig overload, but reads RegulatoryClearance and
        /// RegulatoryUnavailability straight from a library entry. Issues are attached to that
        /// entry instead of a config.
        /// </summary>
        public static ValidateResult CheckRegulatoryClearance(ILibraryDataForDentalScene libraryEntry, bool libraryEntryIsSigned, bool? forAbutmentCADOnly) {
            var result = new ValidateResult();

            var incosistencies = ImplantLibraryRegulatoryClearance.FindRegulatoryClearanceInconsistencies(libraryEntry.RegulatoryClearance, libraryEntry.RegulatoryUnavailability);
            if (incosistencies.Any()) {
                result.Issues.Add(new ValidateResult.Issue(
                    libraryEntry,
                    ConfigBase.Translation.StringFormat("ValidateResult.RegulatoryClearanceInconsistent", string.Join(", ", incosistencies)),
                    ValidateResult.Severity.Error,
                    ValidateResult.VerbosityLevel.Details));
            }

            if (ImplantLibraryRegulatoryClearance.LibraryHasRequiredRegulatoryMarketClearance(
                    ImplantLibraryRegulatoryClearance.DetermineMarketClearancesRequiredBySoftware(forAbutmentCADOnly),
                    libraryEntry.RegulatoryClearance,
                    libraryEntry.RegulatoryUnavailability,
                    libraryEntryIsSigned,
                    out var differenceItemsOfMarketClearances,
                    out var differenceItemsOfUnavailable,
                    out bool entryNotSignedButMarketClearanceRequiresSignedFile) == false) {

                if (entryNotSignedButMarketClearanceRequiresSignedFile) {
                    result.Issues.Add(new ValidateResult.Issue(
                        libraryEntry,
                        ConfigBase.Translation["ValidateResult.RegulatoryClearanceRequiresValidSignature"],
                        ValidateResult.Severity.Error,
                        ValidateResult.VerbosityLevel.Details));
                }
                if (differenceItemsOfMarketClearances.Any()) {
                    result.Issues.Add(new ValidateResult.Issue(
                        libraryEntry,
                        ConfigBase.Translation.StringFormat("ValidateResult.RegulatoryClearanceMissing", string.Join(", ", differenceItemsOfMarketClearances)),
                        ValidateResult.Severity.Error,
                        ValidateResult.VerbosityLevel.Details));
                }
                if (differenceItemsOfUnavailable.Any()) {
                    result.Issues.Add(new ValidateResult.Issue(
                        libraryEntry,
                        ConfigBase.Translation.StringFormat("ValidateResult.RegulatoryClearanceUnavailable", string.Join(", ", differenceItemsOfUnavailable)),
                        ValidateResult.Severity.Error,
                        ValidateResult.VerbosityLevel.Details));
                }
            }
            return result;
        }


        /// <summary>
        /// The source must also implement ILibraryFileLoadedFromDisk, or the cast inside the loop
        /// throws. An entry type whose LoadFromMemory returns false is skipped without an issue. A
        /// failed build stops the whole method at once, returning the issues gathered so far plus
        /// the build error. That error is marked Debug verbosity and shown as a standalone message.
        /// </summary>
        public static ValidateResult CheckAllRegulatoryClearances(ILibraryEntryWithSignature source, bool isSignedConfig, bool? forAbutmentCADOnly) {
            ValidateResult result = new ValidateResult();
            foreach (Type entryType in source.GenericLibraryEntryTypes) { // e.g. ImplantLibraryEntry or SurgicalGuideCaseJigLibraryEntry or ScanAbutmentLibraryEntry or ... 

                // Builds the closed generic GenericLibraryEntry<entryType>, for example
                // GenericLibraryEntry<ImplantLibraryEntry>, so that each entry type is loaded
                // through its own config class.
                Type entryConfigType = typeof(GenericLibraryEntry<>).MakeGenericType(entryType);
                // The library type string is passed as the single constructor argument.
                IConfigWithPartInfo? tempConfig = Activator.CreateInstance(entryConfigType, source.ImplantLibraryTypeString) as IConfigWithPartInfo;

                // LoadFromMemory is looked up by name through the shared reflection cache and
                // invoked with the file info the source was loaded from. Its boxed return value is
                // unboxed to bool.
                if ((bool)_reflectionCache.GetMethod(entryConfigType, "LoadFromMemory", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Invoke(tempConfig, [((ILibraryFileLoadedFromDisk)source).LoadedFromFileInfo]) == true) {
                    // Successfully loaded the config, now extract everything in the root:
                    var buildLibraryOpResult = BuildLibraryByReflectionAndIgnoreDuplicates(tempConfig!, entryType);
                    // One failed build ends the check, so entry types later in the list are not
                    // examined.
                    if (buildLibraryOpResult.Success == false) {
                        ValidateResult.Issue issue = new ValidateResult.Issue(source, buildLibraryOpResult.GetErrorMessage(), ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Debug, showIssueAsStandaloneErrorMessage: true);
                        result.Issues.Add(issue);
                        return result;
                    }
                    // Select is lazy, so each entry's clearance check runs only as the foreach
                    // below enumerates it. Every built entry is cast to ILibraryDataForDentalScene
                    // first.
                    var regulatoryCheckResults = buildLibraryOpResult.Result.Select(entry => CheckRegulatoryClearance(entry as ILibraryDataForDentalScene, isSignedConfig, forAbutmentCADOnly));
                    foreach (var checkResult in regulatoryCheckResults) {
                        result += checkResult;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Records, for each viewer object filename an entry references, the set of runtime entry
        /// types that use it. The shared dictionary is filled across many calls. Keys are
        /// lower-cased, so "Body.STL" and "body.stl" count as one file. The HashSet means repeated
        /// use by the same type is stored once.
        /// </summary>
        public static void CollectViewerObjectFilenamesFromALibraryEntryWithTypesTheyAreUsedIn(ILibraryDataForDentalScene libraryEntry,
            ref Dictionary<string, HashSet<Type>> viewerObjectFilenamesWithTypesTheyAreUsedIn) {

            // The entry must implement IEvaluateClassMembersByGenericInfoSignature, or the cast
            // throws. List entries are not traversed. Members whose instance is null are still
            // included.
            var visualObjectsReferencedInClassMembers =
                ViewerObjectAttribute.FilenamesForViewerObjectsRecursive((IEvaluateClassMembersByGenericInfoSignature)libraryEntry, traverseListEntries: false, includeValuesWithNullInstance: true);

            Type type = libraryEntry.GetType();

            foreach (var fileName in visualObjectsReferencedInClassMembers) {
                // ToLowerInvariant avoids culture-specific casing, so a key is the same on every
                // machine.
                string filenameLowerCase = fileName.ToLowerInvariant();
                if (!viewerObjectFilenamesWithTypesTheyAreUsedIn.ContainsKey(filenameLowerCase)) {
                    viewerObjectFilenamesWithTypesTheyAreUsedIn.Add(filenameLowerCase, new HashSet<Type>());
                }
                // The runtime type is recorded, not the declared interface, so different entry
                // classes stay distinct.
                viewerObjectFilenamesWithTypesTheyAreUsedIn[filenameLowerCase].Add(type);
            }
        }

        /// <summary>
        /// Adds one issue for each filename used by more than one type. A filename used by one
        /// type, however often, gives no issue.
        /// </summary>
        public static void AddIssuesRelatedToViewerObjectFilenamesSharedBetweenTypes(
            string displayInformationForSelected,
            Dictionary<string, HashSet<Type>> viewerObjectFilenamesWithTypesTheyAreUsedIn,
            ref ValidateResult validateResult) {

            // The identifier is the trimmed text before the first ':'. For example, "ABC :
            // details" gives "ABC". A string without ':' is used whole, trimmed.
            string entryIdentifier = displayInformationForSelected.Split(':').First().Trim();
            foreach (KeyValuePair<string, HashSet<Type>> filenameAndTypes in viewerObjectFilenamesWithTypesTheyAreUsedIn) {
                // The sets are only created when a type is being added, so in practice a count
                // other than 1 means two or more types.
                if (filenameAndTypes.Value.Count != 1) {
                    string filename = filenameAndTypes.Key;
                    // Each type name is translated through the key "<TypeName>.ViewerObject", and
                    // the names are joined with ", ".
                    string translatedTypesArrayString = string.Join(", ", filenameAndTypes.Value.Select(type => ConfigBase.Translation[type.Name + ".ViewerObject"]));

                    ValidateResult.Issue issue = new ValidateResult.Issue(
                        entryIdentifier,
                        filename,
                        ConfigBase.Translation.StringFormat("ValidateResult.ViewerObjectSharedBetweenTypes", translatedTypesArrayString),
                        ValidateResult.Severity.Error,
                        ValidateResult.VerbosityLevel.Verbose
                        );
                    validateResult.Issues.Add(issue);
                }
            }
        }

        /// <summary>
        /// Follows the same load-and-build loop as CheckAllRegulatoryClearances. Here, filenames
        /// from every entry type are gathered into one dictionary, so a file shared between, say,
        /// an implant entry and a scan abutment entry is found. anyEntry must also implement
        /// ILibraryEntryWithSignature and ILibraryFileLoadedFromDisk, or the casts throw.
        /// </summary>
        public static ValidateResult CheckAllEntriesForViewerObjectFilenamesSharedBetweenTypes(ILibraryDataForDentalScene anyEntry) {
            ValidateResult result = new ValidateResult();
            // This one dictionary is shared across all entry types. That sharing is what lets the
            // later analysis see types from different generic entries.
            Dictionary<string, HashSet<Type>> viewerObjectFilenamesWithTypesTheyAreUsedIn = new Dictionary<string, HashSet<Type>>();

            foreach (Type entryType in ((ILibraryEntryWithSignature)anyEntry).GenericLibraryEntryTypes) { // e.g. ImplantLibraryEntry or SurgicalGuideCaseJigLibraryEntry or ScanAbutmentLibraryEntry or ... 

                Type entryConfigType = typeof(GenericLibraryEntry<>).MakeGenericType(entryType);
                IConfigWithPartInfo? tempConfig = Activator.CreateInstance(entryConfigType, ((ILibraryEntryWithSignature)anyEntry).ImplantLibraryTypeString) as IConfigWithPartInfo;

                if ((bool)_reflectionCache.GetMethod(entryConfigType, "LoadFromMemory", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Invoke(tempConfig, [((ILibraryFileLoadedFromDisk)anyEntry).LoadedFromFileInfo]) == true) {
                    // Successfully loaded the config, now extract everything in the root:
                    var buildLibraryOpResult = BuildLibraryByReflectionAndIgnoreDuplicates(tempConfig!, entryType);
                    // Returning here skips the shared-filename analysis below, so only the build
                    // error is reported.
                    if (buildLibraryOpResult.Success == false) {
                        ValidateResult.Issue issue = new ValidateResult.Issue(anyEntry, buildLibraryOpResult.GetErrorMessage(), ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Debug, showIssueAsStandaloneErrorMessage: true);
                        result.Issues.Add(issue);
                        return result;
                    }

                    foreach (var builtEntry in buildLibraryOpResult.Result) {
                        CollectViewerObjectFilenamesFromALibraryEntryWithTypesTheyAreUsedIn(builtEntry as ILibraryDataForDentalScene, ref viewerObjectFilenamesWithTypesTheyAreUsedIn);
                    }
                }
            }

            // now analyse collected viewer filenames, see where they are used and where they appear multiple times with different types:
            AddIssuesRelatedToViewerObjectFilenamesSharedBetweenTypes(anyEntry.DisplayInformationDescriptorForSelectedWithoutKeywords, viewerObjectFilenamesWithTypesTheyAreUsedIn, ref result);

            // Holds the build error, or the shared-filename issues, or nothing.
            return result;
        }

        /// <summary>
        /// Runs BuildLibrary by reflection on the Root of a GenericLibraryEntry&lt;type&gt; and
        /// returns its entries as plain objects. A null config gives a failed result instead of an
        /// exception.
        /// </summary>
        private static OpResult<IEnumerable<object>> BuildLibraryByReflectionAndIgnoreDuplicates(IConfigWithPartInfo config, Type type) {
            if (config == null) {
                return OpResult.FromError<IEnumerable<object>>(new ArgumentNullException(nameof(config), "BuildLibraryByReflectionAndIgnoreDuplicates was called with a null argument"));
            }
            // type must be the same entry type config was built with, or the property and method
            // lookups on this generic type will not match config.
            Type baseEntryGenerics = typeof(GenericLibraryEntry<>).MakeGenericType(type);

            IEnumerable<object>? library = null;
            try {
                // Root is read through the generic type's public instance property, and the value
                // is treated as the node to build from.
                var entryRoot = _reflectionCache.GetProperty(baseEntryGenerics, "Root", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).GetValue(config) as IConfigWithPartInfo;

                // A List<type> is created at runtime because the concrete entry type is only known
                // as a Type value here.
                var tempList = Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                object?[] argumentsForConversionMethod =
                    [   tempList,   // List<type> resultList,
                        new HashSet<string>(), // HashSet<string> differentPossibilitiesIdentifiedByKeyword = null)
                        new HashSet<string>(), // HashSet<string> alreadyProcessedCompleteDescriptorList = null)
                        _reflectionCache
                    ];
                // The argument array must match BuildLibrary's parameter order: the result list,
                // two sets used to track keyword possibilities and processed descriptors, then the
                // reflection cache.
                library = _reflectionCache.GetMethod(baseEntryGenerics, "BuildLibrary", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Invoke(entryRoot!, argumentsForConversionMethod) as IEnumerable<object>;
            } catch (Exception ex) {
                // Exceptions from the lookups or the invoked method are returned as a failed
                // OpResult instead of thrown. An exception raised inside BuildLibrary arrives
                // wrapped in a TargetInvocationException.
                return OpResult.FromError<IEnumerable<object>>(ex);
            }
            return OpResult.FromSuccess(library!);
        }


        /// <summary>
        /// Reports one issue for each selected connection ID not found in existingConnectionIDs.
        /// The match uses the comparer of the set the caller passes.
        /// </summary>
        public static ValidateResult CheckIfConnectionIDsReferToExistingOnes(ImplantConfig implantConfig, ValidateResult.VerbosityLevel verbosityLevel, HashSet<string> existingConnectionIDs) {
            ValidateResult result = new ValidateResult();

            ValidateResult.Severity errorSeverity = ValidateResult.Severity.Error;

            // At Details verbosity or below, an unknown ID is only a Warning; at higher levels it
            // is an Error. The issue itself is always tagged with Details verbosity.
            if (verbosityLevel <= ValidateResult.VerbosityLevel.Details) {
                errorSeverity = ValidateResult.Severity.Warning;
            }

            // Each missing ID gets its own issue and translated message.
            foreach (string id in implantConfig.SelectedImplantConnectionIDs) {
                if (!existingConnectionIDs.Contains(id)) {
                    string translatedMessageToIDIssue = ConfigBase.Translation.StringFormat("ValidateResult.ConnectionIDDoesNotExist", id);
                    result.Issues.Add(new ValidateResult.Issue(implantConfig, translatedMessageToIDIssue, errorSeverity, ValidateResult.VerbosityLevel.Details, showIssueAsStandaloneErrorMessage: false));
                }
            }
            return result;
        }

        /// <summary>
        /// Starts from the config's selected library entry, which must be an IImplantLibraryEntry
        /// or the cast throws.
        /// </summary>
        public static List<IImplantLibraryEntry> FindEntriesWithDuplicateKeyword(ImplantConfig implantConfig) {
            List<IImplantLibraryEntry> entriesWithDuplicateKeyword = new List<IImplantLibraryEntry>();
            FindEntriesWithDuplicateKeyword((IImplantLibraryEntry)implantConfig._selectedLibraryEntry, ref entriesWithDuplicateKeyword);
            return entriesWithDuplicateKeyword;
        }

        /// <summary>
        /// Walks the tree depth-first. Duplicates are judged only among the children of one parent,
        /// so the same keyword under two different parents is not reported.
        /// </summary>
        private static void FindEntriesWithDuplicateKeyword(IImplantLibraryEntry parentEntry, ref List<IImplantLibraryEntry> entriesWithDuplicateKeyword) {
            HashSet<string> duplicateKeywords = FindDuplicateKeywords(parentEntry);
            foreach (IImplantLibraryEntry child in parentEntry.Childs) {
                // Every sibling with a repeated keyword is added, including the first one. For
                // children A, B, A, both A entries are added and B is not.
                if (duplicateKeywords.Contains(child.Keyword)) {
                    entriesWithDuplicateKeyword.Add(child);
                }
                if (child.HasChilds) {
                    FindEntriesWithDuplicateKeyword(child, ref entriesWithDuplicateKeyword);
                }

            }
        }

        /// <summary>
        /// Returns the keywords that occur more than once among the direct children. Comparison
        /// uses the default case-sensitive string equality, so "Abc" and "abc" are not duplicates.
        /// </summary>
        private static HashSet<string> FindDuplicateKeywords(IImplantLibraryEntry parentEntry) {
            HashSet<string> set = new HashSet<string>();
            HashSet<string> duplicateKeywords = new HashSet<string>();
            foreach (IImplantLibraryEntry child in parentEntry.Childs) {
                // HashSet.Add returns false on a repeat. A keyword seen three times is still
                // stored once in the result.
                if (!set.Add(child.Keyword)) {
                    duplicateKeywords.Add(child.Keyword);
                }
            }
            return duplicateKeywords;
        }

        /// <summary>
        /// Expects the list produced by FindEntriesWithDuplicateKeyword. Root ImplantLibraryEntry
        /// objects are never reported, even when listed.
        /// </summary>
        public static ValidateResult CheckIfKeywordDuplicate(IImplantLibraryEntry entry, List<IImplantLibraryEntry> entriesWithDuplicateKeyword) {
            ImplantConfig implantConfig = new ImplantConfig();
            implantConfig.SetSelectedRecursive(entry);
            // The message names the entry through the CAM descriptor of the config built from it.
            if (entriesWithDuplicateKeyword.Contains(entry) && !(entry is ImplantLibraryEntry)) {
                List<ValidateResult.Issue> issueList = new List<ValidateResult.Issue>();
                issueList.Add(new ValidateResult.Issue(implantConfig, ConfigBase.Translation.StringFormat("ValidateResult.DuplicateKeywordCombination", implantConfig.CAMDescriptorForSelected), ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Details));
                return new ValidateResult(issueList);
            }
            return new ValidateResult();
        }
        /// <summary>
        /// Non-root entries have their Keyword checked for presence and allowed characters.
        /// </summary>
        public static ValidateResult CheckIfKeywordValid(IImplantLibraryEntry entry) {
            ImplantConfig implantConfig = new ImplantConfig();
            implantConfig.SetSelectedRecursive(entry);

            // Root entries carry root keywords instead, which are checked separately against their
            // folder name by CheckRootKeyword.
            if (entry is ImplantLibraryEntry) {
                return new ValidateResult(); // nothing to check, the root entries are set to RootKeywords instead.
            }

            return CheckIfKeywordValid(implantConfig, entry.Keyword);
        }

        /// <summary>
        /// Takes the text first and the entry second, while the private overload it calls takes
        /// them in the opposite order.
        /// </summary>
        public static ValidateResult ValidateKeyword(string text, object currentEntry, bool showMessages, bool visualizeErrors) {
            return CheckIfKeywordValid(currentEntry, text);
        }

        /// <summary>
        /// Returns at most one issue, checking in two steps.
        /// </summary>
        private static ValidateResult CheckIfKeywordValid(object currentEntry, string text) {
            string matchLong;
            // Null, empty or whitespace-only text gives MissingKeyword, and the character check is
            // not reached.
            if (string.IsNullOrWhiteSpace(text)) {
                return new ValidateResult(new List<ValidateResult.Issue> { new ValidateResult.Issue(currentEntry, ConfigBase.Translation["ValidateResult.MissingKeyword"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Details) });
            }

            // When the keyword is not regular, matchLong is placed in the message next to the
            // text.
            if (!IImplantLibraryEntry.IsRegularKeyword(text, out matchLong)) {
                List<ValidateResult.Issue> issueList = new List<ValidateResult.Issue>();
                issueList.Add(new ValidateResult.Issue(currentEntry, ConfigBase.Translation.StringFormat("ValidateResult.KeywordContainsForbiddenCharacters", text, matchLong), ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Details));
                return new ValidateResult(issueList);
            }
            return new ValidateResult();
        }

        /// <summary>
        /// Reports an Error when a root entry's keyword differs from the name of its directory.
        /// With onSaving true the entry's current Keyword is used; otherwise the root keyword read
        /// from the XML file is used.
        /// </summary>
        public static ValidateResult CheckRootKeyword(IImplantLibraryEntry entry, string directory, bool onSaving = true) {
            ValidateResult result = new ValidateResult();
            ImplantConfig implantConfig = new ImplantConfig();
            implantConfig.SetSelectedRecursive(entry);
            // Non-root entries get null here through the "as" cast, but they return before it is
            // used.
            string rootKeyword = onSaving ? entry.Keyword : (entry as ImplantLibraryEntry)?.RootKeywordFromXMLFilePublic;
            // Only root ImplantLibraryEntry objects are checked; other entries return an empty
            // result.
            if (!(entry is ImplantLibraryEntry)) {
                return result;
            }
            if (string.IsNullOrWhiteSpace(rootKeyword)) {
                return result;
            }
            // The comparison is exact and case-sensitive against the last path segment. For
            // example, the keyword "alpha" in directory "libs/Alpha" is reported.
            if (rootKeyword != new DirectoryInfo(directory).Name) {
                result.Issues.Add(new ValidateResult.Issue(implantConfig, ConfigBase.Translation["MismatchingRootKeyword.Title"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Details));
            }
            return result;
        }

        /// <summary>
        /// Checks the last segment of the directory path. Spaces and dots each give a Warning, and
        /// forbidden characters give an Error. All three checks are independent, so one name can
        /// get three issues.
        /// </summary>
        private static ValidateResult CheckFolderName(ImplantConfig implantConfig, string directory) {
            ValidateResult validateResult = new ValidateResult();
            string name = new DirectoryInfo(directory).Name;
            // A name such as "My Lib.v2" gets both the space warning and the dot warning.
            if (name.Contains(' ')) {
                validateResult.Issues.Add(new ValidateResult.Issue(implantConfig, ConfigBase.Translation.StringFormat("ValidateResult.WhiteSpacesInFoldername", name), ValidateResult.Severity.Warning, ValidateResult.VerbosityLevel.Details));
            }
            if (name.Contains('.')) {
                validateResult.Issues.Add(new ValidateResult.Issue(implantConfig, ConfigBase.Translation.StringFormat("ValidateResult.DotsInFoldername", name), ValidateResult.Severity.Warning, ValidateResult.VerbosityLevel.Details));
            }
            
            // matchLong is included in the message alongside the folder name.
            if (IImplantLibraryEntry.FolderNameContainsForbiddenCharacters(name, out string matchLong)) {
                validateResult.Issues.Add(new ValidateResult.Issue(implantConfig, ConfigBase.Translation.StringFormat("ValidateResult.ForbiddenCharactersInFoldername", name, matchLong), ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Details));
            }
            return validateResult;
        }

        /// <summary>
        /// Checks that config properties are filled when a cleared market requires them. A missing
        /// value gets an issue naming the markets and the field.
        /// </summary>
        public static ValidateResult CheckRegulatoryRequirements(ImplantConfig implantConfig) {
            ValidateResult result = new ValidateResult();

            // Without any parsed market clearance, no market can require a field, so nothing is
            // checked.
            if (ImplantLibraryRegulatoryClearance.ParseRegulatoryMarketList(implantConfig.SelectedRegulatoryClearance).Any() == false) {
                // there are no regulatory clearances, so there cant be any regulatory requirements in the first place
                return result;
            }

            // Scans every public property of the config's runtime type. Properties with no
            // corresponding library entry field are skipped.
            foreach (PropertyInfo property in implantConfig.GetType().GetProperties()) {

                // The entry field name serves as the translation key, so messages use the entry
                // field's display name.
                string? correspondingEntryField = ImplantConfig.GetCorrespondingFieldNameInIImplantLibraryEntry(property.Name);
                if (correspondingEntryField == null) {
                    continue;
                }

                // check if we need any checks: if the market clearance is defined, check if the clearance has any requirements for the value in this field
                var relevantMarkets = LibraryRegulatoryRequirementService.GetRelevantMarkets(implantConfig, property.Name);
                // A field no market requires is skipped before its value is read.
                if (relevantMarkets.Any() == false) {
                    continue;
                }

                // A null value on a required field is reported directly.
                object? propertyValue = property.GetValue(implantConfig);
                string translatedFieldName = ConfigBase.Translation[correspondingEntryField + ".DisplayName"]; // ImplantConfig and ImplantLibraryEntry use the same translations

                // Non-null values of other types pass without further checks.
                if (propertyValue == null) {
                    // if the value is null but the field should have a value based on of market clearance, this is an error
                    AddUnfulfilledRegulatoryRequirementIssue(result, implantConfig, translatedFieldName, relevantMarkets);
                } else {
                    // The check compares the exact Nullable<MinMaxDoubleNullable> type. A non-null
                    // range is checked for Min and Max separately and can give two issues.
                    if(property.PropertyType == typeof(MinMaxDoubleNullable?)) {
                        MinMaxDoubleNullable? value = (propertyValue as MinMaxDoubleNullable?)!.Value;

                        // The formatted message is passed as the field text, so it is nested
                        // inside the outer requirement message.
                        if(value.Value.Min == null) {
                            AddUnfulfilledRegulatoryRequirementIssue(result, implantConfig, ConfigBase.Translation.StringFormat("ValidateResult.UnfulfilledRegulatoryRequirement.MissingMinValue", translatedFieldName), relevantMarkets);
                        }
                        if (value.Value.Max == null) {
                            AddUnfulfilledRegulatoryRequirementIssue(result, implantConfig, ConfigBase.Translation.StringFormat("ValidateResult.UnfulfilledRegulatoryRequirement.MissingMaxValue", translatedFieldName), relevantMarkets);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Markets are joined with ", " into the first placeholder and the field text fills the
        /// second. Each issue is an Error at Details verbosity.
        /// </summary>
        private static void AddUnfulfilledRegulatoryRequirementIssue(ValidateResult validateResult, ImplantConfig implantConfig, string translatedFieldName, IEnumerable<string> marketsForThisRequirement) {
            ValidateResult.Issue issue;
            issue = new ValidateResult.Issue(
            implantConfig,
            ConfigBase.Translation.StringFormat("ValidateResult.UnfulfilledRegulatoryRequirement", string.Join(", ", marketsForThisRequirement), translatedFieldName),
            ValidateResult.Severity.Error,
            ValidateResult.VerbosityLevel.Details);
            validateResult.Issues.Add(issue);
        }

        /// <summary>
        /// Reports implant keywords repeated within one compatible kit of a sleeve. Each kit gets
        /// its own set, so the same keyword in two kits is allowed.
        /// </summary>
        public static ValidateResult CheckForDuplicateImplantKeywordsInCompatibleKits(Sleeve sleeve) {
            ValidateResult validateResult = new ValidateResult();

            if (sleeve.CompatibleKitsSpecified) {
                // Kits and implants not marked as specified are skipped entirely.
                foreach (CompatibleKit compatibleKit in sleeve.CompatibleKits) {
                    if (compatibleKit.CompatibleImplantsSpecified) {
                        // A fresh set per kit keeps duplicate detection local to that kit.
                        HashSet<string> implantKeywordHashSet = new HashSet<string>();
                        foreach (CompatibleImplant implant in compatibleKit.CompatibleImplants) {
                            if (implant.ImplantKeywordSpecified) {
                                // try to add the item to the hash set, which returns true if the item was successfully added and wasn't a duplicate: 
                                if (!implantKeywordHashSet.Add(implant.ImplantKeyword)) {
                                    // Every repeat after the first gives one issue, so a keyword
                                    // listed three times in a kit gives two. The issue is attached
                                    // to the sleeve and names the kit keyword.
                                    validateResult.Issues.Add(new ValidateResult.Issue(sleeve, ConfigBase.Translation.StringFormat("ValidateResult.CompatibleImplant.ImplantKeywordDuplicate", implant.ImplantKeyword, compatibleKit.KitKeyword), ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Details));
                                }
                            }
                        }
                    }
                }
            }
            return validateResult;
        }
    }
}
