// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.GenericInfoSignatureBase`1.
namespace DentalConfig.TypeExtensions;

public partial class GenericInfoSignatureBase<T>
{
}
