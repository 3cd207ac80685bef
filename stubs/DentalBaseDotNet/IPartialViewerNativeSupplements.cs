// Part B. Stand-in for the maker's DentalBaseDotNet assembly, type DentalBaseDotNet.IPartialViewerNativeSupplements.
namespace DentalBaseDotNet;

public partial interface IPartialViewerNativeSupplements
{
}
