// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IInfoSignature.
namespace DentalConfig.GenericLibrary;

// One version of the signature over the members of a library configuration.
public partial interface IInfoSignature
{
    uint Version { get; }
    string Signature { get; set; }
    byte[] CreateHash();
    byte[] CreateHashCached();
    bool VerifySignature();
}
