/*
 * Keeps validation entries in a thread-safe dictionary keyed by file and files folder. It returns
 * an entry only while its file is unchanged, and drops stale entries when they are looked up.
 */
using System.Collections.Concurrent;

namespace EvreNor.ImplantProperties;

/// <summary>
/// Remembers the validation result of library files, valid while the file's size and write time are unchanged.
/// </summary>
public partial class FileValidationCache
{
    private readonly ConcurrentDictionary<string, FileValidationCacheEntry> _entries =
        new ConcurrentDictionary<string, FileValidationCacheEntry>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Both paths are made absolute and joined with "|", and keys compare case-insensitively, so a
    /// relative and a full path to one file share a key; a null folder becomes an empty part.
    /// </summary>
    private static string Key(string filename, string filesFolder) =>
        Path.GetFullPath(filename) + "|" + (filesFolder == null ? "" : Path.GetFullPath(filesFolder));

    public bool TryGetValidCache(string filename, string filesFolder, out FileValidationCacheEntry entry)
    {
        entry = null;
        if (string.IsNullOrWhiteSpace(filename))
            return false;
        if (!_entries.TryGetValue(Key(filename, filesFolder), out var cached))
            return false;
        if (!cached.IsStillValid())
        {
            _entries.TryRemove(Key(filename, filesFolder), out _);
            return false;
        }
        entry = cached;
        return true;
    }

    public void SetEntry(FileValidationCacheEntry entry)
    {
        if (entry == null || string.IsNullOrWhiteSpace(entry.Filename))
            return;
        // A later entry for the same file and folder replaces the earlier one.
        _entries[Key(entry.Filename, entry.FilesFolder)] = entry;
    }

}
