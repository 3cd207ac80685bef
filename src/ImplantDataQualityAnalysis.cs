/*
 * Walks the public properties of a library object by reflection and gathers every problem it finds
 * into one ValidateResult. For each property it runs the generic vector, collection-count and
 * point-collection checks, then checks mandatory or dependent "…Specified" flags. For file
 * properties it checks the referenced file, through FileValidationCache when that is set: by
 * loading it into the viewer, through a named check method, or just for existence. It also checks
 * tooth-part info files, forbidden name characters and encryption. List-valued properties are
 * walked recursively with the same two ref sets, so each file path, the files folder and each
 * keyword prefix are checked only once per traversal. Issue texts come from ConfigBase.Translation
 * keys, and per-file check methods are found by name on this class and invoked by reflection.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;
using EvreNor.ImplantProperties;
using NotEncryptedIfDummy = DentalConfig.TypeExtensions.NotEncryptedIfDummyAttribute;
using EvreNor.LibraryPartInfoNS;
using EvreNor.NerveTubeLibrary;
using EvreNor.SurgicalGuide;
using EvreNor.TemplateLibrary;
using EvreNor.ToothPartNS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace EvreNor
{
    public static partial class ImplantDataQualityAnalysis
    {
        /// <summary>
        /// Validates the given properties of source and returns the merged issues; traceInfo is the
        /// dotted path to source used in messages, and the two ref sets are shared by the whole
        /// recursive walk so repeated files and keywords are skipped.
        /// </summary>
        static ValidateResult ValidateByReflectionIterateProperties(
            IEnumerable<PropertyInfo> properties,
            object source,
            IValidatable validatable,
            Viewer scene,
            string filesFolder,
            ref HashSet<string> alreadyValidatedFiles,
            ref HashSet<string> alreadyValidatedKeywords,
            bool showOnlyRootEntry,
            string traceInfo = null)
        {
            ValidateResult result = new ValidateResult();
            Type sourceType = source.GetType();
            // The set lives for one call only, so duplicate tooth-part files are detected among
            // the properties of the same source object; recursive calls for list items each start
            // with an empty set.
            var set_toothPartNames = new HashSet<string>(10);//do not create this once too often, but once at start of the method
            foreach (PropertyInfo prop in properties)
            {
                // Skipping these also keeps indexers out, whose GetValue would need an index
                // argument.
                if (prop.IsNotSettable())
                {
                    //do not validate non settable properties. This includes e.g. IEnumerable.Item[int index]
                    continue;
                }
                // Properties excluded from XML serialization are not part of the stored data, so
                // none of the checks below apply to them.
                if (prop.GetCustomAttribute(typeof(XmlIgnoreAttribute), false) != null)
                {
                    continue;
                }

                // These three generic checks run for every property that passed the two filters,
                // before any attribute-specific check.
                var validateResultForVec3 = Vec3ValidationService.ValidateVec3(source, prop.Name);
                AddVec3ValidationIssueIfNecessary(validatable, validateResultForVec3, TranslationService[prop.Name], result);

                result += CollectionMinCountValidationService.Validate(prop, source);
                result += PointCollectionValidationService.Validate(prop, source);
                


                // Runs after the generic checks have been merged and before the attribute-driven
                // checks, whose issues are created with validatable directly.
                ReassignIssuesTo(result, validatable);

                // The trace path grows by one segment per level, e.g. traceInfo "Parts[0]" and
                // property "Filename" give "Parts[0].Filename"; with no traceInfo it is just the
                // property name.
                var newTraceInfo = (traceInfo == null ? "" : traceInfo + ".") + prop.Name;
                string filename = null;
                string realFilename = string.Empty;
                // The encryption and signature attributes are read with inherit true, while the
                // requirements, tooth-part and keyword attributes are read without inheritance.
                NotEncryptedByDefaultAttribute notEncryptedByDefaultAttribute = (NotEncryptedByDefaultAttribute)prop.GetCustomAttribute(typeof(NotEncryptedByDefaultAttribute), true);
                NotEncryptedIfDummy notEncryptedIfDummy = (NotEncryptedIfDummy)prop.GetCustomAttribute(typeof(NotEncryptedIfDummy), true);

                //if mandatory is true and there is a xx_Specified field for the current property "xx", then this specified field has to be true
                RequirementsAttribute requirementsAttribute = (RequirementsAttribute)prop.GetCustomAttribute(typeof(RequirementsAttribute), false);
                // Both casts come from the same attribute instance; the viewer-load branch further
                // down is entered only when the attribute also casts to FileRequirementsAttribute.
                FileRequirementsAttribute fileRequirementsAttribute = requirementsAttribute as FileRequirementsAttribute;
                ViewerObjectRequirementsAttribute scenLibRequirementsAttribute = requirementsAttribute as ViewerObjectRequirementsAttribute;
                ToothPartTypeAttribute toothPartTypeAttribute = (ToothPartTypeAttribute)prop.GetCustomAttribute(typeof(ToothPartTypeAttribute), false);
                IncludeInGenericFileSignaturesAttribute includeInGenericSignaturesAttribute = (IncludeInGenericFileSignaturesAttribute)prop.GetCustomAttribute(typeof(IncludeInGenericFileSignaturesAttribute), true);
                IncludeInFileSignaturesAttribute includeInFileSignaturesAttribute = (IncludeInFileSignaturesAttribute)prop.GetCustomAttribute(typeof(IncludeInFileSignaturesAttribute), true);
                IEnumerable<MandatoryPartInfoPropertyAttribute> mandatoryPartInfoProps = prop.GetCustomAttributes(typeof(MandatoryPartInfoPropertyAttribute), true).Cast<MandatoryPartInfoPropertyAttribute>();
                KeywordAttribute keywordAttribute = (KeywordAttribute)prop.GetCustomAttribute(typeof(KeywordAttribute), false);

                // Set once the file branch has already checked this file, so the generic existence
                // check further down does not report a missing file twice.
                bool alreadyValidatedThisFilename = false;


                // A mandatory property is checked through a companion bool property named after
                // it, e.g. "Length" needs "LengthSpecified"; when there is no such companion
                // property no issue can be raised.
                if (requirementsAttribute != null && requirementsAttribute.Mandatory == true)
                {
                    //validate simple fields
                    PropertyInfo specifiedField = _reflectionCache.GetProperty(sourceType, prop.Name + "Specified", BindingFlags.Public | BindingFlags.Instance);
                    if (specifiedField != null)
                    {
                        //the object current object (the current field) has the necessary xx_specified field
                        //check if it has the xx_Specified indicator
                        bool specified = (bool)(specifiedField.GetValue(source));
                        if (specified == false)
                        {
                            //Add an issue: the mandatory field is not valid
                            string translation = "";
                            // A type-specific text is preferred, e.g. key
                            // "ValidateResult.TypeA.Length.NotSpecified" for property Length on
                            // TypeA; without it the generic "ValidateResult.NotSpecified" text is
                            // used.
                            if (ConfigBase.Translation.TryTranslate("ValidateResult." + sourceType.Name + "." + prop.Name + ".NotSpecified", ref translation))
                            {
                                result.Issues.Add(new ValidateResult.Issue(validatable, string.Format(translation, ConfigBase.Translation[prop.Name], newTraceInfo), requirementsAttribute.GetIssueSeverityIfMandatoryUnspecified(), ValidateResult.VerbosityLevel.Mandatory, showOnlyRootEntry));
                            }
                            else
                            {
                                result.Issues.Add(new ValidateResult.Issue(validatable, ConfigBase.Translation.StringFormat("ValidateResult.NotSpecified",
                                    ConfigBase.Translation[prop.Name], newTraceInfo
                                    ), requirementsAttribute.GetIssueSeverityIfMandatoryUnspecified(), ValidateResult.VerbosityLevel.Mandatory, showOnlyRootEntry));
                            }
                        }
                    }
                }
                else if (requirementsAttribute != null && (!string.IsNullOrWhiteSpace(requirementsAttribute.MandatoryIfPropertyNameIsSpecified)))
                {
                    // Dependent requirement: the property is only required when the named other
                    // property's "…Specified" flag is true, and both companion flags must exist
                    // for an issue to be raised.
                    PropertyInfo otherSpecifiedField = _reflectionCache.GetProperty(sourceType, requirementsAttribute.MandatoryIfPropertyNameIsSpecified + "Specified", BindingFlags.Public | BindingFlags.Instance);
                    if (otherSpecifiedField != null)
                    {
                        bool otherSpecified = (bool)(otherSpecifiedField.GetValue(source));
                        if (otherSpecified)
                        {
                            PropertyInfo specifiedField = _reflectionCache.GetProperty(sourceType, prop.Name + "Specified", BindingFlags.Public | BindingFlags.Instance);
                            if (specifiedField != null)
                            {
                                bool specified = (bool)(specifiedField.GetValue(source));
                                if (!specified)
                                {
                                    string translation = "";
                                    // The dependent key appends the other property's name, e.g.
                                    // "ValidateResult.TypeA.Length.NotSpecified.Dependent.Width".
                                    if (ConfigBase.Translation.TryTranslate("ValidateResult." + sourceType.Name + "." + prop.Name + ".NotSpecified.Dependent." + requirementsAttribute.MandatoryIfPropertyNameIsSpecified, ref translation))
                                    {
                                        result.Issues.Add(new ValidateResult.Issue(validatable, string.Format(
                                            translation,
                                            ConfigBase.Translation[prop.Name], newTraceInfo
                                            ), requirementsAttribute.GetIssueSeverityIfMandatoryUnspecified(), ValidateResult.VerbosityLevel.Mandatory, showOnlyRootEntry));
                                    }
                                    else
                                    {
                                        result.Issues.Add(new ValidateResult.Issue(validatable, ConfigBase.Translation.StringFormat("ValidateResult.NotSpecified",
                                            ConfigBase.Translation[requirementsAttribute.MandatoryIfPropertyNameIsSpecified],
                                            ConfigBase.Translation[prop.Name],
                                            newTraceInfo
                                            ), requirementsAttribute.GetIssueSeverityIfMandatoryUnspecified(), ValidateResult.VerbosityLevel.Mandatory, showOnlyRootEntry));
                                    }
                                }
                            }
                        }
                    }
                }
                // The property value is taken as a file name relative to filesFolder.
                if (fileRequirementsAttribute != null)
                {
                    //validate file fields
                    filename = prop.GetValue(source) as string;
                    // The continue skips every remaining step for this property, including the
                    // collection walk and keyword check, and the empty name is never added to
                    // alreadyValidatedFiles.
                    if (string.IsNullOrEmpty(filename))
                    {
                        //skip non specified files
                        continue;
                    }
                    // realFilename is the key used for the shared set and the cache, so the same
                    // relative name under a different folder is treated as a different file.
                    realFilename = Path.Combine(filesFolder, filename);


                    // Names are compared lower-cased, so "Crown.stl" and "crown.STL" on two
                    // tooth-part properties of one object count as the same file; this runs before
                    // the already-validated skip, so duplicates are reported even for files seen
                    // earlier.
                    if (toothPartTypeAttribute != null)
                    {
                        //for tooth part implants: check if there are multiple parts with the same filename
                        if (!set_toothPartNames.Add(realFilename.ToLowerInvariant()))
                        {
                            result.Issues.Add(new ValidateResult.Issue(validatable, ConfigBase.Translation.StringFormat("ValidateResult.SameFileForSeveralToothParts", filename), ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory, showOnlyRootEntry));
                        }
                    }


                    // A path already handled elsewhere in the walk skips all remaining checks for
                    // this property, including the tooth-part info, encryption, collection and
                    // keyword steps.
                    if (alreadyValidatedFiles.Contains(realFilename))
                    {
                        continue;
                    }


                    // When scene is null the viewer-load route cannot be used and the else branch
                    // checks the file without loading it.
                    if (scenLibRequirementsAttribute != null && scene != null)
                    {
                        //if the element has the file requirements as a ViewerObjectRequirementsAttribute, then we have to load it into the 3DViewer
                        //load the viewerObject
                        //test against scen requirements
                        //remove the viewerObject


                        FileValidationCache.FileValidationCacheEntry cache;
                        // With no FileValidationCache set, every call takes the miss path and
                        // re-checks the file.
                        if (FileValidationCache != null && FileValidationCache.TryGetValidCache(realFilename, filesFolder, out cache))
                        {
                            //there is an up-to-date cache entry. The file content has not changed since our last check
                            //we do not have to recheck the file contents when saving the same file again!
                            result += cache.ValidateResult;
                            //redirect the Entry property of all issues from this cache entry to the current entry instance!!!
                            //otherwise we get a deeper XmlParent hierarchy for every successive validation of this same file.
                            //this is memory leaking in itself, as we would never free the older bigger hierarchies...
                            //if there are enough attachments, we would get a StackOverFlowException
                            foreach (ValidateResult.Issue item in result.Issues)
                            {
                                item.Entry = validatable;
                            }
                        }
                        else
                        {
                            // The new entry collects exactly the issues added to result for this
                            // file, so a later cache hit can replay them.
                            cache = new FileValidationCache.FileValidationCacheEntry(realFilename, filesFolder);

                            ViewerObject viewerObject = null;

                            // Without a loader function only existence is checked, and the check
                            // method below receives a null viewer object.
                            if (LoadViewerObjectFunc != null)
                            {
                                try
                                {
                                    viewerObject = LoadViewerObjectFunc(scene, realFilename, validatable.DRMName);
                                }
                                catch (LibraryLockedException)
                                {
                                    //has to be the very first issue that reports about a file -- we do not want to process the file in subsequent issues if the library has been locked>!
                                    var issue = new ValidateResult.Issue(validatable, realFilename, ConfigBase.Translation["ValidateResult.ViewerObject.LibraryLocked"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory, showOnlyRootEntry);
                                    // Each issue is added to both the cache entry and result;
                                    // after any caught exception viewerObject stays null but the
                                    // check method below still runs.
                                    cache.ValidateResult.Issues.Add(issue);
                                    result.Issues.Add(issue);
                                }
                                catch (System.IO.FileNotFoundException)
                                {
                                    // A missing file is reported at Critical verbosity, while lock
                                    // and load failures use Mandatory.
                                    var issue = new ValidateResult.Issue(validatable, realFilename, ConfigBase.Translation["ValidateResult.FileDoesNotExist"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Critical, showOnlyRootEntry);
                                    cache.ValidateResult.Issues.Add(issue);
                                    result.Issues.Add(issue);
                                }
                                catch (Exception)
                                {

                                    var issue = new ValidateResult.Issue(validatable, realFilename, ConfigBase.Translation["ValidateResult.ViewerObject.ExceptionOnLoad"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory, showOnlyRootEntry);
                                    cache.ValidateResult.Issues.Add(issue);
                                    result.Issues.Add(issue);

                                }
                            }
                            else if (!File.Exists(realFilename))
                            {
                                var issue = new ValidateResult.Issue(validatable, realFilename, ConfigBase.Translation["ValidateResult.FileDoesNotExist"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Critical, showOnlyRootEntry);
                                cache.ValidateResult.Issues.Add(issue);
                                result.Issues.Add(issue);
                            }



                            // The check method is named on the attribute and found as a public
                            // static method of this class; a name that matches nothing is skipped
                            // without an issue.
                            if (!string.IsNullOrWhiteSpace(scenLibRequirementsAttribute.ImplantDataAnalysisCheckMethod))
                            {
                                var checkMethod = _reflectionCache.GetMethod(typeof(ImplantDataQualityAnalysis), scenLibRequirementsAttribute.ImplantDataAnalysisCheckMethod, BindingFlags.Public | BindingFlags.Static);
                                if (checkMethod != null)
                                {
                                    // The call layout is viewer object, full path, validatable,
                                    // then the attribute's extra parameters, e.g. two extras give
                                    // an array of length 5.
                                    object[] methodParams = new object[3 + scenLibRequirementsAttribute.ImplantDataAnalysisCheckMethodParams.Count()];
                                    methodParams[0] = viewerObject;
                                    methodParams[1] = realFilename;
                                    methodParams[2] = validatable;
                                    for (int i = 0; i < scenLibRequirementsAttribute.ImplantDataAnalysisCheckMethodParams.Count(); i++)
                                    {
                                        methodParams[3 + i] = scenLibRequirementsAttribute.ImplantDataAnalysisCheckMethodParams[i];
                                    }
                                    // A method that does not return a ValidateResult yields null
                                    // here, which is then merged into both the cache entry and
                                    // result.
                                    var methodResult = checkMethod.Invoke(null, methodParams) as ValidateResult;
                                    cache.ValidateResult += methodResult;
                                    result += methodResult;
                                }
                            }

                            if (viewerObject != null)
                            {
                                // The viewer object is disposed only after the check method has
                                // used it.
                                viewerObject.Dispose();
                            }
                            // The entry is stored only on a cache miss, so a hit never rewrites
                            // it.
                            FileValidationCache?.SetEntry(cache);
                        }
                        // Set for both cache hits and misses on this route, so the generic
                        // existence check later is skipped either way.
                        alreadyValidatedThisFilename = true;
                    }
                    else
                    {
                        if (fileRequirementsAttribute != null)
                        {

                            FileValidationCache.FileValidationCacheEntry cache;
                            if (FileValidationCache != null && FileValidationCache.TryGetValidCache(realFilename, filesFolder, out cache))
                            {
                                //there is an up-to-date cache entry. The file content has not changed since our last check
                                //we do not have to recheck the file contents when saving the same file again!
                                result += cache.ValidateResult;
                                //redirect the Entry property of all issues from this cache entry to the current entry instance!!!
                                //otherwise we get a deeper XmlParent hierarchy for every successive validation of this same file.
                                //this is memory leaking in itself, as we would never free the older bigger hierarchies...
                                //if there are enough attachments, we would get a StackOverFlowException
                                foreach (ValidateResult.Issue item in result.Issues)
                                {
                                    item.Entry = validatable;
                                }
                            }
                            else
                            {
                                cache = new FileValidationCache.FileValidationCacheEntry(realFilename, filesFolder);


                                //do not load the viewerObject, but check if the file has at least been filled
                                //for files that are supposed to be .stl files check if the file is really an .stl file
                                if (!string.IsNullOrWhiteSpace(fileRequirementsAttribute.ImplantDataAnalysisCheckMethod))
                                {
                                    var checkMethod = _reflectionCache.GetMethod(typeof(ImplantDataQualityAnalysis), fileRequirementsAttribute.ImplantDataAnalysisCheckMethod, BindingFlags.Public | BindingFlags.Static);
                                    if (checkMethod != null)
                                    {
                                        // File check methods take full path, validatable, then the
                                        // attribute's extra parameters, with no viewer object,
                                        // e.g. one extra gives an array of length 3.
                                        object[] methodParams = new object[2 + fileRequirementsAttribute.ImplantDataAnalysisCheckMethodParams.Count()];
                                        methodParams[0] = realFilename;
                                        methodParams[1] = validatable;
                                        for (int i = 0; i < fileRequirementsAttribute.ImplantDataAnalysisCheckMethodParams.Count(); i++)
                                        {
                                            methodParams[2 + i] = fileRequirementsAttribute.ImplantDataAnalysisCheckMethodParams[i];
                                        }
                                        var methodResult = checkMethod.Invoke(null, methodParams) as ValidateResult;
                                        cache.ValidateResult += methodResult;
                                        result += methodResult;
                                    }
                                }

                                if (!File.Exists(realFilename))
                                {
                                    var issue = new ValidateResult.Issue(validatable, realFilename, ConfigBase.Translation["ValidateResult.FileDoesNotExist"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Critical, showOnlyRootEntry);
                                    cache.ValidateResult.Issues.Add(issue);
                                    result.Issues.Add(issue);
                                }
                                // On this route the flag is set only on a cache miss; after a
                                // cache hit the generic existence check below can still run.
                                alreadyValidatedThisFilename = true;
                                FileValidationCache?.SetEntry(cache);
                            }
                        }
                    }
                    // Runs after both routes, on cache hits as well, because the part-info file is
                    // not covered by the cache.
                    if (toothPartTypeAttribute != null)
                    {
                        //check if the part info exists, if it contains the correct ToothPartType and all touch technique connector sets are specified


                        //skip validation of this property, if it explicitly inherits from NonPhysicalPartAttribute
                        bool validateAsPhysicalPart = !IsNonPhysicalPartAttribute.IsDefined(sourceType, prop.Name);

                        // When no part-info properties are declared, physical parts default to
                        // requiring ManipulationAid and TouchTechnique; non-physical parts then
                        // have an empty list and skip the part-info check.
                        if (mandatoryPartInfoProps.Any() == false & validateAsPhysicalPart)
                        {
                            //require TouchTechniqueConnectors and Manipulation as default
                            mandatoryPartInfoProps = new List<MandatoryPartInfoPropertyAttribute>()
                            {
                                new MandatoryPartInfoPropertyAttribute(MandatoryPartInfoPropertyAttribute.PartInfoProperty.ManipulationAid, true, true),
                                new MandatoryPartInfoPropertyAttribute(MandatoryPartInfoPropertyAttribute.PartInfoProperty.TouchTechnique, true, true)
                            };
                        }

                        if (mandatoryPartInfoProps.Any())
                        {
                            // The part-info name appends LibraryPartInfo.FileExtension to the
                            // whole file name, keeping its own extension.
                            var partInfoFilename = filename + LibraryPartInfo.FileExtension;//filename of part info - not combined with filesFolder yet
                            if (!File.Exists($@"{filesFolder}{Path.DirectorySeparatorChar}{partInfoFilename}"))
                            {
                                result.Issues.Add(new ValidateResult.Issue(validatable, filename, ConfigBase.Translation["ValidateResult.PartInfoNotSpecified"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory, showOnlyRootEntry));
                            }
                            else
                            {
                                // Only sources that can load their part info get the content
                                // check; for other types an existing part-info file raises no
                                // issue.
                                if (source is ILibraryEntryWithPartInfo entryWithPartInfo)
                                {
                                    List<MandatoryPartInfoPropertyAttribute> foundProps = new List<MandatoryPartInfoPropertyAttribute>();
                                    LibraryPartInfo partInfo = null;
                                    try
                                    {
                                        // After a failed load partInfo stays null, so foundProps
                                        // stays empty and every mandatory property is also
                                        // reported missing below.
                                        partInfo = entryWithPartInfo.LoadPartInfo(toothPartTypeAttribute.ToothPartType, true) as LibraryPartInfo;
                                    }
                                    catch (Exception ex)
                                    {
                                        // CR-LF pairs in the exception text become a literal \n so
                                        // the message stays on one line.
                                        result.Issues.Add(new ValidateResult.Issue(validatable, filename, ConfigBase.Translation.StringFormat("ValidateResult.PartInfoFailedToLoad.WithException", ex.ToString().Replace("\r\n", "\\n")), ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory, showOnlyRootEntry));
                                    }

                                    if (partInfo != null && partInfo.Parts != null)
                                    {
                                        //take the first (should be only one part!)
                                        var part = partInfo.Parts.FirstOrDefault();
                                        if (part != null && part.PartInfos != null)
                                        {
                                            //take the first partinfo without languageString (this is the default, no language)
                                            var defaultInfo = part.PartInfos.FirstOrDefault(info => info.LanguageStringSpecified == false);
                                            if (defaultInfo != null)
                                            {
                                                // Only the language-neutral info is checked;
                                                // translated infos do not count towards the
                                                // mandatory properties.
                                                foundProps.AddRange(mandatoryPartInfoProps.Where(p => defaultInfo.HasMandatoryProperty(p)));
                                            }
                                        }
                                    }

                                    //all props in mandatoryParInfoProps, that are not part of foundProps, have to be added as issues!...
                                    foreach (var item in mandatoryPartInfoProps.Where(p => !foundProps.Contains(p)))
                                    {
                                        // foundProps holds the same attribute instances, so each
                                        // unfound one gives one issue, an error or a warning as
                                        // its ViolationIsError says.
                                        result.Issues.Add(new ValidateResult.Issue(validatable, filename, ConfigBase.Translation.StringFormat("ValidateResult.PartInfoPropertyNotSpecified", ConfigBase.Translation[prop.Name], ConfigBase.Translation[item.MandatoryProperty.ToString()]), item.ViolationIsError == true ? ValidateResult.Severity.Error : ValidateResult.Severity.Warning, ValidateResult.VerbosityLevel.Mandatory, showOnlyRootEntry));
                                    }
                                }
                            }

                        }
                    }
                }

                // The Filename property of FileSignature itself is excluded from the generic file
                // checks and from the already-validated set.
                bool isFileSignature = prop.Name == nameof(DentalConfig.GenericLibrary.FileSignature.Filename) && (prop.DeclaringType == typeof(FileSignature) || prop.DeclaringType == typeof(DentalConfig.GenericLibrary.FileSignature));
                // A property triggers the generic checks by any file-related attribute or by a
                // name ending in "filename" in any case, e.g. "MeshFileName".
                bool isInclusionInGenericSignaturesTriggeringProperty = (fileRequirementsAttribute != null || includeInGenericSignaturesAttribute != null || includeInFileSignaturesAttribute != null || prop.Name.ToLowerInvariant().EndsWith("filename"));
                if (isInclusionInGenericSignaturesTriggeringProperty && !isFileSignature)
                {
                    //validate if file is there
                    filename = prop.GetValue(source) as string;
                    // As in the file branch, an empty name ends the work for this property,
                    // skipping the collection and keyword steps.
                    if (string.IsNullOrEmpty(filename))
                    {
                        //skip none-specified files
                        continue;

                    }
                    realFilename = Path.Combine(filesFolder, filename);
                    // Existence is checked here only if neither an earlier property nor the file
                    // branch of this one has already handled the path.
                    if (!alreadyValidatedFiles.Contains(realFilename) && !alreadyValidatedThisFilename && !File.Exists(realFilename))
                    {
                        result.Issues.Add(new ValidateResult.Issue(validatable, realFilename, ConfigBase.Translation["ValidateResult.FileDoesNotExist"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Critical, showOnlyRootEntry));
                    }
                    //check Filename and Foldername: Forbidden path chars: <>:"/\|?*
                    //folder name of implant
                    if (!alreadyValidatedFiles.Contains(filesFolder))
                    {
                        alreadyValidatedFiles.Add(filesFolder);
                        string folderName = Path.GetFileName(filesFolder);
                        if (FileOrFolderNameContainsInvalidCharactersForUseInLibrary(folderName, out IEnumerable<char> invalidFilneameChars))
                        {
                            result.Issues.Add(new ValidateResult.Issue(validatable, ConfigBase.Translation.StringFormat("ValidateResult.ForbiddenCharactersInFoldername", folderName, string.Join(", ", invalidFilneameChars)), ValidateResult.Severity.Warning, ValidateResult.VerbosityLevel.Mandatory, showOnlyRootEntry));
                        }
                    }
                    if (!alreadyValidatedFiles.Contains(realFilename))
                    {

                        // Only the relative file name is checked for forbidden characters; the
                        // folder was checked separately above.
                        if (FileOrFolderNameContainsInvalidCharactersForUseInLibrary(filename, out IEnumerable<char> invalidFilneameChars))
                        {
                            result.Issues.Add(new ValidateResult.Issue(validatable, realFilename, ConfigBase.Translation.StringFormat("ValidateResult.ForbiddenCharactersInFilename", string.Join(", ", invalidFilneameChars)), ValidateResult.Severity.Warning, ValidateResult.VerbosityLevel.Mandatory, showOnlyRootEntry));
                        }
                    }
                    if (!alreadyValidatedFiles.Contains(realFilename))
                    {
                        //check for file encryption
                        bool notConsiderEncryptedByDefaultAttribute = notEncryptedByDefaultAttribute == null;
                        bool notEncIfDummy = notEncryptedIfDummy != null && notEncryptedIfDummy.IsFilenameConsideredDummy(realFilename);
                        bool fileIsRequiredToBeEncrypted = notConsiderEncryptedByDefaultAttribute && !notEncIfDummy;
                        // The actual state is judged from the relative file name, not the full
                        // path.
                        bool actualEncryptionState = NotEncryptedByDefaultAttribute.IsConsideredEncrypted(filename);
                        if (fileIsRequiredToBeEncrypted && !actualEncryptionState)
                        {
                            //file is not encrypted, but should be!
                            result.Issues.Add(new ValidateResult.Issue(
                                validatable,
                                realFilename,
                                ConfigBase.Translation["ValidateResult.FileNotEncrypted"],
                                ValidateResult.Severity.Error,
                                ValidateResult.VerbosityLevel.Info,
                                showOnlyRootEntry));
                        }
                        // A dummy file is expected unencrypted, so an encrypted one is only a
                        // warning.
                        if (actualEncryptionState && notEncIfDummy)
                        {
                            //we want an unencrypted file, because the file is a dummy file, we just create
                            result.Issues.Add(new ValidateResult.Issue(
                                validatable,
                                realFilename,
                                ConfigBase.Translation["ValidateResult.FileIsEncrypted"],
                                ValidateResult.Severity.Warning,
                                ValidateResult.VerbosityLevel.Info,
                                showOnlyRootEntry));
                        }

                        // For entries with a non-empty DRMName, a file that must be encrypted also
                        // needs the ".drmsdfa" extension, compared case-insensitively; only the
                        // last extension counts, e.g. "a.stl.drmsdfa" passes.
                        if (fileIsRequiredToBeEncrypted && !string.IsNullOrEmpty(validatable.DRMName) && !Path.GetExtension(filename).Equals(".drmsdfa", StringComparison.InvariantCultureIgnoreCase))
                        {
                            result.Issues.Add(new ValidateResult.Issue(
                                validatable,
                                realFilename,
                                ConfigBase.Translation["ValidateResult.FileNotDRMEncrypted"],
                                ValidateResult.Severity.Error,
                                ValidateResult.VerbosityLevel.Info,
                                showOnlyRootEntry));
                        }
                    }
                }

                // The path is recorded after all its checks, so later properties or list items
                // pointing to the same file skip them; filename is non-null only if one of the
                // file branches read a name.
                if (filename != null && !isFileSignature)
                {
                    alreadyValidatedFiles.Add(realFilename);
                }
                //more validation needed?
                RequirementsWitExtraValidationAttribute requireswithExtraValidation = requirementsAttribute as RequirementsWitExtraValidationAttribute;
                // Extra validation is left to the attribute, which gets this class as the place to
                // find methods and result by ref so it can add issues.
                if (requirementsAttribute is RequirementsWitExtraValidationAttribute)
                {

                    requireswithExtraValidation.ValidateAnnotatedProperty(prop, source, typeof(ImplantDataQualityAnalysis), _reflectionCache, ref result);
                }

                //check collections
                IList sourceList = prop.GetValue(source, null) as IList;
                if (sourceList != null)
                {
                    //validate every item of the collection
                    foreach (var item in sourceList)
                    {
                        // Each element must be non-null, since GetType is called on it.
                        Type itemType = item.GetType();

                        // IndexOf returns the first equal element, so a repeated element shows the
                        // earlier index in its trace.
                        int indexInCollection = sourceList.IndexOf(item);
                        string indexInCollectionStr = indexInCollection.ToString();
                        string itemTraceInfo = newTraceInfo + "[" + indexInCollectionStr + "]";




                        // The recursion keeps the same validatable, folder and shared sets but
                        // passes showOnlyRootEntry as false for all nested issues.
                        result += ValidateByReflectionIterateProperties(_reflectionCache.GetProperties(itemType, BindingFlags.Public | BindingFlags.Instance), item, validatable, scene, filesFolder, ref alreadyValidatedFiles, ref alreadyValidatedKeywords, false,
                            itemTraceInfo);

                    }
                }

                // A keyword property is checked only when its "…Specified" companion exists and is
                // true.
                if (keywordAttribute != null)
                {
                    PropertyInfo specifiedField = _reflectionCache.GetProperty(sourceType, prop.Name + "Specified", BindingFlags.Public | BindingFlags.Instance);
                    if (specifiedField != null)
                    {
                        if ((bool)specifiedField.GetValue(source) == true)
                        {
                            string propValue = (string)prop.GetValue(source);
                            // The dedupe key is the first Level+1 keywords joined by colons, e.g.
                            // keywords A, B, C with Level 1 give "A:B"; Level+1 must not exceed
                            // the number of keywords, or string.Join throws.
                            string sKeyword = string.Join(":", validatable.Keywords, 0, (keywordAttribute.Level + 1));
                            if (!alreadyValidatedKeywords.Contains(sKeyword))
                            {
                                // The descriptor is cut the same way, e.g. "X:Y:Z" with Level 0
                                // becomes "X", and the property value is checked against it.
                                string fullKeyword = validatable.DisplayInformationDescriptorForSelectedWithoutKeywords;
                                fullKeyword = string.Join(":", fullKeyword.Split(':'), 0, (keywordAttribute.Level + 1));
                                var validateResult = ValidateKeyword(propValue, fullKeyword,false, false);
                                if (validateResult == false)
                                {
                                    result += validateResult;
                                }
                                // The key is recorded whether or not the check found a problem, so
                                // each keyword prefix is validated once per walk.
                                alreadyValidatedKeywords.Add(sKeyword);
                            }
                        }
                    }
                }
            }
            // result holds the issues of every property of source and, through recursion, of all
            // list items below it.
            return result;
        }

    }






}
