// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.FileUtils+FileContentInSubdirectoriesCache: reads the files of a folder tree whose names end in one of the given
// endings (e.g. "\config.xml", ".partinfo") into memory and keeps them in a cache file, so the next start reads the one cache file instead of the tree.
using System.Security.Cryptography;
using System.Text;

namespace DentalConfig.Utils;

public static partial class FileUtils
{
    public partial class FileContentInSubdirectoriesCache
    {
        private const string Magic = "FCISC1";

        public sealed class CachedFile
        {
            public string FullName { get; set; }
            public string Name => Path.GetFileName(FullName);
            public long Length { get; set; }
            public DateTime LastWriteTimeUtc { get; set; }
            public byte[] FileContent { get; set; }
        }

        public sealed class CachedDirectory
        {
            public string FullName { get; set; }
            public List<CachedFile> Files { get; } = new();
        }

        private string RootDirectory { get; set; }
        private string CacheFileName { get; set; }
        private string[] FileEndings { get; set; } = new string[0];
        private int Depth { get; set; }
        public bool JustRefreshed { get; private set; }
        public List<CachedDirectory> Directories { get; private set; } = new();

        public static string CacheDirectory { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DentalConfig", "FileCache");

        public static string GenerateStandardCacheFullFileName(string prefix)
        {
            using var md5 = MD5.Create();
            var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(AppDomain.CurrentDomain.BaseDirectory.ToLowerInvariant()));
            var hex = string.Concat(hash.Select(b => b.ToString("x2")));
            return Path.Combine(CacheDirectory, prefix + "-" + hex + ".cache");
        }

