// Part A. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.WeakReferenceT`1.
namespace DentalBaseDotNet;

public partial class WeakReferenceT<T>
{
}
