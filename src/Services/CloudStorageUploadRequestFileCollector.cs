// Collects, per project, the files that the next cloud-storage upload request of that project must carry.
using System.Collections.Concurrent;
using DentalConfig.CloudStorage;

namespace EvreNor.Services;

public class CloudStorageUploadRequestFileCollector : ICloudStorageUploadRequestFileCollector
{
    /// <summary>
    /// Project keys ignore case, so "ProjA" and "proja" share one set. Each HashSet is locked on
    /// its own because HashSet is not thread-safe.
    /// </summary>
    private readonly ConcurrentDictionary<string, HashSet<string>> _filesByProject =
        new ConcurrentDictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);

    public void AddFilesToProject(string projectName, IEnumerable<string> files)
    {
        if (string.IsNullOrWhiteSpace(projectName) || files == null)
            return;
        var set = _filesByProject.GetOrAdd(projectName, _ => new HashSet<string>(StringComparer.OrdinalIgnoreCase));
        lock (set)
        {
            foreach (var file in files)
            {
                // Paths are made absolute and compared ignoring case, so a relative and an
                // absolute form of the same file are stored once.
                if (!string.IsNullOrWhiteSpace(file))
                    set.Add(Path.GetFullPath(file));
            }
        }
    }

    public IReadOnlyCollection<string> TakeFilesOfProject(string projectName)
    {
        // The set is removed before it is copied, so a file is handed out by one take only and the
        // next add starts a new set. A project with nothing collected gives an empty array.
        if (string.IsNullOrWhiteSpace(projectName) || !_filesByProject.TryRemove(projectName, out var set))
            return Array.Empty<string>();
        lock (set)
            return set.ToArray();
    }
}
