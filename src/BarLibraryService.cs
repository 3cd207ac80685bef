// Finds the attachment library entry (AttachmentLibrary XML beside the attachment file) that describes an attachment file.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using BarProfileFileXML;

namespace EvreNor;

public class BarLibraryService : IBarLibraryService
{
    private readonly ConcurrentDictionary<string, AttachmentLibrary> _librariesByDirectory =
        new ConcurrentDictionary<string, AttachmentLibrary>(StringComparer.OrdinalIgnoreCase);

    private readonly HashSet<string> _warnedUnsigned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public AttachmentLibraryEntry GetAttachmentInfos(string attachmentFileName, bool displayUnsignedWarnings)
    {
        if (string.IsNullOrWhiteSpace(attachmentFileName))
            return null;
        var directory = Path.GetDirectoryName(Path.GetFullPath(attachmentFileName));
        if (directory == null || !Directory.Exists(directory))
            return null;

        var library = _librariesByDirectory.GetOrAdd(directory, LoadLibrary);
        if (library?.EntriesDictionary == null)
            return null;

        library.EntriesDictionary.TryGetValue(Path.GetFileName(attachmentFileName), out var entry);
        if (entry != null && displayUnsignedWarnings && !entry.IsSigned)
        {
            bool first;
            lock (_warnedUnsigned)
                first = _warnedUnsigned.Add(Path.GetFullPath(attachmentFileName));
            if (first)
                Trace.WriteLine("Warning: attachment " + attachmentFileName + " is not signed.");
        }
        return entry;
    }

    private static AttachmentLibrary LoadLibrary(string directory)
    {
        var serializer = new XmlSerializer(typeof(AttachmentLibrary));
        foreach (var file in Directory.GetFiles(directory, "*.xml"))
        {
            try
            {
                using var reader = XmlReader.Create(file);
                if (!serializer.CanDeserialize(reader))
                    continue;
                var library = (AttachmentLibrary)serializer.Deserialize(reader);
                library.EntriesDictionary = new Dictionary<string, AttachmentLibraryEntry>(StringComparer.OrdinalIgnoreCase);
                foreach (var entry in library.Entries.Where(e => e != null && !string.IsNullOrWhiteSpace(e.Filename)))
                {
                    entry.AttachmentLibrary = library;
                    library.EntriesDictionary[Path.GetFileName(entry.Filename)] = entry;
                }
                return library;
            }
            catch (Exception e) when (e is XmlException || e is InvalidOperationException || e is IOException)
            {
                Trace.WriteLine("Error: attachment library " + file + " could not be read. " + e.Message);
            }
        }
        return null;
    }
}
