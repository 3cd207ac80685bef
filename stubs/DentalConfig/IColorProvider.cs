// Stand-in for the maker's DentalConfig assembly, type DentalConfig.IColorProvider.
namespace DentalConfig;

public partial interface IColorProvider
{
    ColorDefinition GetColorDefinition(string typeString);
}
