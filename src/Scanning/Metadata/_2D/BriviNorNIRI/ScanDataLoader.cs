/*
 * Reads a zip-format scan image archive fully into memory, finds its metadata JSON and returns a
 * path-to-stream function over the archive's files. It also reads a JSON-to-mesh transform matrix
 * from a file, a folder or a zip. CreateFromProject finds both in the project's ScanCameraImages
 * folder, inverts the transform into the mesh-to-JSON matrix the constructor expects and builds a
 * loader. LoadData then picks a versioned loader by scanner type and file version and runs it.
 * CopyProjectFiles writes files into that folder in the layout that the find methods search.
 */
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;
using DentalBaseDotNet;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.Json;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.OrderId;
using EvreNor.Scanning.Metadata._2D.BriviNorNIRI.ScanDataLoaders;
using EvreNor.Scanning.Metadata._2D.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvreNor.Scanning.Metadata._2D.BriviNorNIRI;

/// <summary>
/// Reads a briviNor scan image archive (.niri or .zip: a metadata JSON plus the images) and the
/// transform between the JSON and mesh coordinates, and hands the metadata to the loader of its
/// scanner type and file version.
/// </summary>
public partial class ScanDataLoader
{
    /// <summary>
    /// Folder of a project that holds the copied scan image archive and transform.
    /// </summary>
    private const string ProjectSubDirectory = "ScanCameraImages";

    /// <summary>
    /// In FindProjectArchive this order puts .niri files ahead of .zip files, so a .niri file wins
    /// when both have the project's name.
    /// </summary>
    private static readonly string[] ArchiveExtensions = { ".niri", ".zip" };
    /// <summary>
    /// .matrix4 files are searched before .xml files in FindProjectTransform.
    /// </summary>
    private static readonly string[] TransformExtensions = { ".matrix4", ".xml" };

    private readonly JObject _metadataRoot;
    /// <summary>
    /// Stored as mesh-to-JSON; CreateFromProject passes the inverse of the JSON-to-mesh matrix it
    /// reads from the file.
    /// </summary>
    private readonly Matrix4 _meshCoordinatesToJsonCoordinates;
    /// <summary>
    /// Maps an archive-relative path to a stream, as returned by ReadDataArchive.
    /// </summary>
    private readonly Func<string, Stream> _fileLoader;
    /// <summary>
    /// May be null; only the Angie 1.4 loader receives it.
    /// </summary>
    private readonly IOrderIdSource _orderIdSource;

    public ScanDataLoader(JObject metadataRoot, Matrix4 meshCoordinatesToJsonCoordinates, Func<string, Stream> fileLoader, IOrderIdSource orderIdSource = null)
    {
        _metadataRoot = metadataRoot ?? throw new ArgumentNullException(nameof(metadataRoot));
        _meshCoordinatesToJsonCoordinates = meshCoordinatesToJsonCoordinates;
        _fileLoader = fileLoader ?? throw new ArgumentNullException(nameof(fileLoader));
        _orderIdSource = orderIdSource;
    }

    public ScanDataLoadResult LoadData()
    {
        // The file version is required. The program version decides the scanner type, and the
        // compatibility version is optional.
        var fileVersion = NiriFileVersion.FromString((string)_metadataRoot["file version"])
                          ?? throw new InvalidFileException("The scan metadata has no valid \"file version\".");
        var programVersion = ScannerProgramVersion.FromString((string)_metadataRoot["program version"]);
        var compatibilityVersion = NiriFileVersion.FromString((string)_metadataRoot["compatibility version"]);
        var properties = new ScanDataLoaderProperties(_metadataRoot, _meshCoordinatesToJsonCoordinates, _fileLoader, fileVersion, programVersion, LazyLoadImages: true);

        // Angie files use their own loader list; every other scanner type uses the Rth list.
        var loaders = programVersion.Type == ScannerType.Angie ? AngieLoaders : RthLoaders;
        // The newest loader not newer than the file; the file may require a newer reader through its compatibility version.
        var loader = loaders.Where(l => l.Version.CompareTo(fileVersion) <= 0).OrderByDescending(l => l.Version).FirstOrDefault();
        // With no loader at or below the file version, FirstOrDefault yields the default tuple,
        // whose Load is null, so the file is rejected. A loader from another major version is
        // rejected too: a 2.x file read with the Rth list would otherwise fall back to a 1.x
        // loader.
        if (loader.Load == null || loader.Version.Major != fileVersion.Major)
            throw new InvalidFileException("Unsupported scan metadata file version " + fileVersion.Major + "." + fileVersion.Minor + " (" + programVersion.Type + ").");
        // A compatibility version newer than every loader in the list (1.6 in both lists) rejects
        // the file even when a loader was found; for example, a 1.5 file that declares
        // compatibility version 1.7.
        if (compatibilityVersion.HasValue && compatibilityVersion.Value.CompareTo(loaders.Max(l => l.Version)) > 0)
            throw new InvalidFileException("The scan metadata needs a reader for version " + compatibilityVersion.Value.Major + "." + compatibilityVersion.Value.Minor + ".");

        return loader.Load(properties, _orderIdSource);
    }

