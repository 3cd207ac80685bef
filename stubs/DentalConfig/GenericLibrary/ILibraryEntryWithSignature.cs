// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.ILibraryEntryWithSignature.
namespace DentalConfig.GenericLibrary;

// A generic library entry that carries the info signatures (InfoSignature = version 1, InfoSignatureVn = version n) and file signatures of its library file.
public partial interface ILibraryEntryWithSignature : ILibraryFileLoadedFromDisk
{
    string InfoSignature { get; set; }
    bool InfoSignatureSpecified { get; }
    string InfoSignatureV2 { get; set; }
    bool InfoSignatureV2Specified { get; }
    string InfoSignatureV3 { get; set; }
    bool InfoSignatureV3Specified { get; }
    string InfoSignatureV4 { get; set; }
    bool InfoSignatureV4Specified { get; }
    string InfoSignatureV5 { get; set; }
    bool InfoSignatureV5Specified { get; }
    string InfoSignatureV6 { get; set; }
    bool InfoSignatureV6Specified { get; }
    List<FileSignature> FileSignatures { get; set; }
    bool FileSignaturesSpecified { get; }
    List<string> FilenamesToIncludeInFileSignatures { get; }
    List<string> FilenamesForViewerObjects { get; }
    List<string> FilenamesNotEncryptedByDefault { get; }
    List<string> FilenamesNotEncryptedBecauseMeshIsDummy { get; }
    IConfigWithPartInfo GenericLibraryEntrySource { get; set; }
    List<Type> GenericLibraryEntryTypes { get; }
    string ImplantLibraryTypeString { get; }
    bool IsSigned { get; }
    bool IsSignedAndOfIntegrity { get; }
    bool HasRecalledSignature { get; }
    bool SoftwareVersionConstraintMismatch { get; }
    string SignatureDate { get; set; }
    string SignatureDateNow();
}
