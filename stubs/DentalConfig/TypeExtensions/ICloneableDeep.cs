// Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.ICloneableDeep.
namespace DentalConfig.TypeExtensions;

// An object that copies itself with all objects it owns.
public partial interface ICloneableDeep
{
    object CloneDeep(ReflectionCache rcache = null);
}