    /// <summary>
    /// The order of the entries does not matter, because LoadData sorts candidates by version.
    /// </summary>
    private static readonly List<(NiriFileVersion Version, Func<ScanDataLoaderProperties, IOrderIdSource, ScanDataLoadResult> Load)> RthLoaders = new()
    {
        (new NiriFileVersion(1, 0), (p, _) => ScanDataLoaderRthV1_0.LoadData(p)),
        (new NiriFileVersion(1, 1), (p, _) => ScanDataLoaderRthV1_1.LoadData(p)),
        (new NiriFileVersion(1, 2), (p, _) => ScanDataLoaderRthV1_2.LoadData(p)),
        (new NiriFileVersion(1, 3), (p, _) => ScanDataLoaderRthV1_3.LoadData(p)),
        (new NiriFileVersion(1, 4), (p, _) => ScanDataLoaderRthV1_4.LoadData(p)),
        (new NiriFileVersion(1, 5), (p, _) => ScanDataLoaderRthV1_5.LoadData(p)),
        (new NiriFileVersion(1, 6), (p, _) => ScanDataLoaderRthV1_6.LoadData(p)),
    };

    private static readonly List<(NiriFileVersion Version, Func<ScanDataLoaderProperties, IOrderIdSource, ScanDataLoadResult> Load)> AngieLoaders = new()
    {
        (new NiriFileVersion(1, 3), (p, _) => ScanDataLoaderAngieV1_3.LoadData(p)),
        (new NiriFileVersion(1, 4), (p, o) => ScanDataLoaderAngieV1_4.LoadData(p, o)),
        (new NiriFileVersion(1, 5), (p, _) => ScanDataLoaderAngieV1_5.LoadData(p)),
        (new NiriFileVersion(1, 6), (p, _) => ScanDataLoaderAngieV1_6.LoadData(p)),
    };

    #region Archive

    /// <summary>
    /// Both keys must be present for a JSON object to count as scan metadata.
    /// </summary>
    private static bool IsMetadata(JObject json) => json?["file version"] != null && json["program version"] != null;

    /// <summary>
    /// Turns "\images\a.png" into "images/a.png" so that archive names and requested paths compare
    /// the same way.
    /// </summary>
    private static string NormalizeEntryName(string name) => name.Replace('\\', '/').TrimStart('/');

