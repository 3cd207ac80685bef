// Stand-in for the maker's DentalConfig assembly: src imports the namespace DentalConfig.CustomerUserSettings; no type of it is used
// (ProductionBlankLibraryFavourites is src's ProjectFileXML.ProductionBlankLibraryFavourites).
namespace DentalConfig.CustomerUserSettings
{
    internal static class NamespaceMarker { }
}
