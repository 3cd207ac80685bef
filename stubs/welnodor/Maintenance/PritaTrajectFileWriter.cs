// Stand-in for the maker's welnodor assembly, type welnodor.Maintenance.PritaTrajectFileWriter: content hashing used when writing output files.
using System.Security.Cryptography;

namespace welnodor.Maintenance;

public partial class PritaTrajectFileWriter
{
    // SHA-1 of the file's content as lower-case hex; null when the file cannot be read.
    public static string GetSHA1Hash(string fileName)
    {
        try
        {
            using var stream = File.OpenRead(fileName);
            return GetSHA1Hash(stream);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
        {
            return null;
        }
    }

    // SHA-1 of the rest of the stream as lower-case hex.
    public static string GetSHA1Hash(Stream stream)
    {
        if (stream == null)
            return null;
        using var sha1 = SHA1.Create();
        return string.Concat(sha1.ComputeHash(stream).Select(b => b.ToString("x2")));
    }
}
