// Part D. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ColorDefinition.
namespace DentalConfig;

public partial class ColorDefinition
{
}