    /// <summary>
    /// Opens the archive; the loader opens the archive's files by their relative path
    /// (case-insensitive).
    /// </summary>
    public static (Func<string, Stream> FileLoader, JObject Metadata) ReadDataArchive(string archivePath)
    {
        if (string.IsNullOrWhiteSpace(archivePath) || !File.Exists(archivePath))
            throw new InvalidFileException("The scan image archive does not exist: " + archivePath);
        Dictionary<string, byte[]> entries;
        try
        {
            // The whole archive is copied into memory, so the returned loader still works after
            // the zip is disposed.
            using var zip = ZipFile.OpenRead(archivePath);
            // Case-insensitive keys; if two entries normalize to the same name, the later one
            // replaces the earlier.
            entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            // Entries with an empty Name are folders and are skipped.
            foreach (var entry in zip.Entries.Where(e => !string.IsNullOrEmpty(e.Name)))
            {
                using var stream = entry.Open();
                using var copy = new MemoryStream();
                stream.CopyTo(copy);
                entries[NormalizeEntryName(entry.FullName)] = copy.ToArray();
            }
        }
        catch (InvalidDataException e)
        {
            throw new InvalidFileException("The scan image archive is not a readable archive: " + archivePath, e);
        }

        JObject metadata = null;
        // JSON files are tried from the shallowest folder down. The first one that parses to an
        // object holding both version keys is the metadata.
        foreach (var entry in entries.Where(e => e.Key.EndsWith(".json", StringComparison.OrdinalIgnoreCase)).OrderBy(e => e.Key.Count(c => c == '/')))
        {
            // A JSON file that fails to parse is skipped, and the search moves on to the next one.
            try
            {
                using var reader = new JsonTextReader(new StreamReader(new MemoryStream(entry.Value)));
                if (JToken.ReadFrom(reader) is JObject json && IsMetadata(json))
                {
                    metadata = json;
                    break;
                }
            }
            catch (JsonException)
            {
            }
        }
        if (metadata == null)
            throw new InvalidFileException("The scan image archive holds no scan metadata: " + archivePath);

        // Local function over the captured entries; each call returns a new read-only stream over
        // the stored bytes.
        Stream Loader(string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
                throw new InvalidFileException("No image path given.");
            var key = NormalizeEntryName(relativePath);
            if (entries.TryGetValue(key, out var bytes))
                return new MemoryStream(bytes, false);
            // Image paths may be given relative to the metadata file or with a leading folder the archive does not have.
            var match = entries.Keys.FirstOrDefault(k => k.EndsWith("/" + key, StringComparison.OrdinalIgnoreCase) || key.EndsWith("/" + k, StringComparison.OrdinalIgnoreCase));
            // Example: "images/a.png" matches the entry "scan/images/a.png", and
            // "export/scan/a.png" matches the entry "scan/a.png". When several keys match, the
            // first in dictionary order is used.
            if (match == null)
                throw new InvalidFileException("The scan image archive has no file " + relativePath);
            return new MemoryStream(entries[match], false);
        }

        return (Loader, metadata);
    }

    #endregion

    #region Transform

