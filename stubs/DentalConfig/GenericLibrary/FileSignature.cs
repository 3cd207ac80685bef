// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.FileSignature.
namespace DentalConfig.GenericLibrary;

// The SHA-256 hash (hex) of a file named by a library entry, stored with the entry.
[Serializable]
public partial class FileSignature
{
    public FileSignature()
    {
    }

    public FileSignature(string filename, string signature)
    {
        Filename = filename;
        Signature = signature;
    }

    public string Filename { get; set; } = "";
    public string Signature { get; set; } = "";

    // Set when the library is loaded: the file in the library folder has this hash.
    [System.Xml.Serialization.XmlIgnore]
    public bool InfoIsValid { get; set; }

    public bool Matches(LibraryFileLoadedFromDisk file)
        => file != null && !file.FailedToLoad && !string.IsNullOrEmpty(Signature) && string.Equals(Signature, file.Hash, StringComparison.OrdinalIgnoreCase);

    public bool Matches(string fullFilename) => Matches(new LibraryFileLoadedFromDisk(fullFilename, false));

    public override string ToString() => Filename + Signature;
}
