// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.OpResult`1.
namespace DentalConfig;

public partial class OpResult<T>
{
}
