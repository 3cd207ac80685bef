// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.Bootstrap.ICrownGenerationToothPartInformationService.
namespace DentalConfig.Bootstrap;

public partial interface ICrownGenerationToothPartInformationService
{
}
