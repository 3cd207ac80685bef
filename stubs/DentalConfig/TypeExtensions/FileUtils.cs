// Part F. Stand-in for the maker's DentalConfig assembly, type DentalConfig.TypeExtensions.FileUtils.
namespace DentalConfig.TypeExtensions;

public partial class FileUtils
{
}
