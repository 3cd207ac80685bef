// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Crypto.GenericInfoSignatureBase`1.
namespace DentalConfig.Crypto;

public partial class GenericInfoSignatureBase<T>
{
}
