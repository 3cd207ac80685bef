// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.LibraryFileLoadedFromDisk.
using System.Security.Cryptography;
using DentalConfig.TypeExtensions;

namespace DentalConfig.GenericLibrary;

// A library file as read from disk (or handed over in memory): its path, the SHA-256 hash of its bytes and, when asked for, the bytes themselves.
[Serializable]
public partial class LibraryFileLoadedFromDisk : ICloneableDeep
{
    public LibraryFileLoadedFromDisk()
    {
    }

    public LibraryFileLoadedFromDisk(string filename, bool keepContent)
    {
        Filename = filename;
        try
        {
            var bytes = File.ReadAllBytes(filename);
            SetContent(bytes, keepContent);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
        {
            FailedToLoad = true;
        }
    }

    public LibraryFileLoadedFromDisk(string filename, byte[] content, bool keepContent = true)
    {
        Filename = filename;
        if (content == null)
            FailedToLoad = true;
        else
            SetContent(content, keepContent);
    }

    public string Filename { get; set; }
    public byte[] Content { get; set; }
    public string Hash { get; set; }
    public long Length { get; set; }
    public bool FailedToLoad { get; set; }

    // Name of the folder that holds the file, e.g. the library folder of a config.xml.
    public string LibrarySubFolderName => string.IsNullOrEmpty(Filename) ? null : Path.GetFileName(Path.GetDirectoryName(Filename));

    public string Directory => string.IsNullOrEmpty(Filename) ? null : Path.GetDirectoryName(Filename);

    private void SetContent(byte[] bytes, bool keepContent)
    {
        Hash = ComputeHash(bytes);
        Length = bytes.LongLength;
        Content = keepContent ? bytes : null;
    }

    private static string ComputeHash(byte[] bytes)
    {
        using (var sha256 = SHA256.Create())
            return string.Concat(sha256.ComputeHash(bytes).Select(b => b.ToString("x2")));
    }

    // Same bytes, judged by hash; a file that failed to load matches nothing.
    public bool Matches(LibraryFileLoadedFromDisk other)
        => other != null && !FailedToLoad && !other.FailedToLoad && Hash != null && string.Equals(Hash, other.Hash, StringComparison.OrdinalIgnoreCase);

    public bool Matches(string fullFilename) => Matches(new LibraryFileLoadedFromDisk(fullFilename, false));

    // Reads the content again when it was not kept.
    public byte[] GetContent() => Content ?? (FailedToLoad || string.IsNullOrEmpty(Filename) ? null : File.ReadAllBytes(Filename));

    public object CloneDeep(ReflectionCache rcache = null)
        => new LibraryFileLoadedFromDisk
        {
            Filename = Filename,
            Content = Content == null ? null : (byte[])Content.Clone(),
            Hash = Hash,
            Length = Length,
            FailedToLoad = FailedToLoad,
        };

    public override string ToString() => Filename;
}
