// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Utils.FileUtils (holds the nested cache types).
namespace DentalConfig.Utils;

public static partial class FileUtils
{
}
