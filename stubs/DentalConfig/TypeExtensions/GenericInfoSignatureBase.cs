// Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.GenericInfoSignatureBase`1.
// Callers that import DentalConfig.TypeExtensions without DentalConfig.Crypto reach the generic signature versions here; the work is done by DentalConfig.Crypto.GenericInfoSignatureBase<T>.
namespace DentalConfig.TypeExtensions;

public static partial class GenericInfoSignatureBase<T>
{
    public static List<Type> AllSignatureVersionsOrderedDescending => global::DentalConfig.Crypto.GenericInfoSignatureBase<T>.AllSignatureVersionsOrderedDescending;
}
