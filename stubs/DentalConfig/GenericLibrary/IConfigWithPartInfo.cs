// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IConfigWithPartInfo.
namespace DentalConfig.GenericLibrary;

// A library configuration whose part infos are verified against its signatures and public key.
public partial interface IConfigWithPartInfo
{
    IInfoSignature RequiredInfoSignature { get; }
    IInfoSignature RequiredInfoSignatureCached { get; }
    IInfoSignature InfoSignatureByVersion(uint version);
    IInfoSignature InfoSignatureByType(Type genericInfoSignatureType);
    IEnumerable<IInfoSignature> InfoSignatures { get; }
    IPartInfoKeyValue SelectedPartInfoPublicKey { get; }
    bool IsSignedConfig { get; }
    bool IsSignedConfigWhenIgnoringSoftwareVersionConstraint { get; }
    bool IsValid { get; }
}
