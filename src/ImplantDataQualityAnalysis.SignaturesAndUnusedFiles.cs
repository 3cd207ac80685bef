/*
 * Checks an implant or generic library folder on disk against its configuration and collects
 * findings as issues in a ValidateResult instead of throwing. The ImplantConfig overload works
 * from the selected library entry. It checks config.xml, the folder name, the root keyword,
 * recalled and version-constrained signatures and the required info signature, then optionally
 * missing files, part-info files and per-file signatures. The ILibraryDataForDentalScene overload
 * relies mostly on flags that object already computes. CheckForUnusedFiles reports top-level files
 * that no part-info mesh reference claims. Each method keeps its own case-insensitive
 * file-existence cache for the length of one call.
 */
using DentalBase;
using DentalConfig;
using DentalConfig.GenericLibrary;
using EvreNor;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using static DentalConfig.GenericLibrary.ValidateResult;
using EvreNor.LibraryPartInfoNS;
using EvreNor.SurgicalGuide;

namespace EvreNor
{
    public static partial class ImplantDataQualityAnalysis
    {
        /// <summary>
        /// Runs checks in a fixed order, because sigIsValid, computed from the required info
        /// signature, later gates both the part-info signature report and the whole per-file
        /// signature check. The three check flags turn whole sections on or off.
        /// checkAllSpecifiedInfoSignatureVersions also verifies every other signature version that
        /// has text.
        /// </summary>
        public static ValidateResult CheckSignaturesAndIntegrity(ImplantConfig config, string directory, bool checkForMissingFiles = true, bool checkPartInfos = true, bool checkFileSignatures = true, bool checkAllSpecifiedInfoSignatureVersions = false, bool ignoreSoftwareVersionConstraint = false)
        {
            var result = new ValidateResult();
            var entry = config.SelectedLibraryEntry;

            // Without config.xml nothing else is examined, so the returned result holds exactly
            // this one issue.
            if (!File.Exists(Path.Combine(directory, "config.xml")))
            {
                result.Issues.Add(new Issue(config, ConfigBase.Translation["ValidateResult.ConfigXmlMissing"], Severity.Info, VerbosityLevel.Level1));
                return result;
            }

            // The findings of the folder-name and root-keyword helpers are added to this result
            // through ValidateResult's + operator.
            result += CheckFolderName(config, directory);
            result += CheckRootKeyword(entry, directory);

            // An entry with no possible selections is only reported; the remaining checks still
            // run.
            if (!config.SelectedLibraryEntry.PossibleSelections.Any())
            {
                result.Issues.Add(new Issue(config, ConfigBase.Translation["ValidateResult.LibraryContainsNoEntries"], Severity.Info, VerbosityLevel.Level1));
            }

            // Walks every signature version, newest first, and skips versions whose signature text
            // is empty. Any stops at the first signature found on the implant recall list, so at
            // most one issue is added however many are recalled.
            var anyRecalledSignature = InfoSignatureBase.AllSignatureVersionsOrderedDescending.Select(sigVersionType => entry.InfoSignatureByType(sigVersionType)).Select(sig => sig.Signature).Where(signature => !string.IsNullOrEmpty( signature)).Any(signature => RecalledLibrarySignatureManager.IsRecalledLibrarySignature(signature, LibrarySignatureType.Implant));
            if (anyRecalledSignature)
            {
                result.Issues.Add(new Issue(config, ConfigBase.Translation["ValidateResult.HasRecalledSignature"], Severity.Info, VerbosityLevel.Level0));
            }
            // If the caller chose to ignore the constraint, the mismatch is raised to a Warning at
            // Level2; otherwise it is an Info at Level1.
            if (entry.SoftwareVersionConstraintSpecified && !entry.SoftwareVersionConstraint.IsMatch)
            {
                result.Issues.Add(new Issue(config, ConfigBase.Translation["ValidateResult.SoftwareVersionConstraintMismatch"], ignoreSoftwareVersionConstraint ? Severity.Warning : Severity.Info, ignoreSoftwareVersionConstraint ? VerbosityLevel.Level2 : VerbosityLevel.Level1));
            }

            var requiredInfoSignature = entry.RequiredInfoSignature;
            // A V1 signature is not verified cryptographically here. Instead the value computed by
            // ImplantHelper.UseConfiguration(entry) must equal entry.InfoSignature. Every later
            // version calls its own VerifySignature.
            var sigIsValid = requiredInfoSignature is InfoSignatureV1 ?
                ImplantHelper.UseConfiguration(entry) == entry.InfoSignature :
                requiredInfoSignature.VerifySignature();
            // sigIsValid is read again below: when it is false, part-info files are not reported
            // for invalid signatures and no per-file signature is compared.
            if (!sigIsValid)
            {
                result.Issues.Add(new Issue(config, ConfigBase.Translation.StringFormat("ValidateResult.RequiredInfoSignatureInvalid", requiredInfoSignature.Version), Severity.Info, VerbosityLevel.Level2));
            }

            if (checkAllSpecifiedInfoSignatureVersions)
            {
                var allSignatureVersions = InfoSignatureBase.AllSignatureVersionsOrderedDescending.Select(sigVersionType => entry.InfoSignatureByType(sigVersionType));
                // The required version was already checked above, so it is excluded here, as are
                // versions with no signature text. V1 and later versions are tested the same way
                // as the required signature.
                foreach (var sig in allSignatureVersions.Where(s => !string.IsNullOrEmpty(s.Signature) && s.Version != requiredInfoSignature.Version))
                {
                    bool sigIsValid2 = false;
                    if (sig is InfoSignatureV1)
                    {
                        sigIsValid2 = ImplantHelper.UseConfiguration(entry) == sig.Signature;
                    }
                    else
                    {
                        sigIsValid2 = sig.VerifySignature();
                    }
                    if (!sigIsValid2)
                    {
                        result.Issues.Add(new Issue(config, ConfigBase.Translation.StringFormat("ValidateResult.InvalidInfoSignatureV", sig.Version), Severity.Info, VerbosityLevel.Level2));
                    }
                }

            }
            // These are filenames relative to directory; every section below combines them with
            // it.
            var signedFiles = entry.FilenamesToIncludeInFileSignatures;

            // caching:
            var fileExistsCache = new Dictionary<string, bool>();
            // The key is lowercased, so paths that differ only in case share one File.Exists
            // lookup. The first answer for a key is reused for the rest of the call.
            Func<string, bool> FileExistCached = (fullFilename) =>
            {
                var key = fullFilename.ToLowerInvariant();
                if (!fileExistsCache.ContainsKey(key))
                    fileExistsCache[key] = File.Exists(fullFilename);

                return fileExistsCache[key];
            };

            if (checkForMissingFiles)
            {
                foreach (var file in signedFiles)
                {
                    var fullFileName = Path.Combine(directory, file);
                    // Each missing signed file gives a Level0 issue; the file-signature loop
                    // further down skips files reported here.
                    if (!FileExistCached(fullFileName))
                        result.Issues.Add(new Issue(config, fullFileName, ConfigBase.Translation["ValidateResult.FileDoesNotExist"], Severity.Info, VerbosityLevel.Level0));
                }
            }

            if (checkPartInfos)
            {
                foreach (var file in signedFiles)
                {
                    // The part-info file sits beside the signed file, named as the full signed
                    // filename with LibraryPartInfo.FileExtension appended.
                    var fullFileName = Path.Combine(directory, file + LibraryPartInfo.FileExtension);

                    if (FileExistCached(fullFileName))
                    {
                        // Verwendete Schlüssel finden
                        var dictionaryOfUsedKeys = entry.FindSelectionsAndMembersUsingThisFileSignaturesFilename(file, true).Keys;
                        // A scratch config is switched to each selection in turn so that
                        // SelectedPartInfoPublicKey reflects that selection, while the caller's
                        // config stays unchanged.
                        var tmpConfig = new ImplantConfig();
                        var dictionaryOfUsedKeys2 = new Dictionary<string, IImplantLibraryEntry>();
                        foreach (var dictionaryOfUsedKey in dictionaryOfUsedKeys)
                        {
                            tmpConfig.SetSelectedRecursive(dictionaryOfUsedKey);
                            var publicKey = tmpConfig.SelectedPartInfoPublicKey;
                            // A selection without its own key falls back to
                            // DefaultPartInfoPublicKey, so all such selections form one group. The
                            // dictionary keeps the first selection per distinct key XML. Example:
                            // three selections, two sharing key A and one using key B, give two
                            // entries and the "more than one public key" issue.
                            var publicKeyXmlStr = publicKey?.RSA.ToXmlString(false) ?? LibraryPartInfo.DefaultPartInfoPublicKey;
                            if (!dictionaryOfUsedKeys2.ContainsKey(publicKeyXmlStr))
                            {
                                dictionaryOfUsedKeys2.Add(publicKeyXmlStr, dictionaryOfUsedKey);
                            }
                        }
                        // Wenn es mehr als einen Eintrag hat -> dann ist es nicht eindeutig.
                        if (dictionaryOfUsedKeys2.Count > 1)
                        {
                            result.Issues.Add(new Issue(config, fullFileName, ConfigBase.Translation["ValidateResult.PartInfoHasMoreThanOnePublicKey"], Severity.Info, VerbosityLevel.Level2));
                        }
                        else if (dictionaryOfUsedKeys2.Count == 0)
                        {
                            result.Issues.Add(new Issue(config, fullFileName, ConfigBase.Translation["ValidateResult.PartInfoHasEmptyPublicKey"], Severity.Info, VerbosityLevel.Level2));
                        }
                        var selectedEntryToUse = dictionaryOfUsedKeys2.FirstOrDefault();
                        // On an empty dictionary FirstOrDefault returns the default pair, so
                        // resetValue is false and the scratch config falls back to the caller's
                        // selected entry before loading.
                        var resetValue = !selectedEntryToUse.Equals(default(KeyValuePair<string, IImplantLibraryEntry>));

                        tmpConfig.SetSelectedRecursive(resetValue ? selectedEntryToUse.Value : config.SelectedLibraryEntry);
                        LibraryPartInfo partInfo = null;

                        try
                        {
                            // The load uses the scratch config, whose selection supplies the key
                            // context. A thrown exception and a null return both end up as the
                            // failed-to-load issue below.
                            partInfo = LibraryPartInfo.LoadFromFile(fullFileName, tmpConfig, ignoreSoftwareVersionConstraint);
                        }
                        catch (Exception)
                        {
                            // ignore possible exception, because it is already recorded.
                        }
                        if (partInfo == null)
                        {
                            // Issues in this block are attached to the scratch config, not the
                            // caller's, so they carry the selection used for loading.
                            result.Issues.Add(new Issue(tmpConfig, fullFileName, ConfigBase.Translation["ValidateResult.PartInfoFailedToLoad"], Severity.Info, VerbosityLevel.Level0));
                        }
                        else
                        {
                            if (partInfo.IsRecalled)
                            {
                                result.Issues.Add(new Issue(tmpConfig, fullFileName, ConfigBase.Translation["ValidateResult.PartInfoIsRecalled"], Severity.Info, VerbosityLevel.Level0));
                            }
                            // An invalid part-info signature is only reported while the required
                            // info signature is valid.
                            if (!partInfo.HadValidSignatureOnLoad && sigIsValid)
                            {
                                result.Issues.Add(new Issue(tmpConfig, fullFileName, ConfigBase.Translation["ValidateResult.PartInfoHasInvalidSignature"], Severity.Info, VerbosityLevel.Level2));
                            }
                            // Every allowed info signature of the part-info is checked against
                            // both the implant and the generic-library recall lists. A match is
                            // the only Warning raised in the part-info section.
                            if (partInfo.AllowedInfoSignatures.Where(sig => RecalledLibrarySignatureManager.IsRecalledLibrarySignature(sig, LibrarySignatureType.Implant) || RecalledLibrarySignatureManager.IsRecalledLibrarySignature(sig, LibrarySignatureType.GenericLibrary)).Any())
                            {
                                result.Issues.Add(new Issue(tmpConfig, fullFileName, ConfigBase.Translation["ValidateResult.PartInfoReferencesRecalledLibrarySignature"], Severity.Warning, VerbosityLevel.Level2));
                            }
                        }

                    }
                }
            }
            if (checkFileSignatures)
            {
                // With an invalid required info signature, the stored file signatures are not
                // compared at all.
                if (sigIsValid)
                {
                    foreach (var file in signedFiles)
                    {
                        var fullFileName = Path.Combine(directory, file);
                        var sig = entry.GetFileSignature(file);
                        // The file's signature is computed only when a stored signature exists and
                        // the file is present; otherwise fileSign stays null. A missing file with
                        // a stored signature therefore fails the comparison below.
                        var fileSign = sig == null || !FileExistCached(fullFileName) ? null : ImplantHelper.GetResultFromFile(fullFileName);
                        if (sig == null || sig != fileSign)
                        {
                            // Skipping files already reported missing avoids a second issue for
                            // the same file. When checkForMissingFiles is false, a missing file
                            // with a stored signature is reported as an invalid signature instead.
                            if (checkForMissingFiles && !FileExistCached(fullFileName))
                                continue; // file already reported missing.
                            // No stored signature gives FileSignatureMissing; a stored signature
                            // that differs from the computed one gives FileSignatureInvalid.
                            var translationKey = sig == null ? "ValidateResult.FileSignatureMissing" : "ValidateResult.FileSignatureInvalid";
                            result.Issues.Add(new Issue(config, fullFileName, ConfigBase.Translation[translationKey], Severity.Info, VerbosityLevel.Level2));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the ImplantConfig overload, ignoreSoftwareVersionConstraint is a required third
        /// parameter. Every issue is built with the extra true argument. Detail checks run only
        /// when the data reports it is not signed and of integrity, while the
        /// info-signature-version and missing-file checks run regardless.
        /// </summary>
        public static ValidateResult CheckSignaturesAndIntegrity(ILibraryDataForDentalScene libraryDataWithSig, string directory, bool ignoreSoftwareVersionConstraint, bool checkForMissingFiles = true, bool checkPartInfos = true, bool checkFileSignatures = true, bool checkAllSpecifiedInfoSignatureVersions = false)
        {
            var result = new ValidateResult();

            if (!File.Exists(Path.Combine(directory, "config.xml")))
            {
                result.Issues.Add(new Issue(libraryDataWithSig, ConfigBase.Translation["ValidateResult.ConfigXmlMissing"], Severity.Info, VerbosityLevel.Level1, true));
                return result;
            }

            // caching:
            var fileExistsCache = new Dictionary<string, bool>();
            Func<string, bool> FileExistCached = (fullFilename) =>
            {
                var key = fullFilename.ToLowerInvariant();
                if (!fileExistsCache.ContainsKey(key))
                    fileExistsCache[key] = File.Exists(fullFilename);

                return fileExistsCache[key];
            };

            IInfoSignature invalidRequiredInfoSig = null;
            // The data object's own integrity flag decides whether the detailed diagnosis below
            // runs at all.
            if (!libraryDataWithSig.IsSignedAndOfIntegrity)
            {
                if (libraryDataWithSig.HasRecalledSignature)
                {
                    result.Issues.Add(new Issue(libraryDataWithSig, ConfigBase.Translation["ValidateResult.HasRecalledSignature"], Severity.Info, VerbosityLevel.Level0, true));
                }
                if (libraryDataWithSig.SoftwareVersionConstraintMismatch)
                {
                    // Unlike the ImplantConfig overload, a mismatch that is not ignored is
                    // reported at Level0 here.
                    result.Issues.Add(new Issue(libraryDataWithSig, ConfigBase.Translation["ValidateResult.SoftwareVersionConstraintMismatch"], ignoreSoftwareVersionConstraint ? Severity.Warning : Severity.Info, ignoreSoftwareVersionConstraint ? VerbosityLevel.Level2 : VerbosityLevel.Level0, true));
                }
                var infoSig = libraryDataWithSig.GenericLibraryEntrySource?.RequiredInfoSignature;
                // A missing generic library source or a missing required signature counts as
                // invalid, and the issue is then formatted with a null version.
                var sigIsValid = infoSig?.VerifySignature() ?? false;
                if (!sigIsValid)
                {
                    result.Issues.Add(new Issue(libraryDataWithSig, ConfigBase.Translation.StringFormat("ValidateResult.RequiredInfoSignatureInvalid", infoSig?.Version), Severity.Info, VerbosityLevel.Level2, true));
                    invalidRequiredInfoSig = infoSig;
                }
                // Part-info and file signature details are only examined when the data is signed,
                // or when the constraint is ignored and the source reports a signed config under
                // that condition.
                if (libraryDataWithSig.IsSigned || (ignoreSoftwareVersionConstraint && libraryDataWithSig.GenericLibraryEntrySource?.IsSignedConfigWhenIgnoringSoftwareVersionConstraint == true))
                {
                    if (checkPartInfos)
                    {
                        // The query is lazy: each existing part-info file is loaded with the
                        // thread-safe loader during the foreach. Only those whose signature failed
                        // on load are kept. Example: for viewer object "m", the file "m" plus the
                        // part-info extension is loaded if present.
                        var partInfosWithIssues = libraryDataWithSig.FilenamesForViewerObjects.Select(fn => fn + LibraryPartInfo.FileExtension).Where(fn => FileExistCached(Path.Combine(directory, fn))).Select(fn => new Tuple<string, LibraryPartInfo>(Path.Combine(directory, fn), LibraryPartInfo.LoadFromFileThreadSafe(Path.Combine(directory, fn)))).Where(fn => fn.Item2.HadValidSignatureOnLoad == false);
                        foreach (var partInfo in partInfosWithIssues)
                        {
                            result.Issues.Add(new Issue(libraryDataWithSig, partInfo.Item1, ConfigBase.Translation["ValidateResult.PartInfoHasInvalidSignature"], Severity.Info, VerbosityLevel.Level2, true));
                        }

                    }
                    if (checkFileSignatures)
                    {
                        if (libraryDataWithSig.FileSignatures != null)
                        {
                            // When FileSignatures is null, only the presence of the files to
                            // include is checked.
                            var fileSignaturesWithIssues = libraryDataWithSig.FileSignatures.Where(fs => !fs.InfoIsValid);
                            foreach (var fileSignature in fileSignaturesWithIssues)
                            {
                                result.Issues.Add(new Issue(libraryDataWithSig, Path.Combine(directory, fileSignature.Filename), ConfigBase.Translation["ValidateResult.FileSignatureInvalid"], Severity.Info, VerbosityLevel.Level2, true));
                            }
                        }
                        // Here a missing file to include is reported as a missing signature rather
                        // than as a missing file.
                        var filesToIncludeInFileSignaturesWithIssues = libraryDataWithSig.FilenamesToIncludeInFileSignatures.Where(fn => !FileExistCached(Path.Combine(directory, fn)));
                        foreach (var fileToInclude in filesToIncludeInFileSignaturesWithIssues)
                        {
                            result.Issues.Add(new Issue(libraryDataWithSig, Path.Combine(directory, fileToInclude), ConfigBase.Translation["ValidateResult.FileSignatureMissing"], Severity.Info, VerbosityLevel.Level2, true));
                        }
                    }
                }

                // No other finding explained the false integrity flag, so a generic issue is
                // added. This way a result from this block is never empty.
                if (!result.Issues.Any())
                {
                    result.Issues.Add(new Issue(libraryDataWithSig, ConfigBase.Translation["ValidateResult.IsSignedAndOfIntegrityReturnsFalse"], Severity.Info, VerbosityLevel.Level2, true));
                }
            }

            if (checkAllSpecifiedInfoSignatureVersions)
            {
                // The reflection cache supplies the generic info signature version types for the
                // runtime type, and a delegate that takes a version type and the data and returns
                // the signature to verify.
                var type = libraryDataWithSig.GetType();
                var minSignatureVersion = _libraryReflectionCache.GetMinGenericInfoSignature(type);
                var allSigVersions = _libraryReflectionCache.GetAllGenericInfoSignatureVersions(type)
                                         .Select(sigType => minSignatureVersion(sigType, libraryDataWithSig))
                                         .Where(s => !s.VerifySignature()).ToList();
                foreach (var sig in allSigVersions)
                {
                    result.Issues.Add(new Issue(libraryDataWithSig, ConfigBase.Translation.StringFormat("ValidateResult.InvalidInfoSignatureV", sig.Version), Severity.Info, VerbosityLevel.Level2, true));
                }
            }

            if (checkForMissingFiles)
            {
                // Checks the viewer object filenames, not the signed-file list used above. Each
                // absent file is a Level0 issue.
                var filesNotExisting = libraryDataWithSig.FilenamesForViewerObjects.Select(fn => Path.Combine(directory, fn)).Where(fn => !FileExistCached(fn));

                foreach (var fileNotFound in filesNotExisting)
                {
                    result.Issues.Add(new Issue(libraryDataWithSig, fileNotFound, ConfigBase.Translation["ValidateResult.FileDoesNotExist"], Severity.Info, VerbosityLevel.Level0, true));
                }

            }

            return result;
        }

        /// <summary>
        /// Collects the top-level files of the folder, removes the part-info key file and every
        /// file a loaded part-info uses as a mesh, then reports the rest. ignoreIfTrue, when given,
        /// suppresses a report for any file it returns true for.
        /// </summary>
        public static ValidateResult CheckForUnusedFiles(ImplantConfig config, string directory, Func<FileInfo, bool> ignoreIfTrue = null)
        {
            var result = new ValidateResult();

            // Only the top folder is enumerated; files in subfolders are never considered.
            var availableFiles = new DirectoryInfo(directory).EnumerateFiles("*", SearchOption.TopDirectoryOnly);

            // Lowercased names of files referenced by any selection, seeded with config.xml. The
            // reporting loop below looks up part-info base names in this set.
            var allUsedFiles = new HashSet<string>
        {
            "config.xml",
        };

            foreach (var imp in config.SelectedLibraryEntry.PossibleSelections)
            {
                var tmpCfg = new ImplantConfig();
                // A scratch config takes each selection in turn so that its public settable string
                // properties hold that selection's filenames; empty ones are dropped and the rest
                // lowercased.
                tmpCfg.SetSelectedRecursive(imp);
                // auf alle ImplantConfig.Property die string sind zugreifen.
                foreach (var prop in _reflectionCache.GetProperties(typeof(ImplantConfig), BindingFlags.Public | BindingFlags.Instance)
                    .Where(prop => prop.SetMethod != null && prop.PropertyType == typeof(string)).Select(prop => (string)prop.GetValue(tmpCfg)).Where(file => !string.IsNullOrEmpty(file))
                    .Select(file => file.ToLowerInvariant())
                    )
                {
                    if (!allUsedFiles.Contains(prop))
                    {
                        allUsedFiles.Add(prop);
                    }
                }
            }

            // caching:
            var fileExistsCache = new Dictionary<string, bool>();
            Func<string, bool> FileExistCached = (fullFilename) =>
            {
                var key = fullFilename.ToLowerInvariant();
                if (!fileExistsCache.ContainsKey(key))
                    fileExistsCache[key] = File.Exists(fullFilename);

                return fileExistsCache[key];
            };

            // availableFiles2 drops the part-info key file derived from the entry's source
            // filename, compared case-insensitively. availableFiles3 further drops part-info
            // files, leaving only the candidates that a mesh reference can clear.
            var availableFiles2 = availableFiles.Where(file => !file.Name.Equals(Path.GetFileName(LibraryPartInfo.DetermineLibraryPartInfoKeyPath(config.SelectedLibraryEntry.SourceFilename)), StringComparison.InvariantCultureIgnoreCase)).ToList();
            var availableFiles3 = availableFiles2.Where(file => !file.Extension.Equals(LibraryPartInfo.FileExtension, StringComparison.InvariantCultureIgnoreCase)).ToList();
            // With no non-part-info candidates left there is nothing a mesh reference could clear,
            // so no part-info is loaded.
            if (availableFiles3.Count > 0)
            {
                foreach (var signedFilename in config.SelectedLibraryEntry.FilenamesToIncludeInFileSignatures)
                {
                    var partInfoFile = Path.Combine(directory, signedFilename) + LibraryPartInfo.FileExtension;
                    if (FileExistCached(partInfoFile))
                    {
                        LibraryPartInfo partInfo = null;
                        try
                        {
                            // Loaded without a config. Any exception is swallowed, so an
                            // unreadable part-info simply clears no files.
                            partInfo = LibraryPartInfo.LoadFromFile(partInfoFile, null);
                            if (partInfo != null)
                            {
                                // Iterating a copy lets matching files be removed from both lists
                                // without invalidating the enumeration.
                                foreach (var unusedFile in availableFiles3.ToList())
                                {
                                    if (partInfo.Parts.Any(p => p.UsesMesh(unusedFile.Name)))
                                    {
                                        // A mesh file is removed from both lists, so it is neither
                                        // reported nor checked against later part-infos.
                                        availableFiles2.Remove(unusedFile);
                                        availableFiles3.Remove(unusedFile);
                                    }
                                }
                                // Once every candidate is claimed, the remaining part-info files
                                // are not loaded.
                                if (availableFiles3.Count == 0)
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                            // ignore
                        }
                    }
                }
            }
            foreach (var unusedPartinfoFile in availableFiles2)
            {
                bool hasModelMatch = false;

                if (unusedPartinfoFile.Extension.Equals(LibraryPartInfo.FileExtension, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Strips the part-info extension to get the model filename; the part-info for
                    // "x.stl" yields "x.stl".
                    var meshName = unusedPartinfoFile.Name.Substring(0, unusedPartinfoFile.Name.Length - LibraryPartInfo.FileExtension.Length);
                    // A part-info whose model filename is referenced by a selection is not
                    // reported, whatever its case on disk.
                    if (allUsedFiles.Contains(meshName.ToLowerInvariant()))
                        continue; // config contains a modelfile with this name, so it is not an unused file
                    if (allUsedFiles.Any(f => f == meshName))
                    {
                        hasModelMatch = true;
                    }
                }
                // Every file still in availableFiles2 is reported unless the caller's filter
                // returns true for it.
                if (ignoreIfTrue == null || !ignoreIfTrue(unusedPartinfoFile))
                {
                    result.Issues.Add(new Issue(config, unusedPartinfoFile.FullName, ConfigBase.Translation["ValidateResult.UnusedFileFound"], hasModelMatch ? Severity.Info : Severity.Warning, hasModelMatch ? VerbosityLevel.Level1 : VerbosityLevel.Level2));
                }
            }

            return result;
        }
    }
}
