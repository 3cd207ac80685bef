// The members of ImplantDataQualityAnalysis that src calls and no piece of the class holds: the caches and helpers of the
// reflection checks and their entry point, the axis check of sleeves and the library tester's mesh, encryption and attachment checks.
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using BarProfileFileXML;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.GenericLibrary;
using DentalConfig.TypeExtensions;
using DentalConfig.Utils;
using EvreNor.ImplantProperties;
using EvreNor.LibraryPartInfoNS;
using EvreNor.SurgicalGuide;

namespace EvreNor;

public static partial class ImplantDataQualityAnalysis
{
    private static readonly ReflectionCache _reflectionCache = new ReflectionCache();
    private static readonly LibraryValidationReflectionCache _libraryReflectionCache = new LibraryValidationReflectionCache(_reflectionCache);

    private static ITranslationProvider TranslationService => ConfigBase.Translation;
    private static LibraryServices.IVec3ValidationService Vec3ValidationService => DentalConfig.Ioc.DependencyLocator.GetDependency<LibraryServices.IVec3ValidationService>();
    private static LibraryServices.Validation.IPointCollectionValidationService PointCollectionValidationService => DentalConfig.Ioc.DependencyLocator.GetDependency<LibraryServices.Validation.IPointCollectionValidationService>();

    // Remembers the results of checked files while they are unchanged; null checks every file each time.
    public static FileValidationCache FileValidationCache { get; set; }

    // Loads a library mesh for the scene requirement checks (scene, file, DRM name); null skips loading.
    public static Func<Viewer, string, string, ViewerObject> LoadViewerObjectFunc { get; set; }

    // The library's folder-name rule (IImplantLibraryEntry.FolderNameContainsForbiddenCharacters): letters, digits, '_', '-',
    // whitespace, '*' and '.' only.
    private static bool FileOrFolderNameContainsInvalidCharactersForUseInLibrary(string name, out IEnumerable<char> invalidChars)
    {
        invalidChars = Regex.Replace(name ?? "", @"[A-Za-z0-9_\-\s*\.]", "").Distinct().ToList();
        return invalidChars.Any();
    }

    // The translation key per result ("ValidateResult.Vec3." + result) is a guess; the tree holds no Vec3 key.
    private static void AddVec3ValidationIssueIfNecessary(IValidatable validatable, LibraryServices.Vec3ValidationResult validation, string propertyName, ValidateResult result)
    {
        if (validation == LibraryServices.Vec3ValidationResult.ValidVec3 || validation == LibraryServices.Vec3ValidationResult.NotApplicable)
            return;
        result.Issues.Add(new ValidateResult.Issue(validatable, TranslationService.StringFormat("ValidateResult.Vec3." + validation, propertyName), ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Verbose));
    }

    // Issues found on nested objects are reported for the validated library entry.
    private static void ReassignIssuesTo(ValidateResult result, IValidatable validatable)
    {
        foreach (ValidateResult.Issue issue in result.Issues)
            issue.Entry = validatable;
    }

    private static LibraryServices.ILibraryRegulatoryRequirementService LibraryRegulatoryRequirementService
        => DentalConfig.Ioc.DependencyLocator.GetDependency<LibraryServices.ILibraryRegulatoryRequirementService>();

    // Above this |cos| the two axes are (almost) parallel and span no frame (about 2.6 degrees, as in DetectAxisAsymmetricBasedOnClickPoint).
    private const double AxisParallelLimit = 0.999;

    // Checks every serialized property of the entry (and of the items of its lists) against its attributes.
    public static ValidateResult ValidateByReflection(IValidatable source, Viewer scene, string filesFolder, ref HashSet<string> alreadyValidatedFiles, ref HashSet<string> alreadyValidatedKeywords, bool showOnlyRootEntry = false)
    {
        ArgumentNullException.ThrowIfNull(source);
        alreadyValidatedFiles ??= new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        alreadyValidatedKeywords ??= new HashSet<string>();
        var properties = _reflectionCache.GetProperties(source.GetType(), BindingFlags.Public | BindingFlags.Instance);
        return ValidateByReflectionIterateProperties(properties, source, source, scene, filesFolder ?? string.Empty, ref alreadyValidatedFiles, ref alreadyValidatedKeywords, showOnlyRootEntry);
    }

