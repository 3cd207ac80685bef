// Finds the attachment library entry (AttachmentLibrary XML beside the attachment file) that describes an attachment file.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using BarProfileFileXML;
using DentalConfig.Crypto;

namespace EvreNor;

public class BarLibraryService : IBarLibraryService
{
    /// <summary>
    /// Caches one parsed library per attachment directory, with case-insensitive keys. A directory
    /// with no readable library stores null, so later calls for that directory return null without
    /// scanning again. Under concurrent first calls GetOrAdd may run LoadLibrary more than once,
    /// but only one result is kept.
    /// </summary>
    private readonly ConcurrentDictionary<string, AttachmentLibrary> _librariesByDirectory =
        new ConcurrentDictionary<string, AttachmentLibrary>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Holds the full paths of unsigned attachments already reported, so each is warned about at
    /// most once per service instance.
    /// </summary>
    private readonly HashSet<string> _warnedUnsigned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public AttachmentLibraryEntry GetAttachmentInfos(string attachmentFileName, bool displayUnsignedWarnings)
    {
        if (string.IsNullOrWhiteSpace(attachmentFileName))
            return null;
        // Resolving the full path first lets a relative name like "a.stl" find its library in the
        // current directory.
        var directory = Path.GetDirectoryName(Path.GetFullPath(attachmentFileName));
        if (directory == null || !Directory.Exists(directory))
            return null;

        var library = _librariesByDirectory.GetOrAdd(directory, LoadLibrary);
        if (library?.EntriesDictionary == null)
            return null;

        // The lookup uses only the file name, matched case-insensitively; a name with no entry
        // leaves entry null, and null is returned.
        library.EntriesDictionary.TryGetValue(Path.GetFileName(attachmentFileName), out var entry);
        if (entry != null && displayUnsignedWarnings && !entry.IsSigned)
        {
            bool first;
            // HashSet is not thread-safe, hence the lock; Add is true only for the first caller
            // with that path.
            lock (_warnedUnsigned)
                first = _warnedUnsigned.Add(Path.GetFullPath(attachmentFileName));
            if (first)
                Trace.WriteLine("Warning: attachment " + attachmentFileName + " is not signed.");
        }
        return entry;
    }

    /// <summary>
    /// Scans the directory's *.xml files and returns the first one that parses as an
    /// AttachmentLibrary; any further library files in the directory are ignored.
    /// </summary>
    private static AttachmentLibrary LoadLibrary(string directory)
    {
        var serializer = new XmlSerializer(typeof(AttachmentLibrary));
        foreach (var file in Directory.GetFiles(directory, "*.xml"))
        {
            try
            {
                using var reader = XmlReader.Create(file);
                // Files whose root element is not an AttachmentLibrary are skipped without a
                // message.
                if (!serializer.CanDeserialize(reader))
                    continue;
                var library = (AttachmentLibrary)serializer.Deserialize(reader);
                // Keys are the file-name part of each entry's Filename, so two entries naming the
                // same file leave the later one.
                library.EntriesDictionary = new Dictionary<string, AttachmentLibraryEntry>(StringComparer.OrdinalIgnoreCase);
                foreach (var entry in library.Entries.Where(e => e != null && !string.IsNullOrWhiteSpace(e.Filename)))
                {
                    entry.AttachmentLibrary = library;
                    // The signature is checked once, here, and the result stays with the cached
                    // entry.
                    entry._SignatureValidationResult = VerifySignature(entry, Path.Combine(directory, entry.Filename));
                    library.EntriesDictionary[Path.GetFileName(entry.Filename)] = entry;
                }
                return library;
            }
            catch (Exception e) when (e is XmlException || e is InvalidOperationException || e is IOException)
            {
                // A failed file is logged and the scan moves on to the next XML file.
                Trace.WriteLine("Error: attachment library " + file + " could not be read. " + e.Message);
            }
        }
        return null;
    }

    // The entry's signature must not be recalled and must verify over the attachment file (RSA, SHA-256, PKCS#1) with the maker's
    // public key, looked up as the generic library signatures look up theirs; without that key no attachment counts as signed.
    private static bool VerifySignature(AttachmentLibraryEntry entry, string attachmentFile)
    {
        if (string.IsNullOrEmpty(entry.Signature) || RecalledLibrarySignatureManager.IsRecalledLibrarySignature(entry.Signature, LibrarySignatureType.Attachment))
            return false;
        using var key = new GenericInfoSignatureV1<AttachmentLibraryEntry>(null, null).PublicKey;
        try
        {
            // A missing or unreadable attachment, a bad Base64 signature or a failed crypto call
            // all count as unsigned.
            return key != null && key.VerifyData(File.ReadAllBytes(attachmentFile), Convert.FromBase64String(entry.Signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (Exception e) when (e is FormatException || e is CryptographicException || e is IOException || e is UnauthorizedAccessException)
        {
            return false;
        }
    }
}
