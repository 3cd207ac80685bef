/*
 * Validates dental library files on disk and gathers the findings into a ValidateResult.
 * LoadAndCheckSingleLibraryFile first filters a file by its name or extension.
 * DetermineLibraryTypeOfXmlFile then reads little more than the XML root element to pick a library
 * type and, where one applies, a sub type. The file is then handed to the matching check method,
 * which delegates to ImplantDataQualityAnalysis and merges the issues it returns. Settings
 * switches individual checks on or off and lazily builds lower-cased lookup sets and a root-name
 * lookup, which are rebuilt whenever the backing array is replaced.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using EvreNor.SurgicalGuide;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace EvreNor
{
    public class LibraryTesterTools
    {
        /// <summary>
        /// Every lookup property below pairs a public array with a cached derived collection; the
        /// array setter drops the cache so the next read rebuilds it from the new array.
        /// </summary>
        public class Settings
        {
            public Boolean IgnoreSoftwareVersionConstraint = false;
            public Boolean? CheckMarketClearancesRequiredBySoftwareForAbutmentCADOnly = null;
            /// <summary>
            /// Compared by exact, case-sensitive match against entry.Keyword in CheckImplantLibrary
            /// and against Keywords[0] in CheckGenericLibrary; a match makes the check return an
            /// empty result.
            /// </summary>
            public String[] IgnoreLibsWithKeywords = new string[] { "Placeholder", "__GenericKit" };
            public Boolean CheckForMissingFiles = true;
            public Boolean CheckPartInfos = true;
            public Boolean CheckFileSignatures = true;
            public Boolean CheckForUnusedFiles = true;
            public Boolean CheckMeshLoading = true;
            public Boolean CheckAllMeshesEncrypted = true;
            public Boolean CheckAllSigsForRecall = true;
            public Boolean CheckForMeshFilesSharedBetweenTypes = true;
            /// <summary>
            /// Passed unchanged as the certificate handler to
            /// ImplantDataQualityAnalysis.CheckMeshLoading by both implant and generic checks.
            /// </summary>
            public Func<String, String, String> FindMeshCertificateHandler = null;

            private HashSet<String> _KnownAttachmentExtensionsLC = null;
            private String[] _KnownAttachmentExtensions = new String[]{ ".stl", ".off", ".sdfa", ".obj" };
            public String[] KnownAttachmentExtensions { get => _KnownAttachmentExtensions; set { _KnownAttachmentExtensions = value; _KnownAttachmentExtensionsLC = null; } }
            /// <summary>
            /// Built on first read and stored; if the array is null the set stays null and is
            /// recomputed on each read.
            /// </summary>
            public HashSet<String> KnownAttachmentExtensionsLC { get => _KnownAttachmentExtensionsLC = _KnownAttachmentExtensionsLC ?? _KnownAttachmentExtensions?.Select(e => e.ToLowerInvariant()).ToHashSet(); }

            private HashSet<String> _KnownLibraryFileExtensionsLC = null;
            private String[] _KnownLibraryFileExtensions = new string[] { ".xml", ".renderEffect", ".barProfile", ".metadata", ".matrix4"};
            public String[] KnownLibraryFileExtensions { get => _KnownLibraryFileExtensions; set { _KnownLibraryFileExtensions = value; _KnownLibraryFileExtensionsLC = null; } }
            /// <summary>
            /// Unlike its siblings this getter has no null check, so KnownLibraryFileExtensions
            /// must be non-null when it is read.
            /// </summary>
            public HashSet<String> KnownLibraryFileExtensionsLC { get => _KnownLibraryFileExtensionsLC = _KnownLibraryFileExtensionsLC ?? _KnownLibraryFileExtensions.Select(e => e.ToLowerInvariant()).ToHashSet(); }
            
            private HashSet<String> _KnownLibraryFileNamesLC = null;
            private String[] _KnownLibraryFileNames = new string[] { "config.xml", "lowerjaw.xml", "upperjaw.xml", "articulatorparameters.xml", "posterior.xml", "anteriorupper.xml", "anteriorlower.xml" };
            public String[] KnownLibraryFileNames { get => _KnownLibraryFileNames; set { _KnownLibraryFileNames = value; _KnownLibraryFileNamesLC = null; } }
            /// <summary>
            /// LoadAndCheckSingleLibraryFile lower-cases the file name before looking it up, so
            /// "Config.XML" matches "config.xml".
            /// </summary>
            public HashSet<String> KnownLibraryFileNamesLC { get => _KnownLibraryFileNamesLC = _KnownLibraryFileNamesLC ?? KnownLibraryFileNames?.Select(e => e.ToLowerInvariant()).ToHashSet(); }
            
            private Dictionary<String, Type> _KnownLibraryTypeRootsLookup = null;
            private Type[] _KnownLibraryTypeRoots = new Type[]
            {
                typeof(Matrix4), typeof(DentalConfig.RenderEffectSettings.RenderEffectSettings), typeof(TranslationContainer),
                typeof(BarProfileFileXML.AttachmentLibrary), typeof(ImplantLibraryEntry),
                typeof(ArticulatorSettings),
                typeof(ToothBow), typeof(ModelLabAnalogEntries), typeof(ModelBuilderLibraryEntry), typeof(ProstheticToothSet), typeof(ProstheticToothPreset), typeof(EvreNor.SmileDesign.ProportionGuideLibrary), typeof(JawMovementFileFormats.MovementRegisterInfo),
                typeof(BarProfileSerializationStringHolder)
            };
            public Type[] KnownLibraryTypeRoots { get => _KnownLibraryTypeRoots; set { _KnownLibraryTypeRoots = value; _KnownLibraryTypeRootsLookup = null; } }
            /// <summary>
            /// Each type is keyed by its XmlRoot ElementName when that is non-empty, else by its
            /// class name; a type marked [XmlRoot("Foo")] is found under "Foo". Keys use the
            /// default case-sensitive comparer, matching reader.Name exactly, and ToDictionary
            /// throws if two types resolve to the same key.
            /// </summary>
            public Dictionary<String, Type> KnownLibraryTypeRootsLookup { get => _KnownLibraryTypeRootsLookup = _KnownLibraryTypeRootsLookup ?? _KnownLibraryTypeRoots?.ToDictionary(t => (t.GetCustomAttribute(typeof(System.Xml.Serialization.XmlRootAttribute)) as System.Xml.Serialization.XmlRootAttribute) is var attribute && !String.IsNullOrEmpty(attribute?.ElementName) ? attribute.ElementName : t.Name, t => t); }
        }

        /// <summary>
        /// Never throws for a bad library format; unknown names, extensions or root elements become
        /// critical issues shown at every verbosity.
        /// </summary>
        public static ValidateResult LoadAndCheckSingleLibraryFile(FileInfo libraryFile, Settings settings)
        {
            ValidateResult libraryIssuesAndPossiblyWarnings = new ValidateResult();

            // Either test suffices: "posterior.xml" passes on name, "x.barProfile" on extension
            // alone.
            bool knownLibraryFilename = settings.KnownLibraryFileNamesLC.Contains(libraryFile.Name.ToLowerInvariant());
            bool knownLibraryExtension = settings.KnownLibraryFileExtensionsLC.Contains(libraryFile.Extension.ToLowerInvariant());

            if (knownLibraryFilename || knownLibraryExtension)
            {
                // The sub type is a boxed ImplantLibraryType for implant entries, a Type for
                // prosthetic tooth sets, and null otherwise.
                Type libraryType = DetermineLibraryTypeOfXmlFile(libraryFile.FullName, out object librarySubTypeIfApplicable, settings);
                if (libraryType == typeof(ImplantLibraryEntry))
                {
                    // The cases are constant patterns on a boxed enum, so they match only an
                    // ImplantLibraryType of that value; any other value falls to default.
                    switch (librarySubTypeIfApplicable)
                    {
                        case ImplantLibraryType.Sleeve:
                        {
                            SleeveLibrary sleeveLib = new SleeveLibrary();
                            if (sleeveLib.LoadFromFile(libraryFile.FullName) == false)
                            {
                                // A failed load breaks out of the switch before
                                // CheckGenericLibrary, so no further checks run for this file.
                                libraryIssuesAndPossiblyWarnings.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, "Failed to load (possibly due to duplicate keywords)"));
                                break;
                            }
                            libraryIssuesAndPossiblyWarnings += CheckGenericLibrary(sleeveLib.Entries.FirstOrDefault(), settings);
                            break;
                        }
                        case ImplantLibraryType.SurgicalKit:
                        {
                            KitLibrary kitLib = new KitLibrary();
                            if (kitLib.LoadFromFile(libraryFile.FullName) == false)
                            {
                                libraryIssuesAndPossiblyWarnings.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, "Failed to load (possibly due to duplicate keywords)"));
                                break;
                            }
                            // A kit library may hold several entries, so the one loaded from this
                            // very file is picked, comparing paths case-insensitively, and its
                            // first signed entry is what gets checked.
                            ILibraryDataForDentalScene kit = kitLib.Entries.First(e => e.LoadedFromFileInfo != null && e.LoadedFromFileInfo.Filename.Equals(libraryFile.FullName, StringComparison.InvariantCultureIgnoreCase)).FirstLibraryEntryWithSignature as ILibraryDataForDentalScene;
                            libraryIssuesAndPossiblyWarnings += CheckGenericLibrary(kit, settings);
                            break;
                        }
                        case ImplantLibraryType.DrillProtocol:
                        {
                            DrillProtocolLibrary drillProtocol = new DrillProtocolLibrary();
                            if (drillProtocol.LoadFromFile(libraryFile.FullName) == false)
                            {
                                libraryIssuesAndPossiblyWarnings.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, "Failed to load (possibly due to duplicate keywords)"));
                                break;
                            }
                            libraryIssuesAndPossiblyWarnings += CheckGenericLibrary(drillProtocol.Entries.FirstOrDefault(), settings);
                            break;
                        }
                        case ImplantLibraryType.CADProsthetic:
                        case ImplantLibraryType.Implant:
                        case ImplantLibraryType.StockAbutment:
                        case ImplantLibraryType.Fixation:
                        {
                            // Any exception from opening, deserializing or checking becomes a
                            // single issue naming only the exception type.
                            try
                            {
                                // FileShare.ReadWrite lets the file be opened even while another
                                // handle holds it open for writing.
                                using (FileStream file = new FileStream(libraryFile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    ImplantLibraryEntry entry = ImplantLibraryEntry.DeserializeObjectFromXml(file);
                                    entry.Initialize();
                                    // CheckImplantLibrary resolves config and mesh files from
                                    // FullDirectoryName, so it must be set before that call.
                                    entry.FullDirectoryName = Path.GetDirectoryName(libraryFile.FullName);
                                    libraryIssuesAndPossiblyWarnings += CheckImplantLibrary(entry, settings);
                                }
                            }
                            catch (Exception ex)
                            {
                                libraryIssuesAndPossiblyWarnings.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, $"Loading triggered {ex.GetType().ToString()}"));
                            }
                            break;
                        }
                        default:
                        {
                            libraryIssuesAndPossiblyWarnings.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, $"Unsupported ImplantLibraryType {librarySubTypeIfApplicable.ToString()}", ValidateResult.Severity.Critical, ValidateResult.VerbosityLevel.Always));
                            break;
                        }
                    }
                }
                else if (libraryType == typeof(BarProfileFileXML.AttachmentLibrary))
                {
                    // Attachment libraries are checked as a whole directory, not as the single
                    // file that was passed in.
                    libraryIssuesAndPossiblyWarnings += CheckAttachmentLibrary(libraryFile.Directory, settings);
                }
                else if (libraryType == typeof(ProstheticToothPreset))
                {
                    libraryIssuesAndPossiblyWarnings += CheckProstheticToothPreset(libraryFile, settings);
                }
                else if (libraryType != null)
                {
                    // Reached for recognised roots without a dedicated check here, such as Matrix4
                    // or ArticulatorSettings.
                    libraryIssuesAndPossiblyWarnings.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, $"Unsupported library file format ({(libraryType != null ? libraryType.ToString() : "null")})", ValidateResult.Severity.Critical, ValidateResult.VerbosityLevel.Always));
                }
                else
                {
                    // Null arrives when the root element is not in the lookup, the sub type cannot
                    // be resolved, or the XML could not be read.
                    libraryIssuesAndPossiblyWarnings.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, "Unknown library file format", ValidateResult.Severity.Critical, ValidateResult.VerbosityLevel.Always));
                }
            }
            else
            {
                libraryIssuesAndPossiblyWarnings.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, "Unknown non-xml library file format", ValidateResult.Severity.Critical, ValidateResult.VerbosityLevel.Always));
            }

            return libraryIssuesAndPossiblyWarnings;
        }

        /// <summary>
        /// Runs the signature check first, because its result feeds the regulatory clearance check;
        /// the remaining checks follow as Settings allows, each appending its issues.
        /// </summary>
        public static ValidateResult CheckImplantLibrary(ImplantLibraryEntry entry, Settings settings)
        {
            ValidateResult libraryIssuesAndPossiblyWarnings = new ValidateResult();

            ImplantConfig config = new ImplantConfig() { SelectedLibraryEntry = entry };
            // The keyword filter runs after the config object has been built, and an ignored
            // library yields an empty, issue-free result.
            if (settings.IgnoreLibsWithKeywords.Contains(entry.Keyword))
            { return libraryIssuesAndPossiblyWarnings; }
            string configPath = Path.Combine(entry.FullDirectoryName, "config.xml");
            // The missing-file, part-info, signature and software-version switches from Settings
            // are passed straight through to this call.
            ValidateResult signatureCheckIssuesAndPossiblyWarnings = ImplantDataQualityAnalysis.CheckSignaturesAndIntegrity(config, entry.FullDirectoryName, settings.CheckForMissingFiles, settings.CheckPartInfos, settings.CheckFileSignatures, preventMultiCheckOfSigsAndFilesystem: true, settings.IgnoreSoftwareVersionConstraint);
            libraryIssuesAndPossiblyWarnings.Issues.AddRange(signatureCheckIssuesAndPossiblyWarnings.Issues);
            // The signature result is compared with false through ValidateResult's own operator,
            // and that outcome is passed on to the clearance check.
            libraryIssuesAndPossiblyWarnings.Issues.AddRange(ImplantDataQualityAnalysis.CheckAllRegulatoryClearances(entry, signatureCheckIssuesAndPossiblyWarnings == false, settings.CheckMarketClearancesRequiredBySoftwareForAbutmentCADOnly).Issues);
            
            if (settings.CheckForUnusedFiles)
            {
                libraryIssuesAndPossiblyWarnings.Issues.AddRange(ImplantDataQualityAnalysis.CheckForUnusedFiles(config, entry.FullDirectoryName).Issues);
            }      
            if (settings.CheckMeshLoading)
            {
                // Every mesh extension and every crypto-file extension is collected into one set
                // and passed to the mesh-loading check as extToPrintWarningIfNotFoundInMetadata.
                HashSet<String> extToPrintWarningIfNotFoundInMetadata = new HashSet<string>(ExtensionManager.GetExtensionsForAllMeshes().Concat(NotEncryptedByDefaultAttribute.ExtensionsForCryptoFiles));
                // The temporary scene exists only for the mesh-loading check and is disposed
                // straight after it.
                using (var tempScene = new TemporaryOrBackgroundThreadScene())
                {
                    libraryIssuesAndPossiblyWarnings.Issues.AddRange(ImplantDataQualityAnalysis.CheckMeshLoading(entry, entry.FullDirectoryName, tempScene, requireSceneUpdate: true, extToPrintWarningIfNotFoundInMetadata, settings.FindMeshCertificateHandler).Issues);
                }
            }
            if (settings.CheckAllMeshesEncrypted)
            {
                libraryIssuesAndPossiblyWarnings.Issues.AddRange(ImplantDataQualityAnalysis.CheckAllMeshesEncrypted(entry, entry.FullDirectoryName).Issues);
            }
            return libraryIssuesAndPossiblyWarnings;
        }
        /// <summary>
        /// Unlike the implant path, the three signature-related checks always run here regardless
        /// of Settings, and IgnoreSoftwareVersionConstraint is not passed on. The encryption check
        /// runs before mesh loading, and a check for mesh files shared between types is added.
        /// </summary>
        public static ValidateResult CheckGenericLibrary(ILibraryDataForDentalScene config, Settings settings)
        {
            ValidateResult libraryIssuesAndPossiblyWarnings = new ValidateResult();

            // Only the first keyword is tested, so config.Keywords must hold at least one element.
            if (settings.IgnoreLibsWithKeywords.Contains(config.Keywords[0]))
            { return libraryIssuesAndPossiblyWarnings; }
            // The library directory comes from the file the entry was loaded from, so
            // LoadedFromFileInfo must be set.
            string fullDirectoryName = Path.GetDirectoryName(config.LoadedFromFileInfo.Filename);
            ValidateResult signatureCheckIssuesAndPossiblyWarnings = ImplantDataQualityAnalysis.CheckSignaturesAndIntegrity(config, fullDirectoryName, true, true, true, preventMultiCheckOfSigsAndFilesystem: true, falseOrNullToEmptyCollection:true);
            libraryIssuesAndPossiblyWarnings.Issues.AddRange(signatureCheckIssuesAndPossiblyWarnings.Issues);
            libraryIssuesAndPossiblyWarnings.Issues.AddRange(ImplantDataQualityAnalysis.CheckAllRegulatoryClearances(config, signatureCheckIssuesAndPossiblyWarnings == false, settings.CheckMarketClearancesRequiredBySoftwareForAbutmentCADOnly).Issues);
            
            if (settings.CheckForUnusedFiles)
            {
                libraryIssuesAndPossiblyWarnings.Issues.AddRange(ImplantDataQualityAnalysis.CheckForUnusedFiles(config, fullDirectoryName).Issues);
            }
            if (settings.CheckAllMeshesEncrypted)
            {
                libraryIssuesAndPossiblyWarnings.Issues.AddRange(ImplantDataQualityAnalysis.CheckAllMeshesEncrypted(config, fullDirectoryName).Issues);
            }
            
            if (settings.CheckMeshLoading)
            {
                using (var tempScene = new TemporaryOrBackgroundThreadScene())
                {
                    libraryIssuesAndPossiblyWarnings.Issues.AddRange(ImplantDataQualityAnalysis.CheckMeshLoading(config, fullDirectoryName, tempScene, requireSceneUpdate: true, certificateHandler: settings.FindMeshCertificateHandler).Issues);
                }
            }
            if (settings.CheckForMeshFilesSharedBetweenTypes)
            {
                libraryIssuesAndPossiblyWarnings.Issues.AddRange(ImplantDataQualityAnalysis.CheckAllEntriesForViewerObjectFilenamesSharedBetweenTypes(config).Issues);
            }

            return libraryIssuesAndPossiblyWarnings;
        }

        public static ValidateResult CheckAttachmentLibrary(DirectoryInfo attachmentDir, Settings settings)
        {
            ValidateResult libraryIssuesAndPossiblyWarnings = new ValidateResult();
            // The raw KnownAttachmentExtensions are copied into a case-sensitive set here; the
            // lower-cased KnownAttachmentExtensionsLC is not used.
            libraryIssuesAndPossiblyWarnings.Issues.AddRange(ImplantDataQualityAnalysis.CheckAttachmentLibrary(attachmentDir, new HashSet<string>(settings.KnownAttachmentExtensions), settings.CheckForMissingFiles, settings.CheckForUnusedFiles, settings.CheckMeshLoading).Issues);

            return libraryIssuesAndPossiblyWarnings;
        }

        public static ValidateResult CheckProstheticToothPreset(FileInfo libraryFile, Settings settings)
        {
            ValidateResult libraryIssuesAndPossiblyWarnings = new ValidateResult();

            // Becomes null if either LoadFromFile or Validate returns null; both cases are
            // reported below as a missing file.
            List < ValidateResult.Issue > issues = ProstheticToothPreset.LoadFromFile(libraryFile.FullName)?.Validate()?.Issues;
            if(issues != null)
            {
                foreach (ValidateResult.Issue issue in issues)
                {
                    // Each issue is re-created with its text formatted by ProstheticToothPreset
                    // and keyed by the bare file name, keeping the original severity and
                    // verbosity.
                    libraryIssuesAndPossiblyWarnings.Issues.Add(new ValidateResult.Issue(libraryFile.Name, ProstheticToothPreset.ValidateResultIssueToString(issue), severity: issue.Severity, verbosity: issue.Verbosity));
                }
            }
            else
            {
                libraryIssuesAndPossiblyWarnings.Issues.Add(new ValidateResult.Issue(libraryFile.FullName, ConfigBase.Translation["ValidateResult.FileDoesNotExist"]));
            }

            return libraryIssuesAndPossiblyWarnings;
        }


        public static Type DetermineLibraryTypeOfXmlFile(String fullfilename, out object librarySubTypeIfApplicable, Settings settings)
        {
            // The file stays open only for the detection and is disposed when it returns, before
            // any loader reopens it.
            using (FileStream stream = File.OpenRead(fullfilename))
            {
                return DetermineLibraryTypeOfXmlStream(stream, fullfilename, out librarySubTypeIfApplicable, settings);
            }
        }


        /// <summary>
        /// Reads forward only until the first element, which is taken as the root, so it does not
        /// parse the whole document. It returns null for unknown roots, unresolvable sub types, or
        /// any exception.
        /// </summary>
        public static Type DetermineLibraryTypeOfXmlStream(Stream stream, String fullfilename, out object librarySubTypeIfApplicable, Settings settings)
        {
            // Assigned before the try block so the out value is null on every early return and
            // after a swallowed exception.
            librarySubTypeIfApplicable = null;
            try
            {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == System.Xml.XmlNodeType.Element || reader.NodeType == System.Xml.XmlNodeType.Document)
                        {
                            //first element/root
                            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Depth != 0)
                                return null;//invalid doc
                            // reader.Name includes any namespace prefix, so a prefixed root such
                            // as "x:Foo" will not match a lookup key "Foo".
                            if (settings.KnownLibraryTypeRootsLookup.ContainsKey(reader.Name))
                            {
                                Type type = settings.KnownLibraryTypeRootsLookup[reader.Name];

                                if (type == typeof(ImplantLibraryEntry))
                                {
                                    // An implant file with no LibraryType element is therefore
                                    // treated as CADProsthetic.
                                    librarySubTypeIfApplicable = ImplantLibraryType.CADProsthetic; //old backwards compat, implants didnt have a LibraryType property as they only did CAD
                                    // Moves to the first LibraryType element anywhere below the
                                    // root, not only among its direct children.
                                    if (reader.ReadToDescendant(nameof(ImplantLibraryEntry.LibraryType)))
                                    {
                                        // For "<LibraryType>Sleeve</LibraryType>" this gives
                                        // "Sleeve", and TryParse yields ImplantLibraryType.Sleeve.
                                        // The parse is case-sensitive, so "sleeve" fails, and it
                                        // also accepts numeric strings.
                                        String LibraryType = reader.ReadInnerXml();
                                        ImplantLibraryType librarySubType = ImplantLibraryType.CADProsthetic;
                                        if (Enum.TryParse(LibraryType, out librarySubType))
                                        {
                                            librarySubTypeIfApplicable = librarySubType;
                                        }
                                        else
                                        {
                                            return null;//invalid doc
                                        }
                                    }
                                }
                                else if (type == typeof(ProstheticToothSet))
                                {
                                    // Tooth sets carry no type marker, so the sub type comes from
                                    // an exact, case-sensitive match of the file name against each
                                    // set's DefaultFilename.
                                    String filenameWithoutExt = Path.GetFileNameWithoutExtension(fullfilename);
                                    if (filenameWithoutExt == ProstheticToothSet.PosteriorSet.DefaultFilename)
                                    {
                                        librarySubTypeIfApplicable = typeof(ProstheticToothSet.PosteriorSet);
                                    }
                                    else if (filenameWithoutExt == ProstheticToothSet.AnteriorUpperSet.DefaultFilename)
                                    {
                                        librarySubTypeIfApplicable = typeof(ProstheticToothSet.AnteriorUpperSet);
                                    }
                                    else if (filenameWithoutExt == ProstheticToothSet.AnteriorLowerSet.DefaultFilename)
                                    {
                                        librarySubTypeIfApplicable = typeof(ProstheticToothSet.AnteriorLowerSet);
                                    }
                                    else
                                    {
                                        return null;//invalid doc
                                    }
                                }

                                return type;
                            }
                            else
                            {
                                return null;//invalid doc
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            // Reached when no element was found or when reading threw, for example on an empty or
            // malformed file.
            return null;
        }


    }
}