    /// <summary>
    /// Reads the JSON-to-mesh transform: a .matrix4 (XML Matrix4) or .xml file, or the first such
    /// file in an export folder or .zip.
    /// </summary>
    public static Matrix4 OpenJsonCoordinatesToMeshCoordinatesFile(string path)
    {
        // An empty path means identity, which is what a project with no stored transform gets.
        if (string.IsNullOrWhiteSpace(path))
            return Matrix4.Identity;
        if (Directory.Exists(path))
        {
            // Searches all subfolders, .matrix4 files first. Files that hold no readable matrix
            // are skipped.
            foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories)
                         .Where(f => TransformExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                         .OrderBy(f => Path.GetExtension(f).ToLowerInvariant() == ".matrix4" ? 0 : 1))
            {
                var matrix = TryReadMatrix(File.ReadAllBytes(file));
                if (matrix.HasValue)
                    return matrix.Value;
            }
            throw new InvalidFileException("The export folder holds no transform: " + path);
        }
        if (!File.Exists(path))
            throw new InvalidFileException("The transform file does not exist: " + path);
        // A .zip is searched like a folder. Any other file is read directly below, whatever its
        // extension.
        if (Path.GetExtension(path).Equals(".zip", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                using var zip = ZipFile.OpenRead(path);
                foreach (var entry in zip.Entries.Where(e => TransformExtensions.Contains(Path.GetExtension(e.Name).ToLowerInvariant()))
                             .OrderBy(e => Path.GetExtension(e.Name).ToLowerInvariant() == ".matrix4" ? 0 : 1))
                {
                    using var stream = entry.Open();
                    using var copy = new MemoryStream();
                    stream.CopyTo(copy);
                    var matrix = TryReadMatrix(copy.ToArray());
                    if (matrix.HasValue)
                        return matrix.Value;
                }
            }
            catch (InvalidDataException e)
            {
                throw new InvalidFileException("The export archive is not readable: " + path, e);
            }
            throw new InvalidFileException("The export archive holds no transform: " + path);
        }
        // Reads a single file; its extension is not checked.
        return TryReadMatrix(File.ReadAllBytes(path)) ?? throw new InvalidFileException("No transform found in " + path);
    }

    private static Matrix4? TryReadMatrix(byte[] content)
    {
        try
        {
            // First tries the file as a serialized Matrix4. CanDeserialize checks whether the root
            // element fits that type.
            var serializer = new XmlSerializer(typeof(Matrix4));
            using (var reader = XmlReader.Create(new MemoryStream(content)))
            {
                if (serializer.CanDeserialize(reader))
                    return (Matrix4)serializer.Deserialize(reader);
            }
            // Otherwise the first element whose text is 16 (or 12) numbers.
            var document = System.Xml.Linq.XDocument.Load(new MemoryStream(content));
            // Only leaf elements are tried, so an element's text is one number list and never the
            // merged text of its children.
            foreach (var element in document.Descendants().Where(e => !e.HasElements))
            {
                try
                {
                    var values = ImportConversionHelper.ParseListOfDoubles(element.Value);
                    // The count is checked before conversion, so a list of another length moves on
                    // to the next element instead of ending the search. ArgumentException from
                    // elements that are not numbers is ignored.
                    if (values.Count == 16 || values.Count == 12)
                        return ImportConversionHelper.ToMatrix4FromFlattened(element.Value);
                }
                catch (ArgumentException)
                {
                }
            }
        }
        catch (Exception e) when (e is XmlException || e is InvalidOperationException)
        {
        }
        // Null when the content is not XML or holds no matrix, so the callers can try the next
        // candidate or report the failure.
        return null;
    }

    #endregion

    #region Project files

    /// <summary>
    /// Null when there is no project directory; every caller treats that as "nothing stored".
    /// </summary>
    private static string ProjectScanDirectory(string projectDirectory) =>
        string.IsNullOrWhiteSpace(projectDirectory) ? null : Path.Combine(projectDirectory, ProjectSubDirectory);

    private static string FindProjectArchive(string projectDirectory, string projectName)
    {
        var dir = ProjectScanDirectory(projectDirectory);
        if (dir == null || !Directory.Exists(dir))
            return null;
        var candidates = ArchiveExtensions.SelectMany(ext => Directory.GetFiles(dir, "*" + ext)).ToList();
        // Prefers an archive named like the project, then any .niri file, then the first archive
        // found; only the top level of the scan folder is searched.
        return candidates.FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), projectName, StringComparison.OrdinalIgnoreCase))
               ?? candidates.FirstOrDefault(f => Path.GetExtension(f).Equals(".niri", StringComparison.OrdinalIgnoreCase))
               ?? candidates.FirstOrDefault();
    }

    /// <summary>
    /// The transform stored beside the archive (file or export folder), or null for identity.
    /// </summary>
    private static string FindProjectTransform(string projectDirectory, string archivePath)
    {
        var dir = ProjectScanDirectory(projectDirectory);
        if (dir == null || !Directory.Exists(dir))
            return null;
        // A transform file copied beside the archive, with .matrix4 preferred over .xml.
        var file = TransformExtensions.SelectMany(ext => Directory.GetFiles(dir, "*" + ext)).FirstOrDefault();
        if (file != null)
            return file;
        // Any other .zip in the folder is taken as the export archive. The paths compare as equal
        // because both come from Directory.GetFiles on the same folder.
        var export = Directory.GetFiles(dir, "*.zip").FirstOrDefault(f => !string.Equals(f, archivePath, StringComparison.OrdinalIgnoreCase));
        if (export != null)
            return export;
        // Otherwise the first subfolder, where CopyProjectFiles puts an export folder, or null,
        // which means identity.
        return Directory.GetDirectories(dir).FirstOrDefault();
    }

    public static bool IsDirectoryStructureAvailable(string projectDirectory, string projectName, bool checkOnlyFileExistence)
    {
        var archive = FindProjectArchive(projectDirectory, projectName);
        if (archive == null)
            return false;
        // The quick check only confirms that an archive file exists, without opening it.
        if (checkOnlyFileExistence)
            return true;
        try
        {
            var (loader, metadata) = ReadDataArchive(archive);
            // The transform is read only to prove that it parses; unreadable data throws
            // InvalidFileException and gives false.
            OpenJsonCoordinatesToMeshCoordinatesFile(FindProjectTransform(projectDirectory, archive));
            return loader != null && metadata != null;
        }
        catch (InvalidFileException)
        {
            return false;
        }
    }

    public static ScanDataLoader CreateFromProject(IJaw jaw)
    {
        var archive = FindProjectArchive(jaw.ProjectDir, jaw.ProjectName)
                      ?? throw new InvalidFileException("The project has no scan image archive: " + jaw.ProjectDir);
        var (loader, metadata) = ReadDataArchive(archive);
        var transform = OpenJsonCoordinatesToMeshCoordinatesFile(FindProjectTransform(jaw.ProjectDir, archive));
        // The constructor expects mesh-to-JSON, so the JSON-to-mesh transform is inverted. The
        // order id source reads from the same scan folder.
        return new ScanDataLoader(metadata, transform.Inverse(), loader, new AnonymizedCaseInfoJsonOrderIdSource(new DirectoryInfo(ProjectScanDirectory(jaw.ProjectDir))));
    }

    /// <summary>
    /// Copies the archive and the transform (file, or export folder with its content) into the
    /// project's scan folder.
    /// </summary>
    public static void CopyProjectFiles(string archivePath, string transformPath, IImageMatcherFactoryDataCopyTarget target)
    {
        if (target == null)
            throw new ArgumentNullException(nameof(target));
        if (string.IsNullOrWhiteSpace(archivePath) || !File.Exists(archivePath))
            throw new InvalidFileException("The scan image archive does not exist: " + archivePath);
        // The archive goes to the top of the scan folder, where FindProjectArchive looks.
        target.ReceiveFile(new FileInfo(archivePath), ProjectSubDirectory);
        if (string.IsNullOrWhiteSpace(transformPath))
            return;
        if (File.Exists(transformPath))
        {
            // A transform file also goes to the top level, where FindProjectTransform finds it
            // first.
            target.ReceiveFile(new FileInfo(transformPath), ProjectSubDirectory);
        }
        else if (Directory.Exists(transformPath))
        {
            var root = new DirectoryInfo(transformPath);
            foreach (var file in root.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                // Subfolder of the file below the export folder. For a transform folder C:\exp
                // holding C:\exp\a\m.xml, this gives "a", and the file lands in
                // ScanCameraImages\exp\a.
                var relative = file.DirectoryName.Substring(root.FullName.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                target.ReceiveFile(file, Path.Combine(ProjectSubDirectory, root.Name, relative));
            }
        }
        else
        {
            // A path that is neither a file nor a folder is an error, but an empty one only skips
            // the transform.
            throw new InvalidFileException("The transform does not exist: " + transformPath);
        }
    }

    /// <summary>
    /// Copies the project's scan folder (as stored by the other overload) to the target.
    /// </summary>
    public static void CopyProjectFiles(IJaw jaw, IImageMatcherFactoryDataCopyTarget target)
    {
        if (target == null)
            throw new ArgumentNullException(nameof(target));
        // A null jaw or a project without a scan folder copies nothing.
        var dir = ProjectScanDirectory(jaw?.ProjectDir);
        if (dir == null || !Directory.Exists(dir))
            return;
        var root = new DirectoryInfo(dir);
        foreach (var file in root.EnumerateFiles("*", SearchOption.AllDirectories))
        {
            var relative = file.DirectoryName.Substring(root.FullName.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Keeps each file's place relative to the scan folder, so the target gets the same
            // layout that FindProjectArchive and FindProjectTransform search.
            target.ReceiveFile(file, Path.Combine(ProjectSubDirectory, relative));
        }
    }

    #endregion
}
