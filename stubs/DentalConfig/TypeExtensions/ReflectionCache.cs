// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.ReflectionCache.
namespace DentalConfig.TypeExtensions;

public partial class ReflectionCache
{
}
