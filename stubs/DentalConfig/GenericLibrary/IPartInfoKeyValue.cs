// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IPartInfoKeyValue.
namespace DentalConfig.GenericLibrary;

// The RSA key stored with a library that signs or verifies its part infos.
public partial interface IPartInfoKeyValue
{
    System.Security.Cryptography.RSA RSA { get; }
}
