/*
 * Stores a file's size and UTC last write time when the entry is made, so the validation result
 * kept with it can later be checked against the file on disk.
 */
using DentalConfig.GenericLibrary;

namespace EvreNor.ImplantProperties;

public partial class FileValidationCache
{
    /// <summary>
    /// One cached file validation: the file's state when checked and the issues found.
    /// </summary>
    public partial class FileValidationCacheEntry
    {
        public FileValidationCacheEntry(string filename, string filesFolder)
        {
            Filename = filename;
            FilesFolder = filesFolder;
            var info = new FileInfo(filename);
            // For a missing file both values stay null, which IsStillValid reads as "the file did
            // not exist".
            if (info.Exists)
            {
                Length = info.Length;
                LastWriteTimeUtc = info.LastWriteTimeUtc;
            }
        }

        public string Filename { get; }

        public string FilesFolder { get; }

        public long? Length { get; }

        public DateTime? LastWriteTimeUtc { get; }

        public ValidateResult ValidateResult { get; set; } = new ValidateResult();

        public bool IsStillValid()
        {
            var info = new FileInfo(Filename);
            // The entry stays valid only while the file is still missing, or still matches the
            // recorded size and write time; a file that appears or vanishes makes it stale.
            if (!info.Exists)
                return Length == null;
            return Length == info.Length && LastWriteTimeUtc == info.LastWriteTimeUtc;
        }
    }
}
