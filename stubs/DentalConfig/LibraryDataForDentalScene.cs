// Stand-in for the maker's DentalConfig assembly, type DentalConfig.LibraryDataForDentalScene.
namespace DentalConfig;

public partial class LibraryDataForDentalScene
{
}
