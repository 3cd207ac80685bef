// Part E. Stand-in for the maker's DentalConfig assembly, type DentalConfig.CustomerUserSettings.ProductionBlankLibraryFavourites.
namespace DentalConfig.CustomerUserSettings;

public partial class ProductionBlankLibraryFavourites
{
}