    // An asymmetric axis (almost) parallel to the occlusal axis spans no frame and is an error; others are orthogonalized on use.
    // Missing or invalid axes are left to the property checks. The translation key is a guess; the tree holds none for this check.
    public static ValidateResult CheckAxisAsymmetricVsAxisOcclusal(IReferenceCoordinateSystem entry)
    {
        var result = new ValidateResult();
        if (entry?.AxisOcclusal is not Vec3 occlusal || entry.AxisAsymmetric is not Vec3 asymmetric)
            return result;
        if (occlusal.isNaN_Or_Infinity || occlusal.isZeroVector || asymmetric.isNaN_Or_Infinity || asymmetric.isZeroVector)
            return result;
        double cos = Math.Abs(occlusal.GetNormalized().Dot(asymmetric.GetNormalized()));
        if (cos > AxisParallelLimit)
            result.Issues.Add(new ValidateResult.Issue(entry, ConfigBase.Translation["ValidateResult.AxisAsymmetricParallelToAxisOcclusal"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory));
        return result;
    }

    // Loads every mesh file the implant library names. With actFullLoad false the files are only checked to exist and not to be
    // empty. Files in the folder with one of extensionsToWarnIfNotInLibraryData that the library does not name give a warning.
    // Encrypted meshes need the certificate findMeshCertificateHandler(file, DRM name) gives.
    public static ValidateResult CheckMeshLoading(ImplantLibraryEntry entry, string directory, Viewer scene, bool actFullLoad = true,
        HashSet<string> extensionsToWarnIfNotInLibraryData = null, Func<string, string, string> findMeshCertificateHandler = null)
    {
        ArgumentNullException.ThrowIfNull(entry);
        var meshFiles = MeshFilenamesOfLibraryData(entry).Select(m => m.Filename).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var result = CheckMeshFilesLoading(entry, meshFiles, directory, scene, actFullLoad, true, entry.DRMName, findMeshCertificateHandler);
        if (extensionsToWarnIfNotInLibraryData != null && Directory.Exists(directory))
        {
            var named = new HashSet<string>(FilenamesOfLibraryData(entry).Select(Path.GetFileName), StringComparer.OrdinalIgnoreCase);
            var extensions = new HashSet<string>(extensionsToWarnIfNotInLibraryData, StringComparer.OrdinalIgnoreCase);
            foreach (var file in new DirectoryInfo(directory).EnumerateFiles("*", SearchOption.TopDirectoryOnly))
            {
                if (extensions.Contains(file.Extension) && !named.Contains(file.Name))
                    result.Issues.Add(new ValidateResult.Issue(entry, file.FullName, ConfigBase.Translation["ValidateResult.UnusedFileFound"], ValidateResult.Severity.Warning, ValidateResult.VerbosityLevel.Details));
            }
        }
        return result;
    }

    // Loads every mesh file the generic library entry names (its viewer object files and mesh file properties). Non-critical
    // findings (a mesh without a part info beside it) are only reported with checkNonCritical.
    public static ValidateResult CheckMeshLoading(ILibraryDataForDentalScene entry, string directory, Viewer scene, bool checkNonCritical = false,
        Func<string, string, string> findMeshCertificateHandler = null)
    {
        ArgumentNullException.ThrowIfNull(entry);
        var meshExtensions = new HashSet<string>(ExtensionManager.GetExtensionsForAllMeshes(), StringComparer.OrdinalIgnoreCase);
        var meshFiles = (entry.FilenamesForViewerObjects ?? Enumerable.Empty<string>())
            .Where(f => !string.IsNullOrWhiteSpace(f) && meshExtensions.Contains(Path.GetExtension(f)))
            .Concat(MeshFilenamesOfLibraryData(entry).Select(m => m.Filename))
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        return CheckMeshFilesLoading(entry, meshFiles, directory, scene, true, checkNonCritical, entry.CAMDescriptorForSelected ?? entry.DRMName, findMeshCertificateHandler);
    }

    // Generic libraries: files in the top folder that nothing of the library names. Used are config.xml, the library file, the
    // files the library data names (its viewer object files and file name members) and the part infos of those files.
    public static ValidateResult CheckForUnusedFiles(ILibraryDataForDentalScene config, string directory, Func<FileInfo, bool> ignoreIfTrue = null)
    {
        var result = new ValidateResult();
        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "config.xml" };
        var libraryFile = ((ILibraryFileLoadedFromDisk)config).LoadedFromFileInfo?.Filename;
        if (!string.IsNullOrEmpty(libraryFile))
            used.Add(Path.GetFileName(libraryFile));
        var named = FilenamesOfLibraryData(config).Concat(config.FilenamesForViewerObjects ?? Enumerable.Empty<string>());
        foreach (var name in named.Where(n => !string.IsNullOrWhiteSpace(n) && n.IndexOfAny(Path.GetInvalidPathChars()) < 0).Select(Path.GetFileName))
        {
            used.Add(name);
            used.Add(name + LibraryPartInfo.FileExtension);
        }
        foreach (var file in new DirectoryInfo(directory).EnumerateFiles("*", SearchOption.TopDirectoryOnly))
            if (!used.Contains(file.Name) && (ignoreIfTrue == null || !ignoreIfTrue(file)))
                result.Issues.Add(new ValidateResult.Issue(config, file.FullName, ConfigBase.Translation["ValidateResult.UnusedFileFound"], ValidateResult.Severity.Warning, ValidateResult.VerbosityLevel.Level2));
        return result;
    }

