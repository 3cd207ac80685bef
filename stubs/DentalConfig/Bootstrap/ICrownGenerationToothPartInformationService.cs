// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Bootstrap.ICrownGenerationToothPartInformationService (src registers it; no member is called through it).
namespace DentalConfig.Bootstrap;

public partial interface ICrownGenerationToothPartInformationService
{
}
