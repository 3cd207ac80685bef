// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.ChosenImage.
namespace DentalConfig;

public partial class ChosenImage
{
}