    // Every mesh file of the implant library that is not marked as allowed unencrypted must be an encrypted mesh file.
    public static ValidateResult CheckAllMeshesEncrypted(ImplantLibraryEntry entry, string directory) => CheckMeshesEncrypted(entry, directory);

    public static ValidateResult CheckAllMeshesEncrypted(ILibraryDataForDentalScene entry, string directory) => CheckMeshesEncrypted(entry, directory);

    // The attachment library (AttachmentLibrary XML) of the folder: named files must exist, files with a known attachment
    // extension must be named, and the unencrypted attachment meshes must load.
    public static ValidateResult CheckAttachmentLibrary(DirectoryInfo attachmentDir, HashSet<string> knownAttachmentExtensions, bool checkForMissingFiles, bool checkForUnusedFiles, bool checkMeshLoading)
    {
        var result = new ValidateResult();
        if (attachmentDir == null || !attachmentDir.Exists)
        {
            result.Issues.Add(new ValidateResult.Issue(attachmentDir?.FullName, ConfigBase.Translation["ValidateResult.FileDoesNotExist"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Critical));
            return result;
        }

        var serializer = new XmlSerializer(typeof(AttachmentLibrary));
        var libraries = new List<(string File, AttachmentLibrary Library)>();
        foreach (var file in attachmentDir.EnumerateFiles("*.xml", SearchOption.TopDirectoryOnly))
        {
            try
            {
                using var reader = XmlReader.Create(file.FullName);
                if (serializer.CanDeserialize(reader))
                    libraries.Add((file.FullName, (AttachmentLibrary)serializer.Deserialize(reader)));
            }
            catch (Exception e) when (e is XmlException || e is InvalidOperationException || e is IOException || e is UnauthorizedAccessException)
            {
                result.Issues.Add(new ValidateResult.Issue(file.FullName, file.FullName, "Loading triggered " + e.GetType().ToString(), ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Critical));
            }
        }
        if (libraries.Count == 0)
        {
            result.Issues.Add(new ValidateResult.Issue(attachmentDir.FullName, ConfigBase.Translation["ValidateResult.ConfigXmlMissing"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Critical));
            return result;
        }

        var named = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (libraryFile, library) in libraries)
        {
            foreach (var entry in (library.Entries ?? new List<AttachmentLibraryEntry>()).Where(e => e != null && !string.IsNullOrWhiteSpace(e.Filename)))
            {
                var fullName = Path.Combine(attachmentDir.FullName, entry.Filename);
                named.Add(Path.GetFileName(entry.Filename));
                if (!File.Exists(fullName))
                {
                    if (checkForMissingFiles)
                        result.Issues.Add(new ValidateResult.Issue(libraryFile, fullName, ConfigBase.Translation["ValidateResult.FileDoesNotExist"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Critical));
                    continue;
                }
                if (checkMeshLoading && !NotEncryptedByDefaultAttribute.IsConsideredEncrypted(fullName))
                {
                    using var scene = new TemporaryOrBackgroundThreadScene();
                    var issue = LoadMeshIssue(libraryFile, fullName, scene, null, null);
                    if (issue != null)
                        result.Issues.Add(issue);
                }
            }
        }

        if (checkForUnusedFiles && knownAttachmentExtensions != null)
        {
            var extensions = new HashSet<string>(knownAttachmentExtensions, StringComparer.OrdinalIgnoreCase);
            foreach (var file in attachmentDir.EnumerateFiles("*", SearchOption.TopDirectoryOnly))
            {
                if (extensions.Contains(file.Extension) && !named.Contains(file.Name))
                    result.Issues.Add(new ValidateResult.Issue(libraries[0].File, file.FullName, ConfigBase.Translation["ValidateResult.UnusedFileFound"], ValidateResult.Severity.Warning, ValidateResult.VerbosityLevel.Level2));
            }
        }
        return result;
    }

    private static ValidateResult CheckMeshesEncrypted(object entry, string directory)
    {
        var result = new ValidateResult();
        if (entry == null)
            return result;
        foreach (var mesh in MeshFilenamesOfLibraryData(entry).GroupBy(m => m.Filename, StringComparer.OrdinalIgnoreCase))
        {
            // A file that one member allows unencrypted is allowed unencrypted.
            if (mesh.Any(m => m.MayBeUnencrypted) || NotEncryptedByDefaultAttribute.IsConsideredEncrypted(mesh.Key))
                continue;
            result.Issues.Add(new ValidateResult.Issue(entry, Path.Combine(directory ?? string.Empty, mesh.Key), ConfigBase.Translation["ValidateResult.FileNotEncrypted"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Info));
        }
        return result;
    }

    private static ValidateResult CheckMeshFilesLoading(object entry, IEnumerable<string> meshFiles, string directory, Viewer scene, bool actFullLoad, bool checkNonCritical,
        string drmName, Func<string, string, string> findMeshCertificateHandler)
    {
        var result = new ValidateResult();
        foreach (var meshFile in meshFiles)
        {
            var fullName = Path.Combine(directory ?? string.Empty, meshFile);
            var info = new FileInfo(fullName);
            if (!info.Exists)
            {
                result.Issues.Add(new ValidateResult.Issue(entry, fullName, ConfigBase.Translation["ValidateResult.FileDoesNotExist"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Critical));
                continue;
            }
            if (info.Length == 0)
            {
                result.Issues.Add(new ValidateResult.Issue(entry, fullName, ConfigBase.Translation["ValidateResult.ViewerObject.ExceptionOnLoad"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory));
                continue;
            }
            if (checkNonCritical && !File.Exists(fullName + LibraryPartInfo.FileExtension))
                result.Issues.Add(new ValidateResult.Issue(entry, fullName, ConfigBase.Translation["ValidateResult.PartInfoNotSpecified"], ValidateResult.Severity.Info, ValidateResult.VerbosityLevel.Details));
            if (!actFullLoad)
                continue;
            var issue = LoadMeshIssue(entry, fullName, scene, drmName, findMeshCertificateHandler);
            if (issue != null)
                result.Issues.Add(issue);
        }
        return result;
    }

    // Loads the mesh into the scene (without showing it) and disposes it again; null when it loaded with triangles or points.
    private static ValidateResult.Issue LoadMeshIssue(object entry, string fullName, Viewer scene, string drmName, Func<string, string, string> findMeshCertificateHandler)
    {
        ViewerObject viewerObject = null;
        try
        {
            viewerObject = new ViewerObject(scene);
            RetVal retVal;
            if (NotEncryptedByDefaultAttribute.IsConsideredEncrypted(fullName))
            {
                var certificate = findMeshCertificateHandler?.Invoke(fullName, drmName);
                if (string.IsNullOrEmpty(certificate))
                    return new ValidateResult.Issue(entry, fullName, ConfigBase.Translation["ValidateResult.ViewerObject.LibraryLocked"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory);
                retVal = viewerObject.LoadMeshFromFileWithCert(fullName, false, false, 0, certificate);
            }
            else
            {
                retVal = viewerObject.LoadMeshFromFile(fullName);
            }
            if (retVal != RetVal.OK)
                return new ValidateResult.Issue(entry, fullName, ConfigBase.Translation["ValidateResult.ViewerObject.ExceptionOnLoad"] + " (" + retVal + ")", ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory);
            if (viewerObject.VertexCount == 0)
                return new ValidateResult.Issue(entry, fullName, ConfigBase.Translation["ValidateResult.ViewerObject.ExceptionOnLoad"], ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory);
            return null;
        }
        catch (Exception ex)
        {
            return new ValidateResult.Issue(entry, fullName, ConfigBase.Translation["ValidateResult.ViewerObject.ExceptionOnLoad"] + " (" + ex.GetType().Name + ": " + ex.Message + ")", ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.Mandatory);
        }
        finally
        {
            viewerObject?.Dispose();
        }
    }

    private sealed class ByReference : IEqualityComparer<object>
    {
        public static readonly ByReference Instance = new ByReference();
        public new bool Equals(object x, object y) => ReferenceEquals(x, y);
        public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
    }

    private static IEnumerable<string> FilenamesOfLibraryData(object entry)
        => NamedFilesOfLibraryData(entry, new HashSet<object>(ByReference.Instance), 0).Select(f => f.Filename);

    // The mesh files (by extension) the serialized members of the library data name, with whether the member allows the file unencrypted.
    private static IEnumerable<(string Filename, bool MayBeUnencrypted)> MeshFilenamesOfLibraryData(object entry)
    {
        var meshExtensions = new HashSet<string>(ExtensionManager.GetExtensionsForAllMeshes(), StringComparer.OrdinalIgnoreCase);
        return NamedFilesOfLibraryData(entry, new HashSet<object>(ByReference.Instance), 0)
            .Where(f => meshExtensions.Contains(Path.GetExtension(f.Filename)));
    }

    // The string members of the serialized data (public fields and read-write properties without XmlIgnore) that hold a file
    // name, and those of the items of its lists (e.g. the type and subtype configurations). File signatures are not followed.
    private static IEnumerable<(string Filename, bool MayBeUnencrypted)> NamedFilesOfLibraryData(object data, HashSet<object> visited, int depth)
    {
        if (data == null || depth > 8 || !visited.Add(data) || data.GetType().Name == nameof(FileSignature))
            yield break;
        var type = data.GetType();
        var members = _reflectionCache.GetFields(type, BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>()
            .Concat(_reflectionCache.GetProperties(type, BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0));
        foreach (var member in members)
        {
            if (member.GetCustomAttribute<XmlIgnoreAttribute>(true) != null)
                continue;
            object value;
            try
            {
                value = member is FieldInfo field ? field.GetValue(data) : ((PropertyInfo)member).GetValue(data);
            }
            catch (Exception)
            {
                continue;
            }
            if (value is string name)
            {
                if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || string.IsNullOrEmpty(Path.GetExtension(name)))
                    continue;
                var notEncryptedIfDummy = member.GetCustomAttribute<DentalConfig.TypeExtensions.NotEncryptedIfDummyAttribute>(true);
                bool mayBeUnencrypted = member.GetCustomAttribute<NotEncryptedByDefaultAttribute>(true) != null
                    || (notEncryptedIfDummy != null && notEncryptedIfDummy.IsFilenameConsideredDummy(name));
                yield return (name, mayBeUnencrypted);
            }
            else if (value is IList list && value is not Array)
            {
                foreach (var item in list)
                {
                    if (item == null || item is string || item.GetType().IsPrimitive || item.GetType().IsEnum)
                        continue;
                    foreach (var named in NamedFilesOfLibraryData(item, visited, depth + 1))
                        yield return named;
                }
            }
        }
    }
}
