// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.IConfigWithPartInfo.
namespace DentalConfig.GenericLibrary;

public partial interface IConfigWithPartInfo
{
}
