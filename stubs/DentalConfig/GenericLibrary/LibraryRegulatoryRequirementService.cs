// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.LibraryRegulatoryRequirementService.
namespace DentalConfig.GenericLibrary;

public partial class LibraryRegulatoryRequirementService
{
}