        // Returns null when the folder is missing or cannot be read. The cache file is rebuilt when it is missing, unreadable, made for another folder or endings,
        // or (unless the matching skip flag is set) when files or folders changed on disk; JustRefreshed tells whether that happened.
        // previewFileEndings adds further endings to read; iconDecodePixelWidth is kept for the caller's image decoding and not used here.
        public static FileContentInSubdirectoriesCache OpenOrCreate(string rootDirectory, string cacheFileName, string[] fileEndings, int depth, string[] previewFileEndings,
            bool dontLookForChangedFiles, bool dontLookForChangedFolders, int iconDecodePixelWidth)
        {
            try
            {
                if (string.IsNullOrEmpty(rootDirectory) || !Directory.Exists(rootDirectory))
                    return null;
                var endings = (fileEndings ?? new string[0]).Concat(previewFileEndings ?? new string[0]).Where(e => !string.IsNullOrEmpty(e)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
                var root = Path.GetFullPath(rootDirectory);
                var cached = TryLoad(cacheFileName);
                if (cached != null && string.Equals(cached.RootDirectory, root, StringComparison.OrdinalIgnoreCase) && cached.Depth == depth
                    && cached.FileEndings.OrderBy(e => e, StringComparer.OrdinalIgnoreCase).SequenceEqual(endings.OrderBy(e => e, StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase))
                {
                    if (dontLookForChangedFiles && dontLookForChangedFolders)
                        return cached;
                    if (cached.MatchesDisk(cached.Directories, root, depth, endings, !dontLookForChangedFiles, !dontLookForChangedFolders))
                        return cached;
                }
                var fresh = new FileContentInSubdirectoriesCache { RootDirectory = root, CacheFileName = cacheFileName, FileEndings = endings, Depth = depth, JustRefreshed = true };
                fresh.Directories = Scan(root, depth, endings, true);
                fresh.TrySave();
                return fresh;
            }
            catch (Exception ex)
            {
                ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.OpenOrCreateFailed(Dir=" + rootDirectory + ", Exception=" + ex.Message + ")");
                return null;
            }
        }

        // True when the cache file holds the files of the given folder as they are on disk now (same files, sizes and times).
        public static bool CheckCacheIntegrityOfSubfolder(string subfolder, string cacheFileName, string[] fileEndings, int depth, string[] previewFileEndings, int iconDecodePixelWidth)
        {
            try
            {
                if (string.IsNullOrEmpty(subfolder) || !Directory.Exists(subfolder))
                    return false;
                var cached = TryLoad(cacheFileName);
                if (cached == null)
                    return false;
                var folder = Path.GetFullPath(subfolder).TrimEnd('\\', '/');
                var endings = (fileEndings ?? new string[0]).Concat(previewFileEndings ?? new string[0]).Where(e => !string.IsNullOrEmpty(e)).ToArray();
                var cachedDirs = cached.Directories.Where(d => IsSameOrBelow(d.FullName, folder, depth)).ToList();
                return MatchesDiskStatic(cachedDirs, folder, depth, endings, true, true);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool MatchesDisk(List<CachedDirectory> cachedDirs, string root, int depth, string[] endings, bool compareFiles, bool compareFolders)
            => MatchesDiskStatic(cachedDirs, root, depth, endings, compareFiles, compareFolders);

        private static bool MatchesDiskStatic(List<CachedDirectory> cachedDirs, string root, int depth, string[] endings, bool compareFiles, bool compareFolders)
        {
            var onDisk = Scan(root, depth, endings, false);
            if (compareFolders)
            {
                var a = new HashSet<string>(cachedDirs.Select(d => d.FullName), StringComparer.OrdinalIgnoreCase);
                if (!a.SetEquals(onDisk.Select(d => d.FullName)))
                    return false;
            }
            if (compareFiles)
            {
                var cachedFiles = cachedDirs.SelectMany(d => d.Files).ToDictionary(f => f.FullName, StringComparer.OrdinalIgnoreCase);
                var diskFiles = onDisk.SelectMany(d => d.Files).ToList();
                if (cachedFiles.Count != diskFiles.Count)
                    return false;
                foreach (var f in diskFiles)
                    if (!cachedFiles.TryGetValue(f.FullName, out var c) || c.Length != f.Length || c.LastWriteTimeUtc != f.LastWriteTimeUtc)
                        return false;
            }
            return true;
        }

        private static bool IsSameOrBelow(string dir, string folder, int depth)
        {
            dir = dir.TrimEnd('\\', '/');
            if (string.Equals(dir, folder, StringComparison.OrdinalIgnoreCase))
                return true;
            if (depth <= 0 || !dir.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                return false;
            var rest = dir.Substring(folder.Length).Trim('\\', '/');
            return rest.Length > 0 && rest.Split('\\', '/').Length <= depth;
        }

        private static bool EndsWithAny(string fullName, string[] endings)
        {
            var normalized = fullName.Replace('/', '\\');
            return endings.Any(e => normalized.EndsWith(e.Replace('/', '\\'), StringComparison.OrdinalIgnoreCase));
        }

        private static List<CachedDirectory> Scan(string root, int depth, string[] endings, bool readContent)
        {
            var result = new List<CachedDirectory>();
            var level = new List<string> { root.TrimEnd('\\', '/') };
            for (int d = 0; d <= Math.Max(0, depth) && level.Count > 0; d++)
            {
                var next = new List<string>();
                foreach (var dir in level.OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                {
                    var entry = new CachedDirectory { FullName = dir };
                    foreach (var file in Directory.GetFiles(dir).OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                    {
                        if (!EndsWithAny(file, endings))
                            continue;
                        var info = new FileInfo(file);
                        entry.Files.Add(new CachedFile { FullName = info.FullName, Length = info.Length, LastWriteTimeUtc = info.LastWriteTimeUtc, FileContent = readContent ? File.ReadAllBytes(file) : null });
                    }
                    if (entry.Files.Count > 0)
                        result.Add(entry);
                    if (d < depth)
                        next.AddRange(Directory.GetDirectories(dir));
                }
                level = next;
            }
            return result;
        }

        private static FileContentInSubdirectoriesCache TryLoad(string cacheFileName)
        {
            if (string.IsNullOrEmpty(cacheFileName) || !File.Exists(cacheFileName))
                return null;
            try
            {
                using var reader = new BinaryReader(File.OpenRead(cacheFileName), Encoding.UTF8);
                if (reader.ReadString() != Magic)
                    return null;
                var cache = new FileContentInSubdirectoriesCache { CacheFileName = cacheFileName, RootDirectory = reader.ReadString(), Depth = reader.ReadInt32() };
                cache.FileEndings = new string[reader.ReadInt32()];
                for (int i = 0; i < cache.FileEndings.Length; i++)
                    cache.FileEndings[i] = reader.ReadString();
                int dirCount = reader.ReadInt32();
                for (int i = 0; i < dirCount; i++)
                {
                    var dir = new CachedDirectory { FullName = reader.ReadString() };
                    int fileCount = reader.ReadInt32();
                    for (int j = 0; j < fileCount; j++)
                    {
                        var file = new CachedFile { FullName = reader.ReadString(), LastWriteTimeUtc = new DateTime(reader.ReadInt64(), DateTimeKind.Utc), Length = reader.ReadInt64() };
                        file.FileContent = reader.ReadBytes(reader.ReadInt32());
                        dir.Files.Add(file);
                    }
                    cache.Directories.Add(dir);
                }
                return cache;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void TrySave()
        {
            if (string.IsNullOrEmpty(CacheFileName))
                return;
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(CacheFileName));
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                var temp = CacheFileName + ".tmp";
                using (var writer = new BinaryWriter(File.Create(temp), Encoding.UTF8))
                {
                    writer.Write(Magic);
                    writer.Write(RootDirectory);
                    writer.Write(Depth);
                    writer.Write(FileEndings.Length);
                    foreach (var e in FileEndings)
                        writer.Write(e);
                    writer.Write(Directories.Count);
                    foreach (var d in Directories)
                    {
                        writer.Write(d.FullName);
                        writer.Write(d.Files.Count);
                        foreach (var f in d.Files)
                        {
                            writer.Write(f.FullName);
                            writer.Write(f.LastWriteTimeUtc.Ticks);
                            writer.Write(f.Length);
                            var content = f.FileContent ?? new byte[0];
                            writer.Write(content.Length);
                            writer.Write(content);
                        }
                    }
                }
                if (File.Exists(CacheFileName))
                    File.Delete(CacheFileName);
                File.Move(temp, CacheFileName);
            }
            catch (Exception ex)
            {
                ErrorReporting.AddSessionEvent("FileContentInSubdirectoriesCache.SaveFailed(File=" + CacheFileName + ", Exception=" + ex.Message + ")");
            }
        }
    }
}
