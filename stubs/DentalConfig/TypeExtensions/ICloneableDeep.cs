// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.ICloneableDeep.
namespace DentalConfig.TypeExtensions;

public partial interface ICloneableDeep
{
}
