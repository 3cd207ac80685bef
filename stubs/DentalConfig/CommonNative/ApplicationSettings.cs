// Part H. Stand-in for the maker's DentalConfig assembly, type DentalConfig.CommonNative.ApplicationSettings.
namespace DentalConfig.CommonNative;

public partial class ApplicationSettings
{
}
