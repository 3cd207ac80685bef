// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Crypto.XMLSignatures.
namespace DentalConfig.Crypto;

public partial class XMLSignatures
{
}
