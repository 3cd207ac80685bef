/*
 * Validates dental library files on disk and enumerates drill protocol and implant combinations
 * for surgical guide previews. LoadAndCheckSingleLibraryFile filters a file by name or extension,
 * then sniffs its XML root element through DetermineLibraryTypeOfXmlFile. It dispatches to a
 * loader and then to CheckImplantLibrary, CheckGenericLibrary, CheckAttachmentLibrary or
 * CheckProstheticToothPreset, which gather issues from ImplantDataQualityAnalysis into a
 * ValidateResult. A Settings instance holds the toggles and the known names, extensions and root
 * types shared by every step. A separate path pairs each drill protocol's compatible implants with
 * a sleeve and kit from the global libraries, and can build a preview tooth from one pair.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.RenderEffectSettings;
using EvreNor.SmileDesign;
using EvreNor.SurgicalGuide;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvreNor
{
    public class LibraryTesterTools
    {
        /// <summary>
        /// Options shared by all checks; each list property keeps a lazily built lowercase or keyed
        /// cache that its setter clears, so replacing a list takes effect on the next read of the
        /// cache.
        /// </summary>
        public class Settings
        {
            public bool IgnoreSoftwareVersionConstraint = false;
            /// <summary>
            /// Passed unchanged as forAbutmentCADOnly to both regulatory clearance checks, so null
            /// is forwarded as null rather than read as false.
            /// </summary>
            public bool? CheckMarketClearancesRequiredBySoftwareForAbutmentCADOnly = null;
            public Func<string, string, string> FindMeshCertificateHandler = null; // input is filename and DentufacturingCertificationIntegrityPartBase.CAMDescriptor returns path

            /// <summary>
            /// Matched against the whole keyword by exact, case-sensitive equality, not as a
            /// substring: an entry keyword of "placeholder" or "MyPlaceholder" is not skipped.
            /// </summary>
            public string[] IgnoreLibsWithKeywords = new string[] { "Placeholder", "__GenericKit" };
            public bool CheckForMissingFiles = true;
            public bool CheckPartInfos = true;
            public bool CheckFileSignatures = true;
            public bool CheckForUnusedFiles = true;
            public bool CheckMeshLoading = true;
            public bool CheckAllMeshesEncrypted = true;
            public bool CheckAllSigsForRecall = true;
            public bool CheckForMeshFilesSharedBetweenTypes = true;

            /// <summary>
            /// The mixed-case list itself, not its lowercase cache, is what CheckAttachmentLibrary
            /// passes on.
            /// </summary>
            private string[] _KnownAttachmentExtensions = new string[] { ".stl", ".off", ".sdfa", ".obj" };

            public string[] KnownAttachmentExtensions
            {
                get => _KnownAttachmentExtensions;
                set { _KnownAttachmentExtensions = value; _KnownAttachmentExtensionsLC = null; }
            }

            /// <summary>
            /// Stays null when KnownAttachmentExtensions was set to null, so readers of this
            /// property get null back.
            /// </summary>
            private HashSet<string> _KnownAttachmentExtensionsLC = null;
            public HashSet<string> KnownAttachmentExtensionsLC
            {
                get
                {
                    if (_KnownAttachmentExtensionsLC == null)
                    {
                        if (_KnownAttachmentExtensions != null)
                            _KnownAttachmentExtensionsLC = new HashSet<string>(KnownAttachmentExtensions.Select(e => e.ToLowerInvariant()));
                    }
                    return _KnownAttachmentExtensionsLC;
                }
            }

            /// <summary>
            /// Lowercased in the cache, so ".barProfile" and ".renderEffect" match files named with
            /// any casing, e.g. ".RENDEREFFECT".
            /// </summary>
            private string[] _KnownLibraryFileExtensions = new string[] { ".xml", ".renderEffect", ".barProfile", ".metadata", ".matrix4"};

            public string[] KnownLibraryFileExtensions
            {
                get => _KnownLibraryFileExtensions;
                set { _KnownLibraryFileExtensions = value; _KnownLibraryFileExtensionsLC = null; }
            }

            private HashSet<string> _KnownLibraryFileExtensionsLC = null;
            public HashSet<string> KnownLibraryFileExtensionsLC
            {
                get
                {
                    if (_KnownLibraryFileExtensionsLC == null)
                    {
                        _KnownLibraryFileExtensionsLC = new HashSet<string>(KnownLibraryFileExtensions.Select(e => e.ToLowerInvariant()));
                    }
                    return _KnownLibraryFileExtensionsLC;
                }
            }

            /// <summary>
            /// Matched against the lowercased file name alone, so "Config.XML" in any folder counts
            /// as a candidate library file even though its extension is also known.
            /// </summary>
            private string[] _KnownLibraryFileNames = new string[] { "config.xml", "lowerjaw.xml", "upperjaw.xml", "articulatorparameters.xml", "posterior.xml", "anteriorupper.xml", "anteriorlower.xml" };

            public string[] KnownLibraryFileNames
            {
                get => _KnownLibraryFileNames;
                set { _KnownLibraryFileNames = value; _KnownLibraryFileNamesLC = null; }
            }

            private HashSet<string> _KnownLibraryFileNamesLC = null;
            public HashSet<string> KnownLibraryFileNamesLC
            {
                get
                {
                    if (_KnownLibraryFileNamesLC == null)
                    {
                        if (KnownLibraryFileNames != null)
                            _KnownLibraryFileNamesLC = new HashSet<string>(KnownLibraryFileNames.Select(e => e.ToLowerInvariant()));
                    }
                    return _KnownLibraryFileNamesLC;
                }
            }

            /// <summary>
            /// Each type's XML root element name becomes a lookup key;
            /// DetermineLibraryTypeOfXmlStream recognizes a file only if its root element matches
            /// one of these keys.
            /// </summary>
            private Type[] _KnownLibraryTypeRoots = new Type[] { typeof(Matrix4), typeof(RenderEffectSettings), typeof(TranslationContainer), typeof(BarProfileFileXML.AttachmentLibrary), typeof(ImplantLibraryEntry), typeof(ArticulatorSettings), typeof(ToothBow), typeof(ModelLabAnalogEntries), typeof(ModelBuilderLibraryEntry), typeof(ProstheticToothSet), typeof(ProstheticToothPreset), typeof(SmileDesign.ProportionGuideLibrary), typeof(JawMovementFileFormats.MovementRegisterInfo), typeof(BarProfileSerializationStringHolder) };

            public Type[] KnownLibraryTypeRoots
            {
                get => _KnownLibraryTypeRoots;
                set { _KnownLibraryTypeRoots = value; _KnownLibraryTypeRootsLookup = null; }
            }

            private Dictionary<string, Type> _KnownLibraryTypeRootsLookup = null;
            /// <summary>
            /// Maps root element name to type; ToDictionary throws if two root types resolve to the
            /// same name, so each listed type needs a distinct root name. A type marked
            /// XmlRoot("Foo") is keyed "Foo", one without an element name is keyed by its class
            /// name.
            /// </summary>
            public Dictionary<string, Type> KnownLibraryTypeRootsLookup
            {
                get
                {
                    if (_KnownLibraryTypeRootsLookup == null)
                    {
                        if (KnownLibraryTypeRoots != null)
                        {
                            // Build a dictionary keyed by the XML root element name.
                            _KnownLibraryTypeRootsLookup = KnownLibraryTypeRoots
                                .ToDictionary(
                                    t =>
                                    {
                                        var attr = Attribute.GetCustomAttribute(
                                            t, typeof(System.Xml.Serialization.XmlRootAttribute))
                                            as System.Xml.Serialization.XmlRootAttribute;
                                        // Fall back to the type name when no XmlRootAttribute is
                                        // present.
                                        if (attr != null && !string.IsNullOrEmpty(attr.ElementName))
                                            return attr.ElementName;
                                        return t.Name;
                                    },
                                    t => t);
                        }
                    }
                    return _KnownLibraryTypeRootsLookup;
                }
            }
        }

        /// <summary>
        /// This code is almost solely a copy of ImplantLibrary.LoadLibrary.
        /// </summary>
        public static ValidateResult LoadAndCheckSingleLibraryFile(FileInfo libraryFile, Settings settings)
        {
            var result = new ValidateResult();
            // Both tests lowercase the file side to match the lowercase caches; passing either one
            // is enough to attempt type detection.
            var possibleFile = settings.KnownLibraryFileNamesLC.Contains(libraryFile.Name.ToLowerInvariant());
            var possibleExtension = settings.KnownLibraryFileExtensionsLC.Contains(libraryFile.Extension.ToLowerInvariant());
            if (possibleFile || possibleExtension)
            {
                object implantLibraryType = null;
                // When the detected type is ImplantLibraryEntry, the out value always holds an
                // ImplantLibraryType, defaulting to CADProsthetic, so the cast below does not meet
                // a null. Unreadable or malformed XML yields null and ends in the unknown-format
                // warning.
                var type = LibraryTesterTools.DetermineLibraryTypeOfXmlFile(libraryFile.FullName, out implantLibraryType, settings);
                if (type == typeof(ImplantLibraryEntry))
                {
                    switch ((ImplantLibraryType)implantLibraryType)
                    {
                        case ImplantLibraryType.Sleeve:
                            // Sleeve, kit and drill protocol files each go through their own
                            // library loader, and the loaded entry is then checked as generic
                            // library data.
                            var sleeveLibrary = new SurgicalGuide.SleeveLibrary();
                            if (!sleeveLibrary.LoadFromFile(libraryFile.FullName))
                                result.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, "Failed to load (possibly due to duplicate keywords)"));
                            else
                                result += CheckGenericLibrary(sleeveLibrary.Entries.FirstOrDefault(), settings);
                            break;

                        case ImplantLibraryType.SurgicalKit:
                            var kitLibrary = new SurgicalGuide.KitLibrary();
                            if (!kitLibrary.LoadFromFile(libraryFile.FullName))
                                result.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, "Failed to load (possibly due to duplicate keywords)"));
                            else
                            {
                                // A kit library can hold entries from several files, so the entry
                                // is picked by its loaded file path, compared case-insensitively.
                                // First needs at least one such entry to exist.
                                var entry = kitLibrary.Entries.First(e => e.LoadedFromFileInfo != null && e.LoadedFromFileInfo.Filename.Equals(libraryFile.FullName, StringComparison.InvariantCultureIgnoreCase));
                                // The kit is checked through the first library entry that carries
                                // a signature, cast to the scene data interface that
                                // CheckGenericLibrary expects.
                                var impEntry = entry.FirstLibraryEntryWithSignature as ILibraryDataForDentalScene;
                                result += CheckGenericLibrary(impEntry, settings);
                            }
                            break;

                        case ImplantLibraryType.DrillProtocol:
                            var drillLibrary = new SurgicalGuide.DrillProtocolLibrary();
                            if (!drillLibrary.LoadFromFile(libraryFile.FullName))
                                result.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, "Failed to load (possibly due to duplicate keywords)"));
                            else
                                result += CheckGenericLibrary(drillLibrary.Entries.FirstOrDefault(), settings);
                            break;

                        case ImplantLibraryType.CADProsthetic:
                        case ImplantLibraryType.Implant:
                        case ImplantLibraryType.StockAbutment:
                        case ImplantLibraryType.Fixation:
                            try
                            {
                                // FileShare.ReadWrite lets the file be read while another process
                                // holds it open for writing.
                                using (var fileStream = new FileStream(libraryFile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    var implantLibraryEntry = ImplantLibraryEntry.DeserializeObjectFromXml(fileStream);
                                    implantLibraryEntry.Initialize();
                                    // Set after Initialize so the later checks resolve the entry's
                                    // referenced files relative to the XML file's own folder.
                                    implantLibraryEntry.FullDirectoryName = Path.GetDirectoryName(libraryFile.FullName);
                                    result += CheckImplantLibrary(implantLibraryEntry, settings);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception from deserialization or checking becomes a single
                                // issue naming only the exception type, so checking other files
                                // can continue.
                                result.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, "Loading triggered " + ex.GetType().ToString()));
                            }
                            break;

                        default:
                            result.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, "Unsupported ImplantLibraryType " + implantLibraryType.ToString(), ValidateResult.Severity.warning, verbosity: ValidateResult.VerbosityLevel.verbose));
                            break;
                    }
                }
                else if (type == typeof(BarProfileFileXML.AttachmentLibrary))
                {
                    // An attachment library is checked as a whole directory, not as this one file.
                    result += CheckAttachmentLibrary(libraryFile.Directory, settings);
                }
                else if (type == typeof(ProstheticToothPreset))
                {
                    result += CheckProstheticToothPreset(libraryFile, settings);
                }
                else if (type != null)
                    result.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, $"Unsupported library file format ({(type != null ? type.ToString() : "null")})", ValidateResult.Severity.warning, verbosity: ValidateResult.VerbosityLevel.verbose));
                else
                    result.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, $"Unknown library file format", ValidateResult.Severity.warning, verbosity: ValidateResult.VerbosityLevel.verbose));
            }
            else
            {
                result.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, $"Unknown non-xml library file format", ValidateResult.Severity.warning, verbosity: ValidateResult.VerbosityLevel.verbose));
            }
            return result;
        }

        /// <summary>
        /// Checks one deserialized implant entry; entry.FullDirectoryName must already be set
        /// because every check below resolves files against it.
        /// </summary>
        public static ValidateResult CheckImplantLibrary(ImplantLibraryEntry entry, Settings settings)
        {
            var result = new ValidateResult();
            var implantConfig = new ImplantConfig() { SelectedLibraryEntry = entry };
            // Skipped entries return an empty result, so they report no issues at all.
            if (settings.IgnoreLibsWithKeywords.Contains(entry.Keyword))
                return result;
            // Signature and integrity come first; their result feeds the regulatory clearance
            // check through !presult, so that check depends on this outcome.
            var presult = ImplantDataQualityAnalysis.CheckSignaturesAndIntegrity(implantConfig, entry.FullDirectoryName, settings.CheckForMissingFiles, settings.CheckPartInfos, settings.CheckFileSignatures, ignoreSoftwareVersionConstraint: settings.IgnoreSoftwareVersionConstraint);
            result.Issues.AddRange(presult.Issues);
            result.Issues.AddRange(ImplantDataQualityAnalysis.CheckAllRegulatoryClearances(entry, !presult, forAbutmentCADOnly:settings.CheckMarketClearancesRequiredBySoftwareForAbutmentCADOnly).Issues);
            if (settings.CheckForUnusedFiles)
            {
                result.Issues.AddRange(ImplantDataQualityAnalysis.CheckForUnusedFiles(implantConfig, entry.FullDirectoryName).Issues);
            }
            if (settings.CheckMeshLoading)
            {
                // Every mesh extension plus the crypto file extensions are treated as known when
                // checking mesh loading.
                var allknownExtensions = new HashSet<string>(ExtensionManager.GetExtensionsForAllMeshes().Concat(NotEncryptedByDefaultAttribute.ExtensionsForCryptoFiles));
                // Meshes load into a temporary scene that is disposed as soon as this check ends.
                using (var scene = new TemporaryOrBackgroundThreadScene())
                    result.Issues.AddRange(ImplantDataQualityAnalysis.CheckMeshLoading(entry, entry.FullDirectoryName, scene, actFullLoad: true, allknownExtensions, settings.FindMeshCertificateHandler).Issues);
            }
            if (settings.CheckAllMeshesEncrypted)
            {
                result.Issues.AddRange(ImplantDataQualityAnalysis.CheckAllMeshesEncrypted(entry, entry.FullDirectoryName).Issues);
            }

            return result;
        }

        /// <summary>
        /// Same pipeline as CheckImplantLibrary for sleeve, kit and drill protocol data, but the
        /// directory comes from the file the data was loaded from, and the software version
        /// constraint is always enforced.
        /// </summary>
        public static ValidateResult CheckGenericLibrary(ILibraryDataForDentalScene config, Settings settings)
        {
            var result = new ValidateResult();
            // The first keyword stands for the library; config must have at least one keyword and
            // must also implement ILibraryFileLoadedFromDisk for the next line.
            if (settings.IgnoreLibsWithKeywords.Contains(config.Keywords[0]))
                return result;
            var fullDirectoryName = Path.GetDirectoryName(((ILibraryFileLoadedFromDisk)config).LoadedFromFileInfo.Filename);
            var presult = ImplantDataQualityAnalysis.CheckSignaturesAndIntegrity(config, fullDirectoryName, ignoreSoftwareVersionConstraint: false);
            result.Issues.AddRange(presult.Issues);
            result.Issues.AddRange(ImplantDataQualityAnalysis.CheckAllRegulatoryClearances(config, !presult, forAbutmentCADOnly:settings.CheckMarketClearancesRequiredBySoftwareForAbutmentCADOnly).Issues);
            if (settings.CheckForUnusedFiles)
                result.Issues.AddRange(ImplantDataQualityAnalysis.CheckForUnusedFiles(config, fullDirectoryName, null).Issues);
            if (settings.CheckAllMeshesEncrypted)
                result.Issues.AddRange(ImplantDataQualityAnalysis.CheckAllMeshesEncrypted(config, fullDirectoryName).Issues);
            if (settings.CheckMeshLoading)
            {
                using (var scene = new TemporaryOrBackgroundThreadScene())
                    result.Issues.AddRange(ImplantDataQualityAnalysis.CheckMeshLoading(config, fullDirectoryName, scene, checkNonCritical: true, findMeshCertificateHandler: settings.FindMeshCertificateHandler).Issues);
            }
            // Unlike the implant path, this path also reports viewer mesh files shared between
            // types.
            if (settings.CheckForMeshFilesSharedBetweenTypes)
            {
                result.Issues.AddRange(ImplantDataQualityAnalysis.CheckAllEntriesForViewerObjectFilenamesSharedBetweenTypes(config).Issues);
            }
            return result;
        }

        public static ValidateResult CheckAttachmentLibrary(DirectoryInfo attachmentDir, Settings settings)
        {
            var result = new ValidateResult();

            // The attachment extensions go in as a new set copied from the mixed-case list,
            // together with the three toggles the analysis uses.
            result.Issues.AddRange(ImplantDataQualityAnalysis.CheckAttachmentLibrary(attachmentDir, new HashSet<string>(settings.KnownAttachmentExtensions), settings.CheckForMissingFiles, settings.CheckForUnusedFiles, settings.CheckMeshLoading).Issues);

            return result;
        }

        public static ValidateResult CheckProstheticToothPreset(FileInfo libraryFile, Settings settings)
        {
            var result = new ValidateResult();

            // A null preset is reported with the translated "file does not exist" message.
            var preset = ProstheticToothPreset.LoadFromFile(libraryFile.FullName);
            if (preset != null)
            {
                var presetResult = preset.Validate();
                foreach (var issue in presetResult.Issues)
                {
                    var serializableMessage = ProstheticToothPreset.ValidateResultIssueToString(issue);
                    // Each preset issue is rebuilt with the bare file name and a serializable
                    // message, keeping its severity and verbosity.
                    result.Issues.Add(new ValidateResult.Issue(libraryFile.Name, serializableMessage, issue.Severity, issue.Verbosity));
                }
            }
            else
            {
                result.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, ConfigBase.Translation["ValidateResult.FileDoesNotExist"]));
            }
            return result;
        }

        /// <summary>
        /// File.OpenRead sits outside the stream method's try block, so a missing or locked file
        /// throws here instead of returning null.
        /// </summary>
        public static Type DetermineLibraryTypeOfXmlFile(string fullfilename, out object librarySubTypeIfApplicable, Settings settings)
        {
            using (FileStream stream = File.OpenRead(fullfilename))
            {
                return DetermineLibraryTypeOfXmlStream(stream, fullfilename, out librarySubTypeIfApplicable, settings);
            }
        }

        /// <summary>
        /// Returns the type of the first root element found in KnownLibraryTypeRootsLookup, or
        /// null. For implant entries the out value is the parsed LibraryType (CADProsthetic if the
        /// element is absent). For tooth sets it is the nested set type chosen by file name.
        /// Otherwise it stays null.
        /// </summary>
        public static Type DetermineLibraryTypeOfXmlStream(Stream stream, string fullfilename, out object librarySubTypeIfApplicable, Settings settings)
        {
            librarySubTypeIfApplicable = null;
            try
            {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream))
                {
                    while (reader.Read())
                    {
                        // Other node types, such as the XML declaration, comments and whitespace,
                        // are skipped until the root element is reached.
                        switch (reader.NodeType)
                        {
                            case System.Xml.XmlNodeType.Element:
                            case System.Xml.XmlNodeType.Document:
                                {
                                    if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Depth != 0)
                                        return null;   //Workaround for ProstheticToothSies which result in true otherwise
                                    // Only the first qualifying node is examined; every branch
                                    // below returns, so the rest of the document is never read.
                                    if (settings.KnownLibraryTypeRootsLookup.ContainsKey(reader.Name))
                                    {
                                        var type = settings.KnownLibraryTypeRootsLookup[reader.Name];
                                        if (type == typeof(ImplantLibraryEntry))
                                        {
                                            librarySubTypeIfApplicable = ImplantLibraryType.CADProsthetic;
                                            // ReadToDescendant searches only inside the root
                                            // element. Its inner XML must parse as an enum name,
                                            // e.g. "Sleeve"; any other text makes the whole file
                                            // unrecognized.
                                            if (reader.ReadToDescendant("LibraryType"))
                                            {
                                                string libraryTypeStr = reader.ReadInnerXml();
                                                var enumTry = ImplantLibraryType.CADProsthetic;
                                                if (Enum.TryParse(libraryTypeStr, out enumTry))
                                                    librarySubTypeIfApplicable = enumTry;
                                                else
                                                    return null;
                                            }
                                        }
                                        else if (type == typeof(ProstheticToothSet))
                                        {
                                            // A tooth set file is recognized only if its name
                                            // without extension equals one of the three set
                                            // default file names exactly (case-sensitive); any
                                            // other name returns null.
                                            var filenameWithoutExt = Path.GetFileNameWithoutExtension(fullfilename);
                                            if (filenameWithoutExt == ProstheticToothSet.PosteriorSet.DefaultFilename)
                                                librarySubTypeIfApplicable = typeof(ProstheticToothSet.PosteriorSet);
                                            else if (filenameWithoutExt == ProstheticToothSet.AnteriorUpperSet.DefaultFilename)
                                                librarySubTypeIfApplicable = typeof(ProstheticToothSet.AnteriorUpperSet);
                                            else if (filenameWithoutExt == ProstheticToothSet.AnteriorLowerSet.DefaultFilename)
                                                librarySubTypeIfApplicable = typeof(ProstheticToothSet.AnteriorLowerSet);
                                            else
                                                return null;
                                        }
                                        return type;
                                    }
                                    else
                                        return null; // Normal error: unknown format
                                }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore
            }
            return null;
        }


        /// <summary>
        /// The outer loop runs over drill protocols. Each protocol/implant tuple either becomes a
        /// valid pair or adds one error issue, keyed by the protocol, for each missing part. A
        /// protocol listing three compatible implants with no matching sleeve therefore reports "No
        /// compatible sleeve found" three times. A protocol with no compatible implants yields no
        /// tuples and reports nothing.
        /// </summary>
        public static (List<(ImplantConfig, SurgicalGuideConfiguration)>, List<ValidateResult.Issue>) GetAllImplantAndDrillProtocolCombinationsDrillProtocolFirst()
        {
            var issues = new List<ValidateResult.Issue>();
            var validPairs = new List<(ImplantConfig, SurgicalGuideConfiguration)>();
            foreach (var drillCombo in EnumerateEveryDrillProtocolAndImplantCombination())
            {
                var implantConfig = drillCombo.Item1;
                var sleeve = drillCombo.Item2;
                var kit = drillCombo.Item3;
                var protocol = drillCombo.Item4;

                if (implantConfig == null)
                {
                    issues.Add(new ValidateResult.Issue(protocol, "No compatible implant found", ValidateResult.Severity.error, ValidateResult.VerbosityLevel.detailed));
                }
                if (sleeve == null)
                {
                    issues.Add(new ValidateResult.Issue(protocol, "No compatible sleeve found", ValidateResult.Severity.error, ValidateResult.VerbosityLevel.detailed));
                }
                if (kit == null)
                {
                    issues.Add(new ValidateResult.Issue(protocol, "No compatible kit found", ValidateResult.Severity.error, ValidateResult.VerbosityLevel.detailed));
                }
                if (implantConfig != null && sleeve != null && kit != null)
                {
                    // The pair's guide configuration carries only sleeve and protocol; the matched
                    // kit is used only for the completeness test.
                    validPairs.Add((implantConfig, new SurgicalGuideConfiguration() { Sleeve = sleeve, DrillProtocol = protocol }));
                }
            }
            return (validPairs, issues);
        }


        /// <summary>
        /// Builds a standalone tooth (number 11 by default) on a new parentless jaw, carrying a
        /// planning implant and a deep-cloned guide configuration. Returns null on any null
        /// argument and throws if the implant part cannot be loaded.
        /// </summary>
        public static Tooth CreatePrimaryToothForPreview(ImplantConfig _implantConfig, SurgicalGuideConfiguration surgicalGuideConfiguration, Scene scene, int toothNumber = 11)
        {
            if (_implantConfig == null || surgicalGuideConfiguration == null || scene == null)
            {
                return null;
            }

            // Works on a clone, so configuring the tooth does not change the caller's
            // ImplantConfig.
            var implantConfig = _implantConfig.Clone();
            var primaryTooth = new Jaw(null)
                .GetOrCreateByNumber(toothNumber);
            primaryTooth.SurgicalGuideConfiguration = new SurgicalGuideConfiguration();
            primaryTooth.ImplantConfigSetup = new EvreNor.ImplantLibraryUtility.ImplantConfigSetup();
            var implant = implantConfig.LoadImplantPart(scene, ToothPartType.ImplantForImplantPlanning);
            if (implant == null)
            {
                throw new InvalidOperationException("Failed to load ImplantForImplantPlanning part for primary tooth generation.");
            }
            var planningImplant = new EvreNor.ImplantPlanning.PlanningImplant(implant, scene);
            // The raw implant is wrapped in a PlanningImplant and then taken out of the scene, so
            // the wrapper on the tooth takes its place.
            scene.RemoveObject(implant);
            primaryTooth.AddPart(planningImplant);
            primaryTooth.ImplantConfigSetup.AddConfigToCorrectPositionAndReturnIncompatibleConfigs(new ImplantLibraryUtility.ImplantConfigSet(implantConfig, planningImplant));
            primaryTooth.ImplantConfig = implantConfig;
            // Shallow clone first, then kit, sleeve and protocol are replaced by their CloneDeep
            // results, so the preview does not share those objects with the caller's
            // configuration. An "as" cast of the wrong type gives null.
            var configClone = surgicalGuideConfiguration.CloneShallow();
            configClone.SurgicalKitData = configClone.SurgicalKitData?.CloneDeep() as Kit;
            configClone.Sleeve = configClone.Sleeve?.CloneDeep() as Sleeve;
            configClone.DrillProtocol = configClone.DrillProtocol?.CloneDeep() as DrillProtocol;
            primaryTooth.SurgicalGuideConfiguration = configClone;
            if (primaryTooth.SurgicalGuideConfiguration.Sleeve != null)
            {
                // The drill protocol's sleeve offset overrides the sleeve's own; without a
                // protocol the override is null.
                var sleeveOffsetOverride = primaryTooth.SurgicalGuideConfiguration.DrillProtocol?.SleeveOffset;
                primaryTooth.SurgicalGuideConfiguration.Sleeve.LoadSleeveToTooth(primaryTooth, sleeveOffsetOverride: sleeveOffsetOverride, scene: scene);
            }
            // Falls back to the protocol's kit when the configuration carries no kit of its own.
            if (primaryTooth.SurgicalGuideConfiguration.SurgicalKitData == null)
                primaryTooth.SurgicalGuideConfiguration.SurgicalKitData = primaryTooth.SurgicalGuideConfiguration.DrillProtocol?.Kit;
            return primaryTooth;
        }

        /// <summary>
        /// Expands one implant entry into every type/subtype selection. An entry with two types,
        /// one with three subtypes and one with none, yields 3 + 1 = 4 configs. An entry without
        /// types yields one config with only the entry set, and null types or subtypes are skipped.
        /// </summary>
        static IEnumerable<ImplantConfig> EnumerateAllImplantPlanningSelections(ImplantLibraryEntry implantEntry)
        {
            if (implantEntry == null)
                yield break;

            if (implantEntry.TypeConfig == null || implantEntry.TypeConfig.Count == 0)
            {
                yield return new ImplantConfig()
                {
                    SelectedLibraryEntry = implantEntry,
                };
                yield break;
            }

            foreach (var typeConfig in implantEntry.TypeConfig)
            {
                if (typeConfig == null)
                    continue;
                if (typeConfig.SubtypeConfig == null || typeConfig.SubtypeConfig.Count == 0)
                {
                    yield return new ImplantConfig()
                    {
                        SelectedLibraryEntry = implantEntry,
                        SelectedType = typeConfig,
                        SelectedSubtype = null,
                    };
                }
                else
                {
                    foreach (var subtypeConfig in typeConfig.SubtypeConfig)
                    {
                        if (subtypeConfig == null)
                            continue;
                        yield return new ImplantConfig()
                        {
                            SelectedLibraryEntry = implantEntry,
                            SelectedType = typeConfig,
                            SelectedSubtype = subtypeConfig,
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Lazily yields one tuple for each compatible implant of each protocol. Library lists are
        /// copied once when enumeration starts, and implants are limited to selections passing
        /// IsSelectionValid.
        /// </summary>
        private static IEnumerable<(ImplantConfig, Sleeve, Kit, DrillProtocol)> EnumerateEveryDrillProtocolAndImplantCombination()
        {
            var restrictedProtocols = Config.ProtocolLibrary.Entries.ToList();
            var sleeves = Config.SleeveLibrary.Entries.ToList();
            var implants = ImplantLibrary.ImplantForImplantPlanningEntries
                .SelectMany(EnumerateAllImplantPlanningSelections)
                .Where(implantConfig => implantConfig.IsSelectionValid())
                .ToList();
            var kits = Config.KitLibrary.Entries.ToList();

            foreach (var protocol in restrictedProtocols)
            {
                // Takes the first sleeve, in library order, whose selected CAM descriptor the
                // protocol lists as compatible, or null.
                var sleeve = sleeves.FirstOrDefault(s => protocol.CompatibleSleeves.Contains(s.CAMDescriptorForSelected));
                var kitKeyword = protocol.Kit?.KitKeyword;
                // An empty or missing kit keyword gives a null kit without searching the kit
                // library.
                var kit = !string.IsNullOrEmpty(kitKeyword) ? kits.FirstOrDefault(k => k.KitKeyword == kitKeyword) : null;
                foreach (var implantEntry in protocol.CompatibleImplants)
                {
                    // The first valid implant selection whose compatibility ID (or implant ID)
                    // matches is used; null means no installed implant matches, which the caller
                    // reports.
                    var implant = implants.FirstOrDefault(i => i.GetCompatibilityIDOrImplantID() == implantEntry);
                    yield return (implant, sleeve, kit, protocol);
                }
            }
        }
    }
}
