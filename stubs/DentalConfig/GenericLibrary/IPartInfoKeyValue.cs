// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IPartInfoKeyValue.
namespace DentalConfig.GenericLibrary;

public partial interface IPartInfoKeyValue
{
}
